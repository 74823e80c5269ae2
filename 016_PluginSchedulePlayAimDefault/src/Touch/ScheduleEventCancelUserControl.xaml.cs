/*
 * Shows a schedule list for cancelling events and reacts to each item's
 * IsEventCancelPropertyChanged so that events sharing a start time are resolved against each
 * other. When an event is cancelled and no eligible event at that time stays active, an event that
 * was displaced for overlap is restored. Items marked "除外イベント" or "放送内容取得不可" take no part in this.
 * SetScheduleData subscribes the handler and binds the items to the ScheudleViewSource resource,
 * and DelScheduleData unsubscribes the same items. The close command collapses the control and
 * raises ScheduleCancelClose, and MoveToCurrent scrolls to the item marked IsNearest.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using IXTERIX.Broadcasting;
using System.Windows.Input;
using System.Collections.Generic;
using IXTERIX.Scheduling;
using System.Windows.Media;
using System.Windows.Data;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// ScheduleEventCancelUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ScheduleEventCancelUserControl : UserControl
    {
        private CollectionViewSource _collectionViewSchedule;

        private ObservableCollection<ScheduleInfoView> _schedules = new ObservableCollection<ScheduleInfoView>();
        
        Action<object, string, ObservableCollection<ScheduleInfoView>> ChangeGridCollapsed;

        public ScheduleEventCancelUserControl(Action<object, string, ObservableCollection<ScheduleInfoView>> changeGridCollapsed)
        {
            InitializeComponent();

            ChangeGridCollapsed = changeGridCollapsed;

            _collectionViewSchedule = (CollectionViewSource)this.Resources["ScheudleViewSource"];

            this.DataContext = this;
        }

        /// <summary>
        /// Replaces the held collection, subscribes every item and rebinds the view;
        /// DelScheduleData must later get the same items so the handler is removed from them.
        /// </summary>
        public void SetScheduleData(ObservableCollection<ScheduleInfoView> schedules) {
            _schedules = schedules;
            foreach (ScheduleInfoView schedule in _schedules) {
                schedule.IsEventCancelPropertyChanged += Sc_IsEventCancelPropertyChanged;
            }
            ViewScheduleList();
        }

        public void DelScheduleData(ObservableCollection<ScheduleInfoView> schedules) {
            _schedules = schedules;
            foreach (ScheduleInfoView schedule in _schedules) {
                schedule.IsEventCancelPropertyChanged -= Sc_IsEventCancelPropertyChanged;
            }
        }

        /// <summary>
        /// ScheduleInfoViewの値が変わったときに入る
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Sc_IsEventCancelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEventCancel")
            {
                ScheduleInfoView siv = sender as ScheduleInfoView;
                if (siv != null)
                {
                    if (siv.IsEventCancel)
                    {
                        // 該当のスケジュールを全て取得する
                        var filteredData = _schedules.Where(n => n.StartDate.ToShortTimeString() == siv.StartDate.ToShortTimeString());
                        if (filteredData != null)
                        {
                            // 除外予定は対象外にすること
                            var srcData = filteredData.Where(n => n != siv && n.Notify != "除外イベント" && n.Notify != "放送内容取得不可").FirstOrDefault();
                            // It is restored only if it carries the overlap flag and every other
                            // eligible event at that time is cancelled, so cancelling the last
                            // active event brings the displaced one back.
                            if (srcData != null && srcData.Notify == "時刻重複"
                                && !filteredData.Any(n => n != siv && n.Notify != "除外イベント" && n.Notify != "放送内容取得不可" && !n.IsEventCancel))
                            {
                                srcData.IsEventCancel = false;
                                srcData.Notify = "";
                            }
                        }

                    }
                    else 
                    {
                        // 該当のスケジュールを全て取得する
                        var filteredDatas = _schedules.Where(n => n.StartDate.ToShortTimeString() == siv.StartDate.ToShortTimeString());
                        if (filteredDatas != null)
                        {
                            // When an event is un-cancelled, that event stays active. Every other
                            // eligible event at that time is cancelled
                            // and flagged "時刻重複".
                            IEnumerable<ScheduleInfoView> srcDatas = filteredDatas.Where(n => n.Notify != "除外イベント" && n.Notify != "放送内容取得不可");
                            ScheduleInfoView first = siv;
                            
                            
                            // 戻したものを除き、除外予定でないものはすべて時刻重複設定とする
                            if (srcDatas != null) {
                                IEnumerable<ScheduleInfoView> changeDatas = srcDatas.Where(n => n != first);
                                if (changeDatas != null) {
                                    foreach (ScheduleInfoView ch in changeDatas)
                                    {
                                        if (ch.Notify != "放送内容取得不可")
                                        {
                                            ch.Notify = "時刻重複";
                                            ch.IsEventCancel = true;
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
        /// スケジュールデータを編集完了したときに、更新する。
        /// </summary>
        public void ViewScheduleList()
        {
            //--EPGからのセット--//
            _collectionViewSchedule = (CollectionViewSource)this.Resources["ScheudleViewSource"];
            // Points the view at the current _schedules, so a newly assigned collection shows up
            // in the list.
            _collectionViewSchedule.Source = _schedules;

            //--複数スレッドからアクセスする場合にコレクションビューの同期を行う。--//
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(_schedules, new object());
            
        }

        /// <summary>
        /// 除外予定指示の表示を消す
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_CloseExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // Hides the control before notifying ScheduleCancelClose listeners.
            Visibility = Visibility.Collapsed;
            ScheduleCancelClose?.Invoke(sender, e);
        }

        internal event EventHandler ScheduleCancelClose;

        public void MoveToCurrent()
        {
            if (ScheduleCancelListBox.Items.Count == 0)
            {
                return;
            }

            // The loop does not stop at the first match, so the last item with IsNearest wins; if
            // none is set, the top item is used.
            int index = 0;
            for (int i = 0; i < ScheduleCancelListBox.Items.Count; i++)
            {
                if ((ScheduleCancelListBox.Items[i] as ScheduleInfoView).IsNearest)
                {
                    index = i;
                }
            }


            // The ListBox has no visual children until its template is applied, so scrolling is
            // skipped before then; the cast expects the first child to be a Border that wraps the
            // ScrollViewer.
            if (VisualTreeHelper.GetChildrenCount(ScheduleCancelListBox) > 0)
            {
                ((ScrollViewer)(VisualTreeHelper.GetChild(ScheduleCancelListBox, 0) as Border).Child).ScrollToBottom();

                // Because the list was first scrolled to the bottom, ScrollIntoView has to move up
                // to reach the item.
                ScheduleCancelListBox.ScrollIntoView(ScheduleCancelListBox.Items[Math.Min(index, ScheduleCancelListBox.Items.Count - 1)]);
            }
        }
    }

}
