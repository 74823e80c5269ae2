/*
 * Code-behind for an offline notice panel. Its close button only raises CloseRequest, and hiding
 * or removing the panel is left to whoever subscribes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.TouchUi.Properties;

namespace IXTERIX.TouchUi
{
    /// <summary>
    /// OfflineControl.xaml の相互作用ロジック
    /// </summary>
    public partial class OfflineControl : UserControl
    {
        #region field
        internal event EventHandler CloseRequest;
        #endregion

        #region constructor
        public OfflineControl()
        {
            this.InitializeComponent();

            this.ButtonClose.Click += ButtonClose_Click;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, clicking close does nothing.
            if(this.CloseRequest != null)
            {
                this.CloseRequest(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
