/*
 * Multi-binding converter that shrinks an outer CornerRadius into the radius for an inner border,
 * subtracting at each corner the thicknesses that meet there. It takes the radius and one
 * Thickness, plus up to two optional Thickness values that default to zero.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace IXTERIX.Wpf.Converters.ColorButton
{
    public class InnerCornerRadiusGenerator : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = new CornerRadius
            {
                BottomLeft = 0,
                BottomRight = 0,
                TopLeft = 0,
                TopRight = 0
            };
            // Fewer than two values give square corners.
            if (values.Length < 2)
            {
                return result;
            }
            var radius = (CornerRadius)values[0];
            var customThickness = (Thickness)values[1];
            var nameThickness=values.Length > 2 ? (Thickness)values[2] : new Thickness();
            var bodyThickness=values.Length > 3 ? (Thickness)values[3] : new Thickness();
            // Each corner subtracts its two adjacent sides: a quarter of them from the first and
            // third thickness and half from the second, clamped at 0. Example: TopLeft 10, first
            // thickness 2 and 2, second 2 and 2, no third: 10 - 1 - 2 = 7.
            result.TopLeft = Math.Max(0, radius.TopLeft - (customThickness.Top + customThickness.Left) / 4.0 - (nameThickness.Top + nameThickness.Left) / 2.0 - (bodyThickness.Top + bodyThickness.Left) / 4.0);
            result.TopRight = Math.Max(0, radius.TopRight - (customThickness.Top + customThickness.Right) / 4.0 - (nameThickness.Top + nameThickness.Right) / 2.0 - (bodyThickness.Top + bodyThickness.Right) / 4.0);
            result.BottomLeft = Math.Max(0, radius.BottomLeft - (customThickness.Bottom + customThickness.Left) / 4.0 - (nameThickness.Bottom + nameThickness.Left) / 2.0 - (bodyThickness.Bottom + bodyThickness.Left) / 4.0);
            result.BottomRight = Math.Max(0, radius.BottomRight - (customThickness.Bottom + customThickness.Right) / 4.0 - (nameThickness.Bottom + nameThickness.Right) / 2.0 - (bodyThickness.Bottom + bodyThickness.Right) / 4.0);
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
