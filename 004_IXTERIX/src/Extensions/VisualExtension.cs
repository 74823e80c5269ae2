/*
 * Reads the device scale that WPF applies to a visual, returning it as an x and y factor pair.
 */
using System.Windows;
using System.Windows.Media;

namespace IXTERIX.Extensions
{
    public static class VisualExtension
    {
        #region Public static members
        public static Point GetDpiScaleFactor(this Visual visual)
        {
            PresentationSource pSource = PresentationSource.FromVisual(visual);

            // CompositionTarget is the route by which the visual is getting its scaling factor.
            if (pSource != null && pSource.CompositionTarget != null)
            {
                // M11 and M22 are the horizontal and vertical scale terms, so at 144 DPI both are
                // 1.5.
                return new Point(pSource.CompositionTarget.TransformToDevice.M11, pSource.CompositionTarget.TransformToDevice.M22);
            }

            // A visual not yet shown in a window has no source, so an unscaled 1 by 1 factor is
            // returned.
            return new Point(1.0, 1.0);
        }
        #endregion
    }
}
