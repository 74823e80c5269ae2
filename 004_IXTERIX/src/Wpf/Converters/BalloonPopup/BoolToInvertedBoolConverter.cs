/*
 * One-way binding converter that negates a bool. Any other input, null included, gives false, and
 * converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace IXTERIX.Wpf.Converters.BalloonPopup
{
    public class BoolToInvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !(bool)value;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack() of BoolToInvertedBoolConverter is not implemented");
        }
    }
}
