/*
 * Handles the two buttons of an exit confirmation panel. Yes raises CloseRequest for the host to
 * act on. No hides the panel and then runs the optional _manualModeCheck action, which the owner
 * sets through the public field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.TouchUi.Properties;

namespace IXTERIX.TouchUi
{
    /// <summary>
    /// ExitConfirmControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ExitConfirmControl : UserControl
    {
        internal event EventHandler CloseRequest;

        public Action _manualModeCheck;

        public ExitConfirmControl()
        {
            this.InitializeComponent();

            this.ButtonYes.Click += ButtonYes_Click;
            this.ButtonNo.Click += ButtonNo_Click;
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            if(this.CloseRequest != null)
            {
                this.CloseRequest(this, EventArgs.Empty);
            }
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            // The panel is hidden before the check runs, so the check sees it as already
            // dismissed.
            this.Visibility = Visibility.Hidden;
            if(this._manualModeCheck!=null)
            _manualModeCheck();
        }

    }
}
