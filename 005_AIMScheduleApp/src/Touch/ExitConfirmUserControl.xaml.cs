/*
 * Shows a yes/no exit confirmation inside the main window's overlay and reports the choice back
 * through two callbacks supplied by the owner. No collapses the overlay with a null argument, and
 * Yes disables both buttons and then asks the owner to close the program.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Wpf.Controls;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// ExitConfirmUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ExitConfirmUserControl : UserControl
    {
        /// <summary>
        /// 制作担当プログラムを終了させます
        /// </summary>
        private Action _mainWindowClose;

        /// <summary>
        /// オーバーレイを閉じる
        /// </summary>
        private Action<string> _mainWindowOverlayCollapsed;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public ExitConfirmUserControl(Action<string> mainWindowOverlayCollapsed, Action mainWindowClose)
        {
            InitializeComponent();
            _mainWindowOverlayCollapsed = mainWindowOverlayCollapsed;
            _mainWindowClose = mainWindowClose;

            ButtonYes.Click         += ButtonYes_Click;
            ButtonNo.Click          += ButtonNo_Click;
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            _mainWindowOverlayCollapsed(null);
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons are disabled before the close callback runs, so another tap cannot
            // start the close or dismiss path again while closing is under way.
            ButtonYes.IsEnabled = false;
            ButtonNo.IsEnabled = false;

            _mainWindowClose();
        }


    }
}
