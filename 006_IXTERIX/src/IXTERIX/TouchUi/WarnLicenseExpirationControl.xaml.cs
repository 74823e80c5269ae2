/*
 * Code-behind for the license expiry warning panel. Its close button hides the panel and then
 * calls the completion action given to the constructor, so the owner learns that the warning was
 * dismissed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXTERIX.TouchUi
{
    /// <summary>
    /// WarnLicenseExpirationControl.xaml の相互作用ロジック
    /// </summary>
    public partial class WarnLicenseExpirationControl : UserControl
    {
        private Action Completion;

        public WarnLicenseExpirationControl(Action completion)
        {
            InitializeComponent();

            this.ButtonClose.Click += ButtonClose_Click;

            Completion = completion;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Hidden first, so the completion action runs with the panel no longer visible.
            this.Visibility = Visibility.Hidden;
            if (this.Completion != null)
            {
                Completion();
            }
        }

    }
}
