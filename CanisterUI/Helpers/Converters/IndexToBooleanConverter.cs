/*
 * Binds an integer index to a boolean that is true only when the index equals the string parameter
 * parsed as an int. A true value converts back into that index.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CanisterUI.Helpers.Converters
{
  public class IndexToBooleanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is int currentIndex && parameter is string paramString && int.TryParse(paramString, out int tabIndex))
      {
        return currentIndex == tabIndex;
      }

      return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is bool isSelected && isSelected && parameter is string paramString && int.TryParse(paramString, out int tabIndex))
      {
        return tabIndex;
      }

      // A false or unparsable input leaves the source unchanged, so clearing one option does not
      // reset the index.
      return Binding.DoNothing;
    }
  }
}
