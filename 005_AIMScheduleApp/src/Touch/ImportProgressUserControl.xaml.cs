/*
 * Overlay content shown while an import runs. Its OK command stays disabled until the owner
 * reports success through ImportFinish, and executing it calls the owner's close callback. The
 * control is its own DataContext, so XAML can bind Message and the other public members.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Wpf.Controls;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// ImportProgressUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportProgressUserControl : UserControl
    {
        /// <summary>
        /// メインウィンドウ通知用
        /// </summary>
        private Action _MainWIndowClose;

        /// <summary>
        /// オーバーレイを閉じる
        /// </summary>
        private Action<string> _MainWindowOverlayCollapsed;

        public ImportProgressUserControl(Action<string> mainWindowOverlayCollapsed,Action mainWindowClose)
        {
            InitializeComponent();
            _MainWindowOverlayCollapsed = mainWindowOverlayCollapsed;
            _MainWIndowClose = mainWindowClose;

            // OKButton refers to the named element OKClose, so the owner can reach the button
            // directly.
            OKButton = this.OKClose;

            this.DataContext = this;
        }


        /// <summary>
        /// エラー時メッセージ
        /// </summary>
        public string Message { get; set; }


        public bool _result;
        public void ImportFinish(bool result)
        {
            _result = result;
        }

        public ColorButton OKButton;

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute starts as false, so a false result leaves the command disabled; after
            // ImportFinish(true) the command is enabled once WPF next re-queries it.
            if (_result == true)
            {
                e.CanExecute = true;
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
           _MainWIndowClose();
        }
    }
}
