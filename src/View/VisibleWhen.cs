using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EspressivoMaster.View
{
    /// <summary>
    /// Shows an element when the bound value (a page of EFUNCTION or EWIZARD, or a bool) reads as
    /// the converter parameter.
    /// </summary>
    public class VisibleWhen : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == parameter?.ToString() ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
