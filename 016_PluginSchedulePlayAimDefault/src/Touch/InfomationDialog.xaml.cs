/*
 * A small user control that shows the given text and hides itself when its hide button is clicked.
 */
using System.Windows.Controls;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// InfomationDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class InfomationDialog : UserControl
    {
        public InfomationDialog(string text)
        {
            InitializeComponent();

            this.HideButton.Click += Close_Click;

            InfoText.Text = text;
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hidden keeps the control's layout space, and the owner can show it again by setting
            // Visibility.
            this.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
