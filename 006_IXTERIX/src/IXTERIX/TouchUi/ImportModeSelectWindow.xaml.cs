/*
 * Lets the user choose between importing a folder and importing a file. Each button passes
 * "FolderSelection" or "FileSelection" to the callback given at construction, then closes the
 * window. The callback runs once, before Close, and the field is cleared. Closing the window
 * without pressing a button never calls it.
 */
using System.Windows;
using IXTERIX.TouchUi.Properties;

namespace IXTERIX.TouchUi
{
    /// <summary>
    /// ImportModeSelectWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportModeSelectWindow : System.Windows.Window
    {
        #region field
        private System.Action<string> _callback;
        #endregion

        #region constructor
        public ImportModeSelectWindow(System.Action<string> callback)
        {
            this._callback = callback;

            InitializeComponent();
        }
        #endregion

        #region イベントハンドラ
        /// <summary>
        /// フォルダ選択ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            _callback("FolderSelection");
            // After the choice is delivered, the window no longer holds the caller's delegate.
            _callback = null;
            this.Close();
        }
        /// <summary>
        /// ファイル選択ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            _callback("FileSelection");
            _callback = null;
            this.Close();
        }
        #endregion
    }
}
