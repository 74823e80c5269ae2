/*
 * Multi-binding converter that builds a balloon outline as the union of a rounded body rectangle
 * and a triangular pointer on its top edge. Inputs, in order, are width, height, a Thickness
 * insetting the body, pointer width, pointer offset and an optional CornerRadius. Too few inputs,
 * or a width or height that is infinite or NaN, give an empty geometry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace IXTERIX.Wpf.Converters.BalloonPopup
{
    public class BalloonGenerator : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = new CombinedGeometry();
            // Each of the first five values must already be of the type it is cast to; an unset or
            // mismatched value makes the cast throw.
            if (values.Length < 5)
            {
                return result;
            }

            var actualWidth = (double)values[0];
            var actualHeight = (double)values[1];
            var popupThickness = (Thickness)values[2];
            var triangleWidth = (double)values[3];
            var triangleOffset = (double)values[4];
            if (double.IsInfinity(actualWidth) || double.IsNaN(actualWidth) || double.IsInfinity(actualHeight) || double.IsNaN(actualHeight))
            {
                return result;
            }

            double cornerRadius = 0;
            if (values.Length > 5)
            {
                var popupCornerRadius = (CornerRadius)values[5];
                // A RectangleGeometry takes one radius, so the four corners are averaged: 8, 8, 0,
                // 0 gives 4.
                cornerRadius = (popupCornerRadius.TopLeft + popupCornerRadius.TopRight + popupCornerRadius.BottomRight + popupCornerRadius.BottomLeft) / 4;
            }

            var halfTriangleWidth = triangleWidth / 2;
            var halfContentWidth = actualWidth / 2;

            // The body is inset by the thickness and clamped to a non-negative size, so insets
            // wider than the width give a zero-width rectangle.
            var popupBodyGeometry = new RectangleGeometry
            {
                RadiusX = cornerRadius,
                RadiusY = cornerRadius,
                Rect = new Rect(popupThickness.Left, popupThickness.Top, Math.Max(0, actualWidth - popupThickness.Left - popupThickness.Right), Math.Max(0, actualHeight - popupThickness.Top - popupThickness.Bottom))
            };

            var peakGeometry = new PathGeometry();
            var peakFigures = new PathFigureCollection();
            // Closed triangle with its apex on the top edge, at the horizontal centre plus the
            // offset, and its base on the body's top. Example: width 200, Thickness.Top 10,
            // pointer width 10 and offset 0 give apex (100, 0) and base (95, 10) to (105, 10),
            // above a body starting at y 10.
            var peakLineFigure = new PathFigure(
                new Point(halfContentWidth + triangleOffset, 0),
                new List<PathSegment>()
                {
                    new LineSegment(new Point(halfContentWidth + triangleOffset - halfTriangleWidth, popupThickness.Top), false),
                    new LineSegment(new Point(halfContentWidth + triangleOffset + halfTriangleWidth, popupThickness.Top), false)
                },
                true);
            peakFigures.Add(peakLineFigure);
            peakGeometry.Figures = peakFigures;

            // Union merges the pointer and the body into one filled shape.
            result.GeometryCombineMode = GeometryCombineMode.Union;
            result.Geometry1 = popupBodyGeometry;
            result.Geometry2 = peakGeometry;

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
