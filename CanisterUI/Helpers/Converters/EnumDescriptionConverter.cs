/*
 * Shows an enum value as the text that EnumHelper.GetEnumDescription returns for it. It is usable
 * inline in XAML because ProvideValue returns this instance, and converting back always yields an
 * empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using FenleNex.Win.SharedDependencies.Utilities.Enums;

namespace CanisterUI.Helpers.Converters
{
  /// <summary>
  /// Converter which converts a Enum into Description property(if exist) of an enum's field.
  /// </summary>
  public class EnumDescriptionConverter : MarkupExtension, IValueConverter
  {
    public object VisibleValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A bound value that is not an enum makes this cast throw.
      return EnumHelper.GetEnumDescription((Enum)value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return string.Empty;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
