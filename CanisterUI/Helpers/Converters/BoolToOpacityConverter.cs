using System;
using System.Globalization;
using System.Windows.Data;

namespace CanisterUI.Helpers.Converters
{
    /// <summary>
    /// Converter to set opacity based on a boolean condition.
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// Handles conversion for boolean to opacity.
        /// </summary>
        /// <param name="value">The boolean condition</param>
        /// <param name="targetType">Property type that binds with the control</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Culture info of the system</param>
        /// <returns>Returns opacity</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool condition = (bool)value;
                return condition ? TrueOpacity : FalseOpacity;
            }
            else
                return FalseOpacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        public double TrueOpacity { get; set; } = 1.0;
        public double FalseOpacity { get; set; } = 0.6;
    }
}
