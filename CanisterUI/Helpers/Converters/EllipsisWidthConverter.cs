using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace CanisterUI.Helpers.Converters
{
  /// <summary>
  /// It handles a very specific type of converter where it needs to truncate the text in the middle. 
  /// ex: xxxxxxxxxxxxxxx...xxxxxxxxxxxxx.txt -> Here the text is truncated in the middle instead of end.
  /// When the control's text or the control size changes, this truncation is applied.
  /// </summary>
  public class EllipsisWidthConverter : DependencyObject, IMultiValueConverter
  {
    public static readonly DependencyProperty ConverterFontFamilyProperty =
        DependencyProperty.Register("ConverterFontFamily", typeof(FontFamily), typeof(EllipsisWidthConverter));

    public FontFamily ConverterFontFamily
    {
      get => (FontFamily)GetValue(ConverterFontFamilyProperty);
      set => SetValue(ConverterFontFamilyProperty, value);
    }

    public static readonly DependencyProperty ConverterFontSizeProperty =
        DependencyProperty.Register("ConverterFontSize", typeof(int), typeof(EllipsisWidthConverter));

    public int ConverterFontSize
    {
      get => (int)GetValue(ConverterFontSizeProperty);
      set => SetValue(ConverterFontSizeProperty, value);
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // validate
      var str = values[0] as string;

      // early exit
      if (string.IsNullOrEmpty(str))
      {
        // no further processing needed
        return str;
      }

      // When text is changed in control , no processing is required, other than let the default text.
      if (values.Length > 2 && (bool)values[2])
      {
        return values[0];
      }

      // get text box width
      if (values.Length > 1 && values[1] != DependencyProperty.UnsetValue && (double)values[1] > 0)
      {
        var width = (double)values[1];

        if (values.Length > 3)
        {
          // margin loss from text
          width = width - (double)values[3];
        }

        // create the formatted text
        var formatted = new FormattedText(
            str,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(ConverterFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
            ConverterFontSize,
            Brushes.Black,
            new NumberSubstitution(),
            TextFormattingMode.Display);

        // does formatted text fit within the available text box size
        if (formatted.Width > width)
        {
          var amt = 0;

          while (amt < (str.Length - 1) / 2)
          {
            // join the two halves around the ellipsis
            var sub = str.Substring(0, (str.Length / 2) - amt) + "..." + str.Substring((str.Length / 2) + amt, str.Length - (str.Length / 2) - amt);

            // create a new formatted and re-check the width
            formatted = new FormattedText(
              sub,
              CultureInfo.CurrentCulture,
              FlowDirection.LeftToRight,
              new Typeface(ConverterFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
              ConverterFontSize,
              Brushes.Black,
              new NumberSubstitution(),
              TextFormattingMode.Display);

            // text now fits within the current size of text box
            if (formatted.Width <= width)
              break;

            // remove one more character from each half
            amt += 1;
          }

          // return the new truncated text
          return str.Substring(0, (str.Length / 2) - amt) + "..." + str.Substring((str.Length / 2) + amt, str.Length - (str.Length / 2) - amt);
        }
      }

      // no processing has been done
      return values[0];
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return new string[1] { value.ToString() };
    }
  }
}
