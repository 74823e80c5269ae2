/*
 * Lets the user pick an RGB color with three sliders and shows it beside the starting color. The
 * constructor seeds the sliders, text boxes, stored result and both preview images from the given
 * color. Each slider change then updates its text box, rebuilds the result from all three sliders
 * and repaints only the new preview. Result holds the last built color, and the OK button sets
 * DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MELDARIA.WPFHelper
{
    public partial class ColorDialog : Window
    {
        #region member variable
        /// <summary>
        /// Starts as the given color, including its alpha, and becomes fully opaque once any slider
        /// moves.
        /// </summary>
        System.Windows.Media.Color m_colResult;
        #endregion

        #region Constructor
        public ColorDialog(System.Windows.Media.Color color)
        {
            try
            {
                InitializeComponent();

                m_sldR.Minimum = 0;
                m_sldR.Maximum = 255;
                m_sldR.SmallChange = 1;
                m_sldR.Value = color.R;
                // The handlers are attached only after Value is set, so seeding the sliders does
                // not run SetResultColor while the other sliders still hold their defaults.
                m_sldR.ValueChanged += new RoutedPropertyChangedEventHandler<double>(m_sldR_ValueChanged);
                m_tbR.Text = color.R.ToString();

                m_sldG.Minimum = 0;
                m_sldG.Maximum = 255;
                m_sldG.SmallChange = 1;
                m_sldG.Value = color.G;
                m_sldG.ValueChanged += new RoutedPropertyChangedEventHandler<double>(m_sldG_ValueChanged);
                m_tbG.Text = color.G.ToString();

                m_sldB.Minimum = 0;
                m_sldB.Maximum = 255;
                m_sldB.SmallChange = 1;
                m_sldB.Value = color.B;
                m_sldB.ValueChanged += new RoutedPropertyChangedEventHandler<double>(m_sldB_ValueChanged);
                m_tbB.Text = color.B.ToString();

                m_colResult = color;

                this.SetImageColor(m_imgOld, color);
                this.SetImageColor(m_imgNew, color);

                m_btnOK.Content = Properties.Resources.OK;
                m_btnCancel.Content = Properties.Resources.CANCEL;
            }
            catch (Exception e)
            {
                LoggingHelper.ErrorLog(e);
                throw e;
            }
        }
        #endregion

        #region public property
        public System.Windows.Media.Color Result { get { return m_colResult; } }
        #endregion

        #region event handler
        void m_sldR_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // A dragged slider can give a fractional value, and Convert.ToInt32 rounds to the
                // nearest integer with ties to even, so 127.5 shows as 128 and 128.5 also shows as
                // 128.
                m_tbR.Text = Convert.ToInt32(m_sldR.Value).ToString();
                SetResultColor();
            }
            catch (Exception ex)
            {
                LoggingHelper.ErrorLog(ex);
            }
        }
        void m_sldG_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                m_tbG.Text = Convert.ToInt32(m_sldG.Value).ToString();
                SetResultColor();
            }
            catch (Exception ex)
            {
                LoggingHelper.ErrorLog(ex);
            }
        }
        void m_sldB_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                m_tbB.Text = Convert.ToInt32(m_sldB.Value).ToString();
                SetResultColor();
            }
            catch (Exception ex)
            {
                LoggingHelper.ErrorLog(ex);
            }
        }
        private void m_btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                LoggingHelper.ErrorLog(ex);
            }
        }
        #endregion

        #region private methods
        private void SetResultColor()
        {
            // Convert.ToByte rounds the same way as the text boxes, so the color matches the
            // numbers shown, and the slider range of 0 to 255 keeps each value within a byte.
            m_colResult.R = Convert.ToByte(m_sldR.Value);
            m_colResult.G = Convert.ToByte(m_sldG.Value);
            m_colResult.B = Convert.ToByte(m_sldB.Value);
            // Alpha is forced to fully opaque, which drops any transparency of the starting color.
            m_colResult.A = 255;
 

            this.SetImageColor(m_imgNew, m_colResult);
        }
        private void SetImageColor(System.Windows.Controls.Image img, System.Windows.Media.Color newColor)
        {
            // The size is the numeric Value of the first column width and the first row height of
            // m_panel.
            double w = (double)m_panel.ColumnDefinitions[0].Width.Value;
            double h = (double)m_panel.RowDefinitions[0].Height.Value;

            System.Windows.Media.GeometryGroup gropuGeo = new System.Windows.Media.GeometryGroup();
            gropuGeo.Children.Add(new System.Windows.Media.RectangleGeometry(new Rect(0,0,w,h)));
            System.Windows.Media.GeometryDrawing geoGraw = new System.Windows.Media.GeometryDrawing();
            geoGraw.Geometry = gropuGeo;
            geoGraw.Brush = new System.Windows.Media.SolidColorBrush(newColor);
            // A zero-width pen adds no visible outline, so the rectangle shows only its fill.
            geoGraw.Pen = new System.Windows.Media.Pen(geoGraw.Brush, 0.0);
            var img1 = new System.Windows.Media.DrawingImage(geoGraw);
            // The image is frozen and never edited; each call builds and assigns a fresh one.
            img1.Freeze();

            img.Source = img1;
        }

        #endregion

    }
}
