using System;
using System.Windows;
using System.Windows.Controls;


namespace IXTERIX.TouchUi
{
    /// <summary>
    /// Interaction ロジック Version.xaml
    /// </summary>
    public partial class VersionWindow : System.Windows.Window
    {
        /// <summary>
        /// Shows the given text as-is. The window sizes to its content and centres on its Owner
        /// when one is set.
        /// </summary>
        public VersionWindow(string version)
        {
            InitializeComponent();
            this.VersionText.Text = version;
        }

        /// <summary>Button Click で発生します。 </summary>
        /// <param name="sender"> イベント発生元です。 </param>
        /// <param name="e"> イベント引数です。</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
