/*
 * A WPF control that lists schedule entries as ScheduleInfoView rows, follows an operation time
 * passed in from outside, and starts or force-stops script playback when that time reaches an
 * entry. Rows come in through AddSchedule, Initialize or the ViewSchedule overloads, which wrap
 * ScheduleInfo objects, sort them by AnalysisTime, mark duplicate start times with
 * CheckTimeOverlap, and bind the list through a CollectionViewSource that filters by day.
 * TimeManager stores the operation time in _parseTime, and every time check here reads it, mostly
 * through operationTimeToAnalysisTime, so a new time only takes effect after it has been passed
 * in. PlayStatusChanged and the public flags ScheduleONStatus and LoadingSchedule decide whether
 * Schedule_timer starts a matched entry and whether SurveillanceScheduleEvent forces a stop.
 * Selection, edit, copy, cancel and visibility changes are passed outward through internal events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IXTERIX.Broadcasting;
using IXTERIX.Extensions;
using IXTERIX.Scheduling;
using IXTERIX.Logs;
using IXTERIX.Scripting;
using Plugin.SchedulePlay.AimDefault.Touch.DataViews;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// スケジュール一覧表示コントロール
    /// </summary>
    public partial class ScheduleList : UserControl, INotifyPropertyChanged
    {
        #region メンバ変数

        /// <summary>
        /// Backing list of rows. Initialize and both ViewSchedule overloads replace the instance
        /// instead of changing it in place, and the ViewSchedule overloads point the view source at
        /// the new instance.
        /// </summary>
        private ObservableCollection<ScheduleInfoView> _schedules = new ObservableCollection<ScheduleInfoView>();
        private CollectionViewSource _collectionViewSchedule;
        /// <summary>
        /// The next uncancelled row whose AnalysisTime is after the current time.
        /// CheckNextScheduleEvent sets it, and SurveillanceScheduleEvent and ShowNextEventTime read
        /// it.
        /// </summary>
        private ScheduleInfoView _watingEvent;
        /// <summary>
        /// The row that matched the current second in Schedule_timer. It stays pending across later
        /// calls until a start is attempted, so a start blocked by loading or playing can still run
        /// on a later tick.
        /// </summary>
        private ScheduleInfoView _scheduleEvent;
        /// <summary>
        /// Set only at the end of Initialize. Until then MoveToCurrent, MoveToEditEvent and
        /// CurrentCheck return without doing anything.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Stays false until the control first becomes visible. CurrentCheck does nothing before
        /// that point.
        /// </summary>
        private bool _isFirstVisibleChanged;
        private IScriptSource _scriptSource;
        /// <summary>
        /// True only while the view is being refreshed, so CurrentCheck skips its scroll checks
        /// while the item containers are regenerated.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Set by PlayStatusChanged. While true, Schedule_timer starts nothing new and
        /// SurveillanceScheduleEvent is allowed to force a stop.
        /// </summary>
        private bool _isPlaying;
        /// <summary>
        /// When set, its hour and minute replace the Offset setting in operationTimeToAnalysisTime.
        /// Its date and seconds are ignored.
        /// </summary>
        public DateTime? _nowOffsetTime = null;
        /// <summary>
        /// Operation-on flag. It allows playback and forced stops, it is copied into ScheduleON on
        /// rows that have passed, and while it is true only rows that have not yet come can be
        /// edited.
        /// </summary>
        public bool ScheduleONStatus;
        /// <summary>
        /// While true, Schedule_timer keeps a matched row pending and does not start it.
        /// </summary>
        public bool LoadingSchedule;
        /// <summary>
        /// The operation time that every comparison uses. It starts as the time of construction and
        /// is replaced only through TimeManager.
        /// </summary>
        public DateTime _parseTime = DateTime.Now;
        /// <summary>
        /// SurveillanceScheduleEvent calls this without a null check, so it must be assigned before
        /// playback can reach a forced stop.
        /// </summary>
        public Action ScheduleStop = null;

        #endregion

        #region コントロール用変数
        /// <summary>
        /// ステータス表示
        /// </summary>
        private string _status;

        /// <summary>
        /// タイトル表示
        /// </summary>
        private string _title;

        #endregion

        #region イベント

        /// <summary>
        /// 選択が行われたことを知らせるイベント
        /// </summary>
        internal event EventHandler<ScheduleInfoView> SelectionChanged;

        /// <summary>
        /// Only ever raised with true, each time the control becomes visible.
        /// </summary>
        internal event EventHandler<bool> VisibleChanged;

        internal event EventHandler ShowScheduleSelect;

        /// <summary>
        /// These forward command and button actions. CopyEvent and EditEvent pass the selected row
        /// itself, while SelectionChanged passes a deep copy.
        /// </summary>
        internal event EventHandler CreateNewEvent;
        internal event EventHandler<ScheduleInfoView> CopyEvent;
        internal event EventHandler<ScheduleInfoView> EditEvent;
        internal event EventHandler CancelEditEvent;

        #endregion

        #region パブリックコンストラクタ

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public ScheduleList()
        {
            // InitializeComponent must run first, because the resources and named elements used
            // below are created by it.
            this.InitializeComponent();
            // Stays hidden until CurrentCheck finds that the nearest row has scrolled out of view.
            this.MoveToCurrentTimeButton.Visibility = System.Windows.Visibility.Hidden;

            // CollectionViewSourceを用意しておく
            this._collectionViewSchedule =
                (CollectionViewSource)this.Resources["ScheudleViewSource"];

            // The view source is bound to the live list. The lock object registered with WPF lets
            // the binding system access this collection across threads.
            this._collectionViewSchedule.Source = this._schedules;
            BindingOperations.EnableCollectionSynchronization(this._schedules, new object());
            ((Storyboard)FindResource("OpGrid")).Completed += OnGridOpened;

            // XAML bindings resolve against this control's own properties, such as ScheduleTitle
            // and ScheduleStatus.
            this.DataContext = this;

        }

        //2019/1/24 グリッドを開いてから再度リストボックス初期選択の時間へスクロールするように修正
        void OnGridOpened(object sender, EventArgs e)
        {
            // With no selection there is nothing to scroll to after the opening animation
            // finishes.
            if (ScheduleListBox.SelectedItem == null)
            {
                return;
            }
            //スクロールが不完全のため、アニメーション完了後に再度瞳実施
            ScheduleListBox.ScrollIntoView(ScheduleListBox.SelectedItem);
        }

        /// <summary>
        /// Preloads rows in the order given. There is no sort and no overlap check, and
        /// _isInitialized stays false until Initialize runs.
        /// </summary>
        public ScheduleList(ObservableCollection<ScheduleInfo> schedules)
            : this()
        {
            this.AddSchedule(schedules);
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// タイトル表示用
        /// </summary>
        public string ScheduleTitle
        {
            get { return this._title; }
            set
            {
                this._title = value;
                this.OnPropertyChanged("ScheduleTitle");

            }
        }

        /// <summary>
        /// ステータス表示用
        /// </summary>
        public string ScheduleStatus
        {
            get { return this._status; }
            set
            {
                this._status = value;
                this.OnPropertyChanged("ScheduleStatus");
            }
        }

        /// <summary>
        /// 次回放送時刻表示用（CheckNextScheduleEvent が選んだ待機イベントの開始時刻）
        /// </summary>
        public string ShowNextEventTime
        {
            // Empty until CheckNextScheduleEvent finds a row. Otherwise it shows only the time of
            // day, for example 09:30:00.
            get { return this._watingEvent != null ? this._watingEvent.StartDate.ToString("HH:mm:ss") : string.Empty; }
        }

        //イベント場合分け用
        public string ERROR = "スケジュール読み込みエラー";
        public string OPERATING = "スケジュール運用中";
        public string OPERATION_STOPPED = "スケジュール運用停止中";
        public string MASTEREDIT = "マスタースケジュール編集中";


        #endregion

        #region プライベート
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更イベント
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            // The event is raised only when there is at least one subscriber.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void ScheduleListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ScheduleListBox.SelectedItem != null)
            {
                ScheduleInfoView sv = (ScheduleInfoView)this.ScheduleListBox.SelectedItem;
                // When the DebugFlag setting is "ON" the detail panel stays visible. Otherwise it
                // is collapsed to zero height.
                if (Settings.DebugFlag.Value == "ON")
                {
                    if (this.GridSubControl.Visibility != Visibility.Visible)
                        this.GridSubControl.Visibility = Visibility.Visible;
                }
                else
                {
                    this.GridSubControl.Height = 0;
                    this.GridSubControl.Visibility = Visibility.Collapsed;
                }
                // Subscribers get a deep copy, so any changes they make do not reach the row shown
                // in the list.
                this.SelectionChanged?.Invoke(this, sv.DeepCopy());
            }
        }
        /// <summary>
        /// Clearing the selection raises the list's SelectionChanged handler with a null item, so
        /// no outward event fires.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.GridSubControl.Visibility = Visibility.Hidden;
            this.ScheduleListBox.UnselectAll();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This checks the Visibility property, not e.NewValue. Either way, nothing happens
            // when the control becomes hidden.
            if (this.Visibility == Visibility.Visible)
            {
                this.VisibleChanged?.Invoke(this, true);
                // The first time the control is shown, it computes the nearest and passed rows and
                // scrolls to the nearest. On later showings it only re-sends the selected row so
                // that subscribers get fresh data.
                if (!_isFirstVisibleChanged)
                {
                    this.SetNearestTime();
                    this.CheckPassTheTime();
                    this.MoveToCurrent();
                    _isFirstVisibleChanged = true;
                }
                else
                {
                    // Any exception while re-sending the selection is swallowed.
                    try
                    {
                        //再表示時には最新の取得データを表示する為の処理
                        if (this.ScheduleListBox.SelectedItem != null)
                        {
                            ScheduleInfoView sv = (ScheduleInfoView)this.ScheduleListBox.SelectedItem;
                            this.SelectionChanged?.Invoke(this, sv.DeepCopy());
                        }
                    }
                    catch (Exception) { }

                }
            }
        }

        private void MoveToCurrentTimeButton_Click(object sender, RoutedEventArgs e)
        {
            this.MoveToCurrent();
            this.MoveToCurrentTimeButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hides rows whose date is more than ViewRange days from today, in either direction. For
        /// example, with ViewRange 1 and today the 10th, a row on the 12th gives Days 2 and is
        /// rejected, while a row on the 9th stays. Accepted is never set to true here, so rows
        /// inside the range keep the default.
        /// </summary>
        private void CollectionViewSchedule_Filter(object sender, FilterEventArgs e)
        {
            TimeSpan current = (e.Item as ScheduleInfoView).StartDate.Date - DateTime.Today;

            if (Math.Abs(current.Days) > Settings.ViewRange.Value)
                e.Accepted = false;

        }
        /// <summary>
        /// Marks rows that share a start time. The argument is cast to ObservableCollection, so any
        /// other IEnumerable type throws. A null argument skips the checks but throws
        /// ArgumentNullException at the final constructor call.
        /// </summary>
        public ObservableCollection<ScheduleInfoView> CheckTimeOverlap(IEnumerable<ScheduleInfoView> schedule)
        {
            if (schedule != null)
            {
                ObservableCollection<ScheduleInfoView> a = (ObservableCollection<ScheduleInfoView>)schedule;

                //2020/10/30 イベントを見直した時対策 表示時にクリア
                for (int i = 0; i < a.Count(); i++)
                {
                    // Earlier duplicate marks are cleared first, so a row whose clash has since
                    // been resolved becomes playable again.
                    if (a[i].Notify == "時刻重複")
                    {
                        a[i].Notify = "";
                        a[i].IsEventCancel = false;
                    }
                    
                }

                //2020/09/21 HashSetから返答が帰ってきた場合警告追加 重複は再生中止
                HashSet<DateTime> hashset = new HashSet<DateTime>();

                // Rows are visited in list order, so the first row at a given StartDate keeps it
                // and later ones are marked. For example, with three rows at 10:00 the first stays
                // valid and the second and third are cancelled. Rows already marked "放送内容取得不可" or
                // "除外イベント" are skipped and do not claim their start time.
                foreach (ScheduleInfoView item in a)
                {
                    //放送内容取得不可（除外イベント）は除外して時刻重複チェック
                    if (item.Notify != "放送内容取得不可" && item.Notify != "除外イベント" && !hashset.Add(item.StartDate))
                    {
                        // A duplicate whose Naiyou is "-" is marked as unavailable instead of as a
                        // time clash. Both cases are cancelled.
                        if(item.Naiyou != "-")
                        {
                            item.Notify = "時刻重複";
                            item.IsEventCancel = true;
                        }
                        else
                        {
                            item.Notify = "放送内容取得不可";
                            item.IsEventCancel = true;
                        }
                    }
                }
            }

            // Returns a new collection that holds the same row objects, so the marks set above
            // also appear in the input.
            return new ObservableCollection<ScheduleInfoView>(schedule);
        }

        /// <summary>
        /// 運用時刻とオフセットから分析時刻に変換する
        /// </summary>
        public int operationTimeToAnalysisTime(string mode)
        {
            string[] offsets = new string[2];

            //ロード時カウントが合っていない対策
            if (_nowOffsetTime != null)
                offsets = _nowOffsetTime?.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture).Split(':');
            else
                offsets = Settings.Offset.Value.Split(':');

            //秒数計算
            int offsetSeconds = int.Parse(offsets[0]) * 3600 + int.Parse(offsets[1]) * 60;
            //運用時刻
            int parseHour = _parseTime.Hour;
            int parseMinute = _parseTime.Minute;
            int parseSecond = 0;
            //運用時刻をカウントする場合のみ秒を追加
            if (string.IsNullOrEmpty(mode))
            {
                parseSecond = _parseTime.Second;
            }
            //分析時刻変換
            return (parseHour * 3600 + parseMinute * 60 + parseSecond - offsetSeconds + 86400) % 86400;
        }

        /// <summary>
        /// スケジュール初期化処理
        /// </summary>
        public void Initialize(ObservableCollection<IXTERIX.Scheduling.ScheduleInfo> schedules, Action<ObservableCollection<IXTERIX.Scheduling.ScheduleInfoView>> callback)
        {
            //スケジュールの画面表示への追加
            this.AddSchedule(schedules);
            // Sorting by AnalysisTime decides which row of a duplicate pair CheckTimeOverlap
            // keeps, and it also lets the first-match lookups elsewhere find the earliest row.
            ScheduleInfoView[] sortedSchedules = this._schedules.OrderBy(item => item. AnalysisTime).ToArray();

            //2020/10/30 みなおし
            ObservableCollection<ScheduleInfoView> items = this.CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(sortedSchedules));

            // The callback receives the sorted, checked list.
            this._schedules = items;

            if (callback != null)
                callback(this._schedules);

            //設定メニューのクリック処理
            this.ScheduleMenuPopup.Closed += ScheduleMenuPopup_Closed;

            // Set last, after the list is ready, so scrolling code never runs on a half-built
            // list.
            this._isInitialized = true;
        }

        /// <summary>
        /// When the settings popup closes, the Action of whichever setting item is selected is run,
        /// if it has one.
        /// </summary>
        private void ScheduleMenuPopup_Closed(object sender, EventArgs e)
        {
            Console.WriteLine("設定メニューをクリック");
            if (this.SettingList.SelectedItem != null)
            {
                SettingItemView sv = (SettingItemView)this.SettingList.SelectedItem;
                if (sv.Action != null)
                    sv.Action();
            }
        }

        /// <summary>
        /// 直近の時刻を設定
        /// </summary>
        public void SetNearestTime()
        {
            // Resets every row's flag, then marks the first row in list order whose AnalysisTime
            // is at or after now. For example, with now at 36000 and rows at 35000, 36000 and
            // 40000, the 36000 row is marked. If every row has passed, no row is marked.
            foreach (ScheduleInfoView es in this._schedules)
                es.IsNearest = false;

            int parseNowTime = this.operationTimeToAnalysisTime(null);
            var OrderSchedules = this._schedules.Where(x => x.AnalysisTime >= parseNowTime).ToList();
            var scheduleView = OrderSchedules.FirstOrDefault();

            foreach (ScheduleInfoView s in this._schedules)
                if (scheduleView == s)
                    scheduleView.IsNearest = true;
        }

        /// <summary>
        /// 表示済み時間の確認
        /// </summary>
        public void CheckPassTheTime()
        {
            // Every row at or before now is marked as passed and gets a snapshot of
            // ScheduleONStatus. This means a row exactly at now is both nearest and passed.
            foreach (ScheduleInfoView es in this._schedules)
                es.PassTheTime = false;

            #region 分析時刻取得
            int parseNowTime = this.operationTimeToAnalysisTime(null);
            #endregion

            foreach (ScheduleInfoView es in this._schedules)
            {
                if (es.AnalysisTime <= parseNowTime)
                {
                    es.PassTheTime = true;
                    es.ScheduleON = this.ScheduleONStatus;
                }
            }
        }

        public void TimeManager(DateTime? time)
        {
            // A null time leaves the operation time unchanged.
            if (time.HasValue)
                this._parseTime = time.Value;
        }

        public void CheckNextScheduleEvent()
        {
            // The match is strictly after now and skips cancelled rows. It becomes null when none
            // remain, but an empty list leaves the previous value in place.
            if (this._schedules.Count > 0)
            {
                int parseNowTime = this.operationTimeToAnalysisTime(null);
                this._watingEvent = this._schedules.
                    Where(item => (item.AnalysisTime) > (parseNowTime) && item.IsEventCancel == false)
                    .FirstOrDefault();
            }

        }
        public void SurveillanceScheduleEvent()
        {
            // Acts only while playback is running and operation is on.
            if (this._isPlaying && this.ScheduleONStatus)
            {
                if (this._watingEvent != null)
                {
                    // Both times are cut to whole seconds and compared for exact equality, so this
                    // must be called during the matching second. The target is RealStartDate
                    // shifted by AutoFadeOutTime seconds, for example 10:00:03 for 10:00:00 with a
                    // value of 3.
                    TimeSpan timeOfDay = this._parseTime.TimeOfDay;
                    TimeSpan currentTime = new TimeSpan(timeOfDay.Hours, timeOfDay.Minutes, timeOfDay.Seconds);

                    TimeSpan WatingEventTimeOfDay = this._watingEvent.RealStartDate.AddSeconds(Settings.AutoFadeOutTime).TimeOfDay;
                    TimeSpan WatingEvent = new TimeSpan(WatingEventTimeOfDay.Hours, WatingEventTimeOfDay.Minutes, WatingEventTimeOfDay.Seconds);

                    if (currentTime == WatingEvent)
                    {

                        if (_schedules != null)
                        {
                            var nowPlayingScheduleEvent = this._schedules.FirstOrDefault(n => n.Status == IXTERIX.Scheduling.ScheduleStatus.Executing);

                            if (nowPlayingScheduleEvent != null)
                            {
                                // The status change is handed to the dispatcher thread. The log
                                // entry names the script by its first SubItem.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    nowPlayingScheduleEvent.Status = nowPlayingScheduleEvent.IsModified ? IXTERIX.Scheduling.ScheduleStatus.Modified : IXTERIX.Scheduling.ScheduleStatus.Owned;

                                    nowPlayingScheduleEvent.Notify = "強制停止";
                                }));
                                Log.WriteEntry("SurveillanceScheduleEvent", string.Format("[運用時刻:{0}] 放送開始時刻厳守のため、スクリプト「{1}」の再生を強制停止しました。", this._parseTime.ToLongTimeString(), nowPlayingScheduleEvent.ScriptData.SubItems[0]));
                            }
                        }
                        // Called whether or not an executing row was found.
                        ScheduleStop();
                    }
                }
            }
        }

        public void Schedule_timer(Action<Script, Business, int, int, string[]> callback)
        {
            if (callback != null)
            {
                try
                {
                    if (this._schedules.Count > 0)
                    {
                        // Looks for an uncancelled row whose StartDate time of day equals the
                        // current whole second.
                        TimeSpan timeOfDay = this._parseTime.TimeOfDay;
                        TimeSpan currentTime = new TimeSpan(timeOfDay.Hours, timeOfDay.Minutes, timeOfDay.Seconds);

                        ScheduleInfoView scheduleEvent = null;

                        //2020/10/30 時刻重複時対策
                        scheduleEvent = this._schedules.Where(n => n.IsEventCancel == false)
                            .FirstOrDefault(n => n.StartDate.TimeOfDay == currentTime);


                        if (scheduleEvent != null)
                        {
                            if (this._scheduleEvent != scheduleEvent)
                                this._scheduleEvent = scheduleEvent;
                        }

                        // Uses the pending row even on a tick with no new match, so a start that
                        // was blocked earlier can be retried.
                        scheduleEvent = this._scheduleEvent;

                        if (scheduleEvent != null)
                        {
                            if (this.ScheduleONStatus)
                            {
                                // While loading or playing, the row stays pending and is tried
                                // again on later ticks.
                                if (!this.LoadingSchedule && !this._isPlaying)
                                {
                                    //エラー情報が格納されてない場合は実行
                                    if (string.IsNullOrEmpty(scheduleEvent.Notify))
                                    {
                                        Business traffic = new Business();
                                        traffic.Key = "Traffic";

                                        if (scheduleEvent.ScriptData != null)
                                        {
                                            // Builds the Traffic data from Japanese VariablePrompt
                                            // nodes whose key exists in the row's BusinessData.
                                            // Keys containing "time." take the stored value, and
                                            // all others take the prompt's own text.
                                            var VariablePromptNodesJa = scheduleEvent.ScriptData.EnumDescendants().OfType<VariablePrompt>().Where(vp => vp.Language == "ja");

                                            foreach (VariablePrompt vp in VariablePromptNodesJa)
                                            {
                                                if (scheduleEvent.BusinessData.Data.ContainsKey(vp.Key))
                                                {
                                                    if (vp.Key.Contains("time."))
                                                        traffic.Data[vp.Key] = scheduleEvent.BusinessData.Data[vp.Key];
                                                    else
                                                        traffic.Data[vp.Key] = vp.Text;
                                                }
                                            }
                                        }

                                        if (scheduleEvent.BusinessData.Data.ContainsKey("ScheduleId"))
                                            traffic.Data["ScheduleId"] = scheduleEvent.BusinessData.Data["ScheduleId"];

                                        callback(scheduleEvent.ScriptData, traffic, scheduleEvent.Repeat,
                                scheduleEvent.TimeSpan, scheduleEvent.LangList);

                                        Log.WriteEntry("Schedule_timer", string.Format("[運用時刻:{0}] スクリプト「{1}」の再生を開始しました。", this._parseTime.ToLongTimeString(), scheduleEvent.ScriptData?.SubItems[0].ToString()));
                                    }
                                    // Cleared after each attempt, whether or not the callback ran.
                                    this._scheduleEvent = null;
                                }
                            }
                            else
                            {
                                // With operation off, the matched row is marked and logged.
                                // _scheduleEvent is not cleared here, so the same row is handled
                                // again on later ticks until another row matches.
                                scheduleEvent.Notify = "強制スキップ";
                                Log.WriteEntry("Schedule_timer", string.Format("[運用時刻:{0}] スクリプト「{1}」の再生を強制スキップしました。", this._parseTime.ToLongTimeString(), scheduleEvent.ScriptData.SubItems[0].ToString()));
                            }
                        }
                    }
                }
                catch (Exception ex)
                { }
            }
        }

        /// <summary>
        /// 直近のスケジュールまでスクロールする
        /// </summary>
        public void MoveToCurrent()
        {
            if (this.ScheduleListBox.Items.Count == 0)
                return;

            if (!this._isInitialized)
                return;

            // Falls back to index 0 when no row is marked nearest.
            int nearestTimeIndex = 0;
            for (int i = 0; i < this.ScheduleListBox.Items.Count; i++)
            {
                if ((this.ScheduleListBox.Items[i] as ScheduleInfoView).IsNearest == true)
                    nearestTimeIndex = i;
            }

            // Scrolling to the bottom first means ScrollIntoView then scrolls upward, which leaves
            // the target row at the top of the view. This assumes the list template's first child
            // is a Border that wraps the ScrollViewer.
            if (VisualTreeHelper.GetChildrenCount(this.ScheduleListBox) > 0)
            {
                ((ScrollViewer)((Border)VisualTreeHelper.GetChild(this.ScheduleListBox, 0)).Child).ScrollToBottom();
                this.ScheduleListBox.ScrollIntoView(this.ScheduleListBox.Items[Math.Min(nearestTimeIndex, this.ScheduleListBox.Items.Count - 1)]);
            }
        }

        /// <summary>
        /// 現在の表示が直近のスケジュールが表示されているか確認させる
        /// </summary>
        public void CurrentCheck()
        {
            if (this.Visibility != Visibility.Visible)
                return;

            if (!this._isInitialized)
                return;

            if (this._isBusy)
                return;

            if (!this._isFirstVisibleChanged)
                return;

            if (this.ScheduleListBox.Items.Count == 0)
                return;

            // The 2 subtracted accounts for the border.
            double sliderHeight = this.ScheduleListBox.ActualHeight - 2; //枠線の幅２
            try
            {
                double itemHeight;
                ScrollViewer sv = (ScrollViewer)((Border)VisualTreeHelper.GetChild(this.ScheduleListBox, 0)).Child;
                // The vertical offset is used as an item index, which holds when the list scrolls
                // by item. For example, an offset of 12 means row 12 is at the top.
                int visibleTop = (int)sv.ContentVerticalOffset;

                // If the nearest row is already at the top and the button is hidden, nothing needs
                // to change.
                if ((this.ScheduleListBox.Items[visibleTop] as ScheduleInfoView).IsNearest == true)
                {
                    if (this.MoveToCurrentTimeButton.Visibility == System.Windows.Visibility.Hidden)
                        return;
                }

                ListBoxItem lbi =
                    (ListBoxItem)(this.ScheduleListBox.ItemContainerGenerator.ContainerFromItem(this.ScheduleListBox.Items[visibleTop]));

                if (lbi != null)
                {
                    itemHeight = lbi.ActualHeight;
                    // Works out how many rows fit on screen. For example, a height of 298 with
                    // rows of 50 gives floor(5.96) = 5, so rows 12 through 16 are checked.
                    int lastItem = ((int)Math.Floor(sliderHeight / itemHeight)) + visibleTop;

                    Visibility change = Visibility.Visible;
                    for (int i = visibleTop; i < lastItem; i++)
                    {
                        if (i > this.ScheduleListBox.Items.Count - 1)
                            break;
                        if ((this.ScheduleListBox.Items[i] as ScheduleInfoView).IsNearest == true)
                        {
                            change = Visibility.Hidden;
                            break;
                        }
                    }
                    // The button is shown only when the nearest row is outside the visible range.
                    this.MoveToCurrentTimeButton.Visibility = change;
                }
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// スケジュールイベントの編集状態に移動する
        /// </summary>
        /// <param name="nowEditEvent"></param>
        public void MoveToEditEvent(ScheduleInfoView nowEditEvent)
        {
            if (this.ScheduleListBox.Items.Count == 0)
                return;

            if (!this._isInitialized)
                return;

            // Rows are matched by reference. If no row matches, the list scrolls to the first row
            // and nothing is selected.
            int nearestTimeIndex = 0;

            if (nowEditEvent != null)
            {
                for (int i = 0; i < this.ScheduleListBox.Items.Count; i++)
                {
                    if ((this.ScheduleListBox.Items[i] as ScheduleInfoView) == nowEditEvent)
                    {
                        nearestTimeIndex = i;
                        ScheduleListBox.SelectedIndex = nearestTimeIndex;
                        break;
                    }
                        
                }
            }

            // Uses the same scroll-to-bottom-then-up approach as MoveToCurrent.
            if (VisualTreeHelper.GetChildrenCount(this.ScheduleListBox) > 0)
            {
                ((ScrollViewer)((Border)VisualTreeHelper.GetChild(this.ScheduleListBox, 0)).Child).ScrollToBottom();
                this.ScheduleListBox.ScrollIntoView(this.ScheduleListBox.Items[Math.Min(nearestTimeIndex, this.ScheduleListBox.Items.Count - 1)]);

            }
        }

        /// <summary>
        /// プレビューが始まった時
        /// </summary>
        public void SetPlayStartInfo(Business biz)
        {
            // Only the first row with a matching ScheduleId is marked as executing.
            if (biz.Data.ContainsKey("ScheduleId"))
            {
                Guid scheduleId = SharedFunction.GetGuid(biz.Data["ScheduleId"]);

                foreach (ScheduleInfoView itemView in this._schedules)
                {
                    if (itemView.ScheduleId == scheduleId)
                    {
                        itemView.Status = IXTERIX.Scheduling.ScheduleStatus.Executing;
                        break;
                    }
                }
            }


            // Refreshing re-runs the filter and rebuilds the item containers. _isBusy keeps
            // CurrentCheck out during the refresh.
            this._isBusy = true;
            this._collectionViewSchedule.View.Refresh();
            this._isBusy = false;
        }

        /// <summary>
        /// プレビューが終わった時
        /// </summary>
        public void SetPlayFinishedInfo()
        {
            // Only the first executing row is put back. It returns to Modified if it was edited,
            // and to Owned otherwise.
            foreach (ScheduleInfoView itemView in this._schedules)
            {
                if (itemView.Status == IXTERIX.Scheduling.ScheduleStatus.Executing)
                {
                    itemView.Status = itemView.IsModified ? IXTERIX.Scheduling.ScheduleStatus.Modified : IXTERIX.Scheduling.ScheduleStatus.Owned;
                    break;
                }
            }

            this._isBusy = true;
            this._collectionViewSchedule.View.Refresh();
            this._isBusy = false;
        }

        //時間変更があったら
        public void DateChanged_ViewReflesh()
        {
            // Refreshing re-applies the day-range filter against the new date, and then the list
            // scrolls to the nearest row.
            this._isBusy = true;
            this._collectionViewSchedule.View.Refresh();
            this._isBusy = false;
            this.MoveToCurrent();
        }

        public void AddSchedule(ObservableCollection<ScheduleInfo> schedules)
        {
		    // Appends wrappers in the order given, with no sort and no overlap check.
		    foreach (ScheduleInfo s in schedules)
            {
                ScheduleInfoView siv = new ScheduleInfoView(s);
                this._schedules.Add(siv);
            }
        }

        public void ViewSchedule(ObservableCollection<ScheduleInfo> schedules, Action<ObservableCollection<IXTERIX.Scheduling.ScheduleInfoView>> callback)
        {
            ObservableCollection<ScheduleInfoView> temp = new ObservableCollection<ScheduleInfoView>();
            foreach (ScheduleInfo s in schedules)
            {
                ScheduleInfoView siv = new ScheduleInfoView(s);
                temp.Add(siv);
            }

            // Sorting here sets the keep-first order that CheckTimeOverlap uses for duplicates.
            ScheduleInfoView[] sortedSchedules = temp.OrderBy(item => item.AnalysisTime).ToArray();

            this._schedules = this.CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(sortedSchedules));

            if (callback != null)
                callback(this._schedules);

            // The view is rebound to the new instance, and the selection is cleared before the
            // nearest row is chosen.
            this._collectionViewSchedule.Source = this._schedules;
            this.ScheduleListBox.SelectedItem = null;

            this.SetNearestTime();
            // Selecting the nearest row raises the list's selection handler, which sends a copy to
            // SelectionChanged subscribers.
            for (int i = 0; i < this.ScheduleListBox.Items.Count; i++)
            {
                if ((this.ScheduleListBox.Items[i] as ScheduleInfoView).IsNearest == true)
                {
                    this.ScheduleListBox.SelectedIndex = i;
                    break;
                }
            }
            // If no row comes later than now, the detail panel is collapsed instead of scrolling.
            if (this.ScheduleListBox.SelectedIndex < 0)
            {
                GridSubControl.Height = 0;
                this.GridSubControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.MoveToCurrent();
            }
            this.ScheduleEditGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the given list as it is, with no sort and no overlap check. A null list changes
        /// nothing.
        /// </summary>
        public void ViewSchedule(ObservableCollection<ScheduleInfoView> schedules, ScheduleInfoView nowEditEvent, Action<ObservableCollection<IXTERIX.Scheduling.ScheduleInfoView>> callback)
        {

            if (schedules != null)
            {
                this._schedules = schedules;

                if (callback != null)
                    callback(this._schedules);

                this._collectionViewSchedule.Source = this._schedules;
                this.ScheduleListBox.SelectedItem = null;

                this.SetNearestTime();

                GridSubControl.Height = 0;
                this.GridSubControl.Visibility = Visibility.Collapsed;
                this.MoveToEditEvent(nowEditEvent);

                this.ScheduleEditGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// メタデータ更新後のコールバック
        /// </summary>
        /// <param name="biz">メタデータ情報</param>
        public void ChangedCallback(Business biz)
        {
            // Only business data under Constz.BUSINESSES_KEY is handled.
            if (biz.Key != Constz.BUSINESSES_KEY)
                return;

            Guid scheduleId = biz.Data["ScheduleId"];

            foreach (ScheduleInfoView itemView in this._schedules)
            {
                if (itemView.ScheduleId == scheduleId)
                {
                    // The copy is sent before the row is marked as modified, so subscribers see
                    // the row's previous flags.
                    this.SelectionChanged?.Invoke(this, itemView.DeepCopy());

                    itemView.IsModified = true;
                    itemView.Status = IXTERIX.Scheduling.ScheduleStatus.Modified;
                    break;
                }
            }

            this._isBusy = true;
            this._collectionViewSchedule.View.Refresh();
            this._isBusy = false;
        }

        public void PlayStartCallback(Business biz)
        {

        }

        #endregion

        #region イベント
        #region コマンドイベント


        private void CommandBinding_Executed_CreateNewEvent(object sender, ExecutedRoutedEventArgs e)
        {
            this.CreateNewEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// CanExecute is left false unless a row is selected and that row is not marked "放送内容取得不可".
        /// </summary>
        private void CommandBinding_CanExecute_CopyEvent(object sender, CanExecuteRoutedEventArgs e)
        {
            //アイテムが選択された状態、放送内容取得不可以外
            if (this.ScheduleListBox != null && this.ScheduleListBox.SelectedItem != null
                && (this.ScheduleListBox.SelectedItem as ScheduleInfoView).Notify != "放送内容取得不可")
                e.CanExecute = true;
        }

        private void CommandBinding_Executed_CopyEvent(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.ScheduleListBox != null && this.ScheduleListBox.SelectedItem != null)
            {
                ScheduleInfoView Item = (this.ScheduleListBox.SelectedItem as ScheduleInfoView);
                CopyEvent?.Invoke(sender, Item);
            }
        }

        private void CommandBinding_Executed_EditEvent(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.ScheduleListBox != null && this.ScheduleListBox.SelectedItem != null)
            {
                ScheduleInfoView Item = (this.ScheduleListBox.SelectedItem as ScheduleInfoView);
                EditEvent?.Invoke(sender, Item);
            }
        }

        /// <summary>
        /// While operation is on, only rows whose AnalysisTime is strictly after now can be edited.
        /// With operation off, any selected row can be edited.
        /// </summary>
        private void CommandBinding_CanExecute_EditEvent(object sender, CanExecuteRoutedEventArgs e)
        {
            //アイテムが選択された状態、運用中は未到来のイベントのみ
            if (this.ScheduleListBox != null && this.ScheduleListBox.SelectedItem != null)
            {
                int parseNowTime = this.operationTimeToAnalysisTime(null);
                ScheduleInfoView Item = (this.ScheduleListBox.SelectedItem as ScheduleInfoView);

                if (this.ScheduleONStatus)
                {
                    if (Item.AnalysisTime > parseNowTime)
                    {
                        e.CanExecute = true;
                    }
                }
                else
                {
                    e.CanExecute = true;
                }
            }
        }

        private void Click_ScheduleSelectButton(object sender, RoutedEventArgs e)
        {
            this.ShowScheduleSelect?.Invoke(sender, e);
        }

        private void ScheduleCanselEditButton_Click(object sender, RoutedEventArgs e)
        {
            this.CancelEditEvent?.Invoke(sender, e);
        }
        #endregion

        #region メタデータイベント

        #endregion
        #endregion

        /// <summary>
        /// Schedule_timer and SurveillanceScheduleEvent read this state on their next call.
        /// </summary>
        public void PlayStatusChanged(bool status)
        {
            this._isPlaying = status;
        }
    }


}
