/*
 * Lists schedule entries for cancellation through the CollectionViewSource resource
 * "ScheudleViewSource" and keeps the cancel flags of entries that share a start time consistent.
 * SetScheduleData takes the caller's collection, hooks each entry's cancel-change event and binds
 * the collection to the view. When an entry is cancelled and every other eligible entry at that
 * time is already cancelled, the first of them is re-enabled if it is marked 時刻重複. When an entry
 * is re-enabled, every other eligible entry at that time is marked 時刻重複 and cancelled. Entries
 * marked 除外イベント or 放送内容取得不可 are left out of this.
 */
using AIM.ScheduleApp.DataViews;
using IXTERIX.Scheduling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Logs;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// ScheduleCancelUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ScheduleCancelUserControl : UserControl
    {

        #region メンバ変数
        /// <summary>
        /// コレクションビュー
        /// </summary>
        private System.Windows.Data.CollectionViewSource _collectionViewSchedule;

        /// <summary>
        /// スケジュールデータのリスト
        /// </summary>
        private ObservableCollection<ScheduleInfoView> _schedules = new ObservableCollection<ScheduleInfoView>();

        /// <summary>
        /// 動作中の行事リスト
        /// </summary>
        private List<ScheduleEventItems> _operatingSchedule = new List<ScheduleEventItems>();

        /// <summary>
        /// UC切り替え用デリゲート
        /// </summary>
        private Action<object, string, ObservableCollection<ScheduleInfoView>> ChangeGridCollapsed;
        #endregion


        #region コンストラクタ・デストラクタ
        /// <summary>
        /// コントロールのインスタンスを初期化する
        /// </summary>
        /// <param name="changeGridCollapsed">UC切り替え用デリゲート</param>
        public ScheduleCancelUserControl(Action<object, string, ObservableCollection<ScheduleInfoView>> changeGridCollapsed)
        {
            // The resource lookup below needs the loaded component, and DataContext = this lets
            // the markup bind to this control's own members.
            this.InitializeComponent();
            // UC切り替え用デリゲート設定
            this.ChangeGridCollapsed = changeGridCollapsed;

            // コレクションビュー取得
            _collectionViewSchedule = (System.Windows.Data.CollectionViewSource)this.Resources["ScheudleViewSource"];

            //DataContextに自身を指定
            this.DataContext = this;
        }
        #endregion

        #region メソッド
        #region 予定情報の設定
        /// <summary>
        /// 予定を設定する
        /// </summary>
        /// <param name="schedules">予定</param>
        /// <remarks>
        /// 予定はリストに設定する
        /// </remarks>
        public void SetScheduleData(ObservableCollection<ScheduleInfoView> schedules)
        {
            // The field now refers to the caller's collection itself, so later changes made to it
            // through the caller show in the list.
            _schedules = schedules;
            foreach (var item in _schedules)
            {
                // Only entries present at this call get the handler. Every cancel-flag change on
                // them then runs Sc_IsEventCancelPropertyChanged.
                item.IsEventCancelPropertyChanged += Sc_IsEventCancelPropertyChanged;
            }
            ViewScheduleList();
        }

        /// <summary>
        /// キャンセルフラグが変更されたときの処理
        /// </summary>
        /// <param name="sender">呼び出し元オブジェクト</param>
        /// <param name="e">変更情報</param>
        private void Sc_IsEventCancelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsEventCancel changes are acted on, and a sender that is not a ScheduleInfoView
            // is ignored.
            if (e.PropertyName == "IsEventCancel")
            {
                ScheduleInfoView siv = sender as ScheduleInfoView;
                if (siv != null)
                {
                    // ON(キャンセルフラグあり）
                    if (siv.IsEventCancel)
                    {
                        // 同じ時刻のものを探す
                        var ModifiedView = _schedules.Where(n => n.StartDate.ToShortTimeString() == siv.StartDate.ToShortTimeString());
                        // Example: A and B share 09:00, and B is already cancelled as 時刻重複.
                        // Cancelling A finds B, sees no uncancelled eligible entry besides A, and
                        // re-enables B. The re-entered handler then keeps B and marks A 時刻重複.
                        // Entries match when their ToShortTimeString output is equal, so the date
                        // is ignored.
                        if (ModifiedView != null)
                        {
                            // 更新対象を探す(除外イベント、放送内容取得不可でないこと）
                            ScheduleInfoView otherView = ModifiedView.Where(n => n != siv && n.Notify != "除外イベント" && n.Notify != "放送内容取得不可").FirstOrDefault();
                            // 残っているtipsは自分以外１件だと思うので、それを解除する。（除外イベントを除く)
                            if (otherView != null && otherView.Notify == "時刻重複"
                                && !ModifiedView.Any(n => n != siv && n.Notify != "除外イベント" && n.Notify != "放送内容取得不可" && !n.IsEventCancel))
                            {
                                // This assignment raises this handler again for otherView with
                                // IsEventCancel false, which runs the branch below.
                                otherView.IsEventCancel = false;
                                // Notify is cleared only after the re-entered handler returns.
                                // During that call this entry still reads 時刻重複 and still counts as
                                // eligible there.
                                otherView.Notify = "";
                            }
                        }
                    }
                    // OFF 自分で解除した場合に同じ時刻でキャンセルされているものを解除する
                    else
                    {
                        // Uses the same start-time match as the cancel branch, taken from the
                        // entry that was just re-enabled.
                        var ModifiedView = _schedules.Where(n => n.StartDate.ToShortTimeString() == siv.StartDate.ToShortTimeString());
                        if (ModifiedView != null)
                        {
                            // 除外イベント、放送内容取得不可は除く
                            var ModifiedView2 = ModifiedView.Where(n => n.Notify != "除外イベント" && n.Notify != "放送内容取得不可");
                            // The entry just re-enabled is kept if eligible, otherwise the first eligible one at that time,
                            // and every other eligible one is marked as a duplicate and cancelled.
                            // Setting IsEventCancel true re-enters this handler for each of them.
                            ScheduleInfoView first = ModifiedView2.Contains(siv) ? siv : ModifiedView2.FirstOrDefault();
                            if (ModifiedView2 != null)
                            {
                                // This is every eligible entry other than first. If A is
                                // re-enabled and B and C are eligible at the same time, both B and
                                // C get cancelled.
                                var sv3 = ModifiedView2.Where(n => n != first);
                                if (sv3 != null)
                                {
                                    foreach (var v in sv3)
                                    {
                                        if (v.Notify != "放送内容取得不可")
                                        {
                                            // Notify is set before the flag so that v already
                                            // reads 時刻重複 when the handler re-enters for it.
                                            v.Notify = "時刻重複";
                                            v.IsEventCancel = true;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// scheduleをコレクションビューに設定する
        /// </summary>
        public void ViewScheduleList()
        {
            // コレクションビュー取得
            _collectionViewSchedule = (System.Windows.Data.CollectionViewSource)this.Resources["ScheudleViewSource"];

            // 配列をコレクションビューに設定
            _collectionViewSchedule.Source = _schedules;
            // Registers a lock object so WPF bindings can follow changes made to the collection
            // from other threads. Each call registers a new lock object.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(_schedules, new object());
        }
        #endregion

        #region 確定
        /// <summary>
        /// 行事キャンセル確認画面を閉じる。
        /// </summary>
        /// <param name="sender">発生源</param>
        /// <param name="e">引数</param>
        private void CommandBinding_CloseExecuted(
            object sender
            , ExecutedRoutedEventArgs e)
        {
            // Closes by calling the delegate with all-null arguments. Without a delegate the
            // command does nothing.
            if (null != ChangeGridCollapsed)
            {
                this.ChangeGridCollapsed(null, null, null);
            }
        }
        #endregion

        #region 保存
        /// <summary>
        /// 保存イベント
        /// </summary>
        /// <param name="sender">発生源</param>
        /// <param name="e">引数</param>
        private void CommandBinding_SaveExecuted(
            object sender
            , ExecutedRoutedEventArgs e)
        {
        }
        #endregion


        /// <summary>
        /// 保存可否の判定
        /// </summary>
        private void CommandBinding_SaveCanExecute(
            object sender
            , CanExecuteRoutedEventArgs e)
        {

        }
        #endregion
    }
}
