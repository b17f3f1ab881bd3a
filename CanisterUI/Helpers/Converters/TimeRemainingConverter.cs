using System;
using System.Globalization;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;

namespace CanisterUI.Helpers.Converters
{
    /// <summary>
    /// Gives the time a transfer still needs as h:mm:ss; nothing while it is not known (negative).
    /// </summary>
    public class TimeRemainingConverter : BaseValueConverter<TimeRemainingConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TimeSpan timeRemaining && timeRemaining > TimeSpan.Zero ? timeRemaining.ToFormattedString() : string.Empty;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
