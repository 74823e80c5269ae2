/*
 * Slider value converter: a number goes out as an int, and text or any other value comes back as a
 * double.
 */
using System;
using System.Windows.Data;

namespace IXTERIX.Wpf.Converters.SimpleSlider
{
    public class DoubleToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4; null gives 0.
            return System.Convert.ToInt32(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double resultValue;
            // Parses with the current culture. Text that fails to parse gives 0.0, because both
            // branches are typed double.
            return double.TryParse(value.ToString(), out resultValue) ? resultValue : 0;
        }
    }
}
