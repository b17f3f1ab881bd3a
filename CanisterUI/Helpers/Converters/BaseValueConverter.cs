/*
 * Abstract base for value converters that also serve as XAML markup extensions; subclasses
 * implement both conversion directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace CanisterUI.Helpers.Converters
{
    public abstract class BaseValueConverter<T> : MarkupExtension, IValueConverter

    where T : class, new()
    {
        private static T mConverter;

        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The field is static per closed generic type, so every use of the same T gets the one
            // instance created on first request.
            return mConverter ?? (mConverter = new T());
        }
    }
}
