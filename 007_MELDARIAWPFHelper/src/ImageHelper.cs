/*
 * Turns GDI+ bitmaps into WPF images and into clip geometry. ConvertToBitmapSource round-trips a
 * bitmap through an in-memory PNG. ConvertToMaskClip uses it to read the raw pixels, scans each
 * row for runs of white pixels and adds one rectangle per run to a PathGeometry.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace MELDARIA.WPFHelper
{
    public class ImageHelper
    {
        public static System.Windows.Media.Imaging.BitmapSource ConvertToBitmapSource(System.Drawing.Bitmap bmp)
        {
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            PngBitmapDecoder decoder = new PngBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            return decoder.Frames[0];
        }
        
        /// <summary>
        /// convert the region of the Bitmap(255, 255, 255) to PathGeometry
        /// </summary>
        public static System.Windows.Media.PathGeometry ConvertToMaskClip(System.Drawing.Bitmap bmpClip)
        {
            System.Windows.Media.PathGeometry path = new System.Windows.Media.PathGeometry();
            System.Windows.Media.Imaging.BitmapSource bmpSource = ConvertToBitmapSource(bmpClip);

            // The stride is counted with no row padding, so j below runs through the whole buffer
            // without being reset for each row.
            int stride = bmpSource.PixelWidth * bmpSource.Format.BitsPerPixel / 8;
            byte[] data = new byte[bmpSource.PixelHeight * stride];
            bmpSource.CopyPixels(data, stride, 0);

            // Start column of the current white run on the row, or -1 while no run is open.
            Int32 wNode = -1;

            int i, j = 0;
            for (i = 0; i < bmpSource.PixelHeight; i++)
            {
                wNode = -1;

                int k = 0;
                for (k = 0; k < bmpSource.PixelWidth; k++)
                {
                    // A pixel counts as white when its first three bytes are 255, which holds in
                    // both RGB and BGR order; any fourth byte, such as alpha, is ignored.
                    if (data[j] == 255 && data[j + 1] == 255 && data[j + 2] == 255)
                    {
                        if (wNode == -1)
                            wNode = k;
                    }
                    else
                    {
                        if (wNode != -1)
                        {
                            // A run from wNode to the pixel before k becomes a one-row rectangle.
                            // Example: white at columns 2 to 4 on row 5 gives a rectangle from
                            // (2,5) to (5,6).
                            System.Windows.Media.RectangleGeometry rect = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(new System.Windows.Point(wNode, i), new System.Windows.Point(k, i + 1)));
                            path.AddGeometry(rect);
                            wNode = -1;
                        }
                    }

                    j += bmpSource.Format.BitsPerPixel / 8;
                }
                // A run still open at the end of the row closes at k, which now equals PixelWidth:
                // with a width of 10 and white from column 7 on, the rectangle spans x 7 to 10.
                if (wNode != -1)
                {
                    System.Windows.Media.RectangleGeometry rect = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(new System.Windows.Point(wNode, i), new System.Windows.Point(k, i + 1)));
                    path.AddGeometry(rect);
                    wNode = -1;
                }
                        
            }



            // Rectangles in one row never overlap and rows only touch at their edges, so Nonzero
            // fills exactly the white pixels.
            path.FillRule = System.Windows.Media.FillRule.Nonzero;
            return path;
        }
    }
}
