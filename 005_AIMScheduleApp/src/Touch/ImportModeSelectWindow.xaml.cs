/*
 * Small window that lets the user pick how to import, reports the choice to the caller as the
 * string "FolderSelection" or "FileSelection", and then closes itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// ImportModeSelectWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportModeSelectWindow : System.Windows.Window
    {
        /// <summary>
        /// コールバック
        /// </summary>
        private Action<string> _callback;

        public ImportModeSelectWindow(Action<string> callback)
        {
            _callback = callback;
            InitializeComponent();
        }

        /// <summary>
        /// フォルダー選択形式での取り込み
        /// </summary>
        private void FolderSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            // The callback runs before Close, so the caller receives the chosen mode while this
            // window is still open.
            _callback("FolderSelection");
            this.Close();
        }


        /// <summary>
        /// ファイル選択形式での取り込み
        /// </summary>
        private void FileSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            _callback("FileSelection");
            this.Close();
        }
    }
}
