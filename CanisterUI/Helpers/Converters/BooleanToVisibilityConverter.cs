/*
 * Maps a bool or nullable bool to Visible or Collapsed and back, with VisibleValue choosing which
 * boolean shows the element. ProvideValue returns the instance itself so XAML can use it inline.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace CanisterUI.Helpers.Converters
{
    public class BooleanToVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// The boolean that yields Visible; the constructor makes it true, and setting it false
        /// inverts the mapping.
        /// </summary>
        public bool VisibleValue { get; set; }

        public BooleanToVisibilityConverter()
        {
            VisibleValue = true;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-boolean value stays false, so it shows the element only when
            // VisibleValue is false.
            bool booleanValue = false;
            if (value is bool)
            {
                booleanValue = (bool)value;
            }
            else if (value is bool?)
            {
                booleanValue = ((bool?)value).HasValue ? ((bool?)value).Value : false;
            }

            return booleanValue == VisibleValue ?
                Visibility.Visible :
                Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                // Example: with VisibleValue false, Visible maps back to false, and Collapsed or
                // Hidden map back to true.
                return (Visibility)value == Visibility.Visible ?
                    VisibleValue :
                    !VisibleValue;
            }

            return false;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
