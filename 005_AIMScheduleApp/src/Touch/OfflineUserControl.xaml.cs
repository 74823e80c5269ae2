using System;
using System.Windows;
using System.Windows.Controls;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// OfflineUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class OfflineUserControl : UserControl
    {
        /// <summary>
        /// 画面を閉じるコールバックメソッド
        /// </summary>
        private Action _close;

        /// <summary>
        /// このクラスのインスタンスを初期化する
        /// </summary>
        /// <param name="close">画面を閉じるコールバックメソッド</param>
        public OfflineUserControl(Action close)
        {
            this.InitializeComponent();
            _close = close;
            // The close callback is not checked for null, so a null argument fails only when the
            // button is clicked.
            this.ButtonClose.Click += new RoutedEventHandler(ButtonClose_Click);
        }

        /// <summary>
        /// 閉じるボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            _close();
        }
    }
}
