/*
 * Confirmation overlay whose two outcomes are callbacks passed in by the owner. The Yes command
 * collapses the main window's overlay with a null argument, and the No button calls the callback
 * that returns to the schedule event edit screen. It stores its callbacks before
 * InitializeComponent runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Wpf.Controls;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// MasterEventDeleteConfirmUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MasterEventDeleteConfirmUserControl : UserControl
    {
        /// <summary>
        /// オーバーレイを閉じる為のコールバック
        /// </summary>
        private Action<string> _mainWindowOverlayCollapsed;

        /// <summary>
        /// イベントを登録し、再度入力画面へ戻せます
        /// </summary>
        private Action _stayScheduleEventEdit;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public MasterEventDeleteConfirmUserControl(Action<string> mainWindowOverlayCollapsed, Action stayScheduleEventEdit)
        {
            _mainWindowOverlayCollapsed = mainWindowOverlayCollapsed;
            _stayScheduleEventEdit = stayScheduleEventEdit;

            InitializeComponent();
        }

        /// <summary>
        /// 「いいえ」　押下したら再編集画面へ
        /// </summary>
        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // No does not close the overlay itself; returning to the edit screen is left entirely
            // to the supplied callback.
            _stayScheduleEventEdit();
        }

        /// <summary>
        /// OK押下　→　マスターイベント削除
        /// </summary>
        private void Yes_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Passes null, as the other overlay controls do when they dismiss the overlay.
            _mainWindowOverlayCollapsed(null);
        }
    }
}
