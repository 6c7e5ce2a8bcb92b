/*
 * Turns several bound values into Visible or Collapsed, depending on whether any of them is a
 * non-empty string.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace IxdaRex.WPF
{
  internal class StringsToVisibilityConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Non-string values are skipped; when there are no strings at all, All is true, so the
      // result is Collapsed.
      return ((IEnumerable) values).OfType<string>().All<string>((Func<string, bool>) (s => string.IsNullOrEmpty(s))) ? (object) Visibility.Collapsed : (object) Visibility.Visible;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
