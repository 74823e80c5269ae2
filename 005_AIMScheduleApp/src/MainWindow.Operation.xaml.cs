using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using AIM.ScheduleApp.Touch;
using IXTERIX.Broadcasting;
using IXTERIX.Extensions;
using IXTERIX.Logs;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using RemoteTranceObject;
using Timer = System.Timers.Timer;

namespace AIM.ScheduleApp
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック（起動、タッチ操作プログラムとの通信、運用時刻によるスケジュール放送、画面の切り替え）
    /// </summary>
    public partial class MainWindow : System.Windows.Window, INotifyPropertyChanged, IRemotePlayAgent
    {
        /// <summary>タッチ操作プログラムからの応答を受けるIPCポート名</summary>
        internal const string ReceivePortName = "ai200ml_from_ui_to_schedule";
        /// <summary>タッチ操作プログラム側の受信オブジェクト</summary>
        internal const string SendUrl = "ipc://ai200ml_from_schedule_to_ui/message";
        /// <summary>タッチ操作プログラムの応答を待つ時間(ミリ秒)</summary>
        private const int ReplyTimeout = 10000;

        #region Fields
        /// <summary>要求ごとの応答コールバック（無いキーは null を返す）</summary>
        private Hashtable _callTable = new Hashtable();
        private ClassFileInfo _sender;
        private ClassFileInfo _receiver;
        /// <summary>運用時刻</summary>
        private DateTime _parseTime = DateTime.Now;
        /// <summary>最後に日替わりした時刻</summary>
        private DateTime _lastCheckTime;
        /// <summary>運用スケジュールの日替わり時刻</summary>
        private DateTime _nowOffsetTime;
        private Timer _scheduleTimer;
        private object _timerLock = new object();
        private bool _canSchedulePlay = false;
        /// <summary>タッチ操作プログラムがライセンス切れ（残り日数が負）を知らせてきたら、以後スケジュールを放送しない</summary>
        private bool _licenseExpired = false;
        private string _scheduleTitle;
        private string _status;
        private ScheduleInfoView _nowPlayingScheduleEvent;
        /// <summary>次に放送するイベント</summary>
        private ScheduleInfoView _timelist;
        private Script _nowPlayingScript;
        private Dictionary<string, string> _langlist = new Dictionary<string, string>();
        private string[] _buttontitles = new string[0];
        private List<string> _keys = new List<string>();
        private List<KeyValuePair<string, Script>> _scripts = new List<KeyValuePair<string, Script>>();
        private Dictionary<string, List<Script>> _categoryGroupingScriptList = new Dictionary<string, List<Script>>();
        private Dictionary<string, ObservableCollection<ScheduleInfoView>> _masterScheduleList = new Dictionary<string, ObservableCollection<ScheduleInfoView>>();
        private List<AssembleScheduleFile.ScheduleOffsetList> _assembleScheduleFileOffsetList = new List<AssembleScheduleFile.ScheduleOffsetList>();
        private KeyValuePair<string, ObservableCollection<ScheduleInfoView>> _selectMasterSchedule;
        private ObservableCollection<ScheduleInfoView> _baseOperatingSchedule;
        private ObservableCollection<ScheduleInfoView> _copySchedule;
        private ObservableCollection<ScheduleInfoView> _nowOperatingSchedule;
        private CancellationTokenSource _ctForCopySch;
        private CollectionViewSource _collectionViewSchedule;
        private string _operationgScheduleName;
        private Dictionary<string, Grid> _grids = new Dictionary<string, Grid>();
        /// <summary>確認画面で「はい」「保存」が押されたら実行する処理</summary>
        private Action<object, ExecutedRoutedEventArgs> _confirmedAction;
        private ScheduleSelectUserControl _selectScheduleUserControl;
        private ScheduleSelectUserControl _selectMasterScheduleUserControl;
        private ScheduleSelectUserControl _startupSelectScheduleUserControl;
        private ScheduleMasterDataEditUserControl _masterEditControl;
        private ScheduleEventEditUserControl _eventEditControl;
        private ScheduleCancelUserControl _scheduleCancelUserControl;
        private ResumeSchesuleConfimUserControl _resumeSchesuleConfimUserControl;
        private WarnLicenseUserControl _warnLicenseUserControl;
        private ImportModeSelectWindow _importModeSelectWindow;
        private System.Windows.Window _versionWindow;
        private System.Windows.Forms.DialogResult _importFileSelectionDialog;
        private System.Windows.Forms.DialogResult _importFolderSelectionDialog;
        #endregion

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>スケジュールの放送をタッチ操作プログラムへ渡して再生中かどうか</summary>
        public bool IsDelivered { get; set; }

        /// <summary>タッチ操作プログラムが再生中かどうか</summary>
        public bool IsPlaying { get; set; }

        public string ScheduleTitle
        {
            get { return _scheduleTitle; }
            set { _scheduleTitle = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScheduleTitle")); }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status")); }
        }
        #endregion

        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
            _grids["Overlay"] = MainWindowOverlay;
            _grids["UserControl"] = UserControlGrid;
            _resumeSchesuleConfimUserControl = new ResumeSchesuleConfimUserControl(flag => _canSchedulePlay = flag, MoveTouchUi, () => new[] { IsPlaying, IsDelivered }, () => CallbackActiveWindow(true));
            _resumeSchesuleConfimUserControl.Visibility = Visibility.Hidden;
            MainWindowOverlay.Children.Add(_resumeSchesuleConfimUserControl);
            Closing += (sender, e) =>
            {
                _scheduleTimer.Stop();
                Settings.SaveSetting(_operationgScheduleName);
            };

            ConnectTouchUi();
            RegisterPlayStatusCallback(PlayStatusChanged);
            _scheduleTimer = new Timer(500);
            _scheduleTimer.Elapsed += Schedule_timer;
            _scheduleTimer.Start();
            Task.Run(() => LoadSchedules());
        }

        #region Communication with the touch UI
        /// <summary>
        /// 応答を受けるオブジェクトを公開し、タッチ操作プログラム（再生管理プラグインの IRemotePlayAgent）への送信先を用意します。
        /// </summary>
        private void ConnectTouchUi()
        {
            try
            {
                ChannelServices.RegisterChannel(new IpcServerChannel(ReceivePortName), true);
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                _receiver = new ClassFileInfo();
                _receiver.OnTrance += ReceiveMessageAndData;
                _receiver.OnTrance += e => _licenseExpired |= e.Command == (int)RemoteCommand.LICENSECHECK && e.Param != null && e.Param.FromBinary<int>() < 0;
                RemotingServices.Marshal(_receiver, "message", typeof(ClassFileInfo));
                _sender = (ClassFileInfo)Activator.GetObject(typeof(ClassFileInfo), SendUrl);
            }
            catch (Exception ex)
            {
                Log.WriteEntry("ConnectTouchUi", "タッチ操作プログラムとの通信を準備できませんでした。" + ex.Message, LogLevel.Warning);
            }
        }

        /// <summary>
        /// request を送り、応答のコールバックが受け取った完了通知を呼ぶか timeout ミリ秒たつまで待ちます。
        /// </summary>
        private bool WaitReply(Action<Action> request, int timeout)
        {
            var replied = new ManualResetEventSlim();
            try
            {
                request(replied.Set);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return replied.Wait(timeout);
        }

        /// <summary>
        /// タッチ操作プログラムの応答を待ち、言語・カテゴリ・スクリプトを受け取ってマスタースケジュールを読み込み、運用スケジュールを決めます。
        /// </summary>
        private void LoadSchedules()
        {
            bool ready = false;
            for (int count = 0; count < Settings.WaitForTouchiUiInitialize && !ready; count++)
            {
                ready = WaitReply(done =>
                {
                    _callTable[RemotePlayCommand.HELLOTOUCHUI] = (Action<bool>)(result => done());
                    _sender.ParamTrance((int)RemoteCommand.HELLOTOUCHUI);
                }, 1000);
                if (!ready)
                {
                    // タッチ操作プログラムがまだ受け付けていなければ待ってから送り直す
                    Thread.Sleep(1000);
                }
            }
            if (!ready)
            {
                Dispatcher.BeginInvoke(new Action(() => ShowOverlay(new OfflineUserControl(CloseByCode))));
                return;
            }
            WaitReply(done => GetTouchUiLang(langs => { _langlist = langs ?? _langlist; done(); }), ReplyTimeout);
            WaitReply(done =>
            {
                _callTable[RemotePlayCommand.GETBUTTONTITLES] = (Action<string[]>)(titles => { _buttontitles = titles ?? _buttontitles; done(); });
                _sender.ParamTrance((int)RemotePlayCommand.GETBUTTONTITLES);
            }, ReplyTimeout);
            WaitReply(done => GetKeys(keys => { _keys = keys; done(); }), ReplyTimeout);
            GetScript();
            LoadScheduleList(new AssembleScheduleFile(_langlist));

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_masterScheduleList.ContainsKey(Settings.OperationScheduleName))
                {
                    ConfirmSelectSchedule(null, null, Settings.OperationScheduleName);
                }
                else
                {
                    StartUpSelectScheduleUserControl();
                }
            }));
        }

        public void GetKeys(Action<List<string>> callback)
        {
            try
            {
                _callTable[RemotePlayCommand.GETSCRIPTKEYS] = callback;
                _sender.ParamTrance((int)RemotePlayCommand.GETSCRIPTKEYS);
            }
            catch (RemotingException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 応答を待ってから戻るので、続けて呼んだ分のスクリプトがそろってから次へ進めます。
        /// </summary>
        public void GetScript(string scriptKey, Action<Script, Business> callback)
        {
            WaitReply(done =>
            {
                _callTable[RemotePlayCommand.GETSCRIPTINFO] = (Action<Script, Business>)((script, business) => { callback(script, business); done(); });
                _sender.ParamTrance((int)RemoteCommand.GETSCRIPTINFO, scriptKey.ToBinary());
            }, ReplyTimeout);
        }

        public void GetVariables(Script script, string variableKey, Business business, Action<List<Dictionary<string, string>>, string> callback)
        {
            Request(RemotePlayCommand.GETVARIABLES, callback, new ArrayList() { script, variableKey, business });
        }

        public void SelectVariable(Script script, string variableKey, string paramKey, Business business, Action<Script, Business> callback)
        {
            Request(RemotePlayCommand.SELECTVARIABLE, callback, new ArrayList() { script, variableKey, paramKey, business });
        }

        public void ModifyTime(Script script, string variableKey, DateTime dtValue, Business business, Action<Script, Business> callback)
        {
            Request(RemotePlayCommand.MODIFYTIME, callback, new ArrayList() { script, variableKey, dtValue, business });
        }

        private void Request(RemotePlayCommand command, Delegate callback, ArrayList param)
        {
            try
            {
                _callTable[command] = callback;
                _sender.ParamTrance((int)command, param.ToBinary());
            }
            catch (RemotingException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// タッチ操作プログラムの再生状態（再生中か、このアプリからの再生か）が変わった
        /// </summary>
        private void PlayStatusChanged(bool playing, bool withRemote)
        {
            IsPlaying = playing;
            IsDelivered = playing && withRemote;
            if (!playing)
            {
                var ended = _nowPlayingScheduleEvent;
                if (ended != null && ended.Status == ScheduleStatus.OnAir)
                {
                    ended.Status = ScheduleStatus.None;
                    ended.PassTheTime = true;
                }
                _nowPlayingScheduleEvent = null;
                _nowPlayingScript = null;
                Dispatcher.BeginInvoke(new Action(() => HeaderSpeakerView.Visibility = Visibility.Hidden));
            }
        }

        /// <summary>
        /// タッチ操作プログラムで選ばれた方（true：このアプリ、false：タッチ操作）を前面にします。
        /// </summary>
        private void CallbackActiveWindow(bool trigger)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (trigger)
                {
                    Visibility = Visibility.Visible;
                    WindowState = WindowState.Maximized;
                    Activate();
                }
                else
                {
                    WindowState = WindowState.Minimized;
                }
            }));
        }

        /// <summary>
        /// タッチ操作プログラムへ戻る（SWITCHAIM を送ってタッチ操作プログラムに手動放送の確認を出させ、このウィンドウを最小化する。
        /// 答えは SWITCHAIM で返り、応答のコールバックが無いので CallbackActiveWindow が選ばれた方を前面にする）
        /// </summary>
        private void MoveTouchUi(object sender, RoutedEventArgs e)
        {
            _resumeSchesuleConfimUserControl.Visibility = Visibility.Hidden;
            Request(RemotePlayCommand.TOUCHIACTIVE, null, new ArrayList());
            CallbackActiveWindow(false);
        }

        /// <summary>
        /// 「停止」：このアプリから渡して放送中のスクリプトをタッチ操作プログラムで止める
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            StopPlaying(true);
        }

        private bool PlayStatusCheck()
        {
            return IsPlaying;
        }
        #endregion

        #region Schedules
        /// <summary>
        /// スケジュールファイルの内容から、タッチ操作プログラムのスクリプトを当てたマスタースケジュールを作ります。
        /// </summary>
        private void LoadScheduleList(AssembleScheduleFile scheduleFile)
        {
            var master = new Dictionary<string, ObservableCollection<ScheduleInfoView>>();
            if (scheduleFile._scheduleOriginalData != null)
            {
                _assembleScheduleFileOffsetList = scheduleFile._scheduleOffsetList;
                foreach (var schedule in scheduleFile._scheduleOriginalData.Where(n => !string.IsNullOrEmpty(n.Key)))
                {
                    string offset = schedule.Value.Count > 0
                        ? schedule.Value[0]._offset
                        : _assembleScheduleFileOffsetList.First(n => n._name == schedule.Key)._offset;
                    var events = schedule.Value.Select(data =>
                    {
                        var script = _scripts.FirstOrDefault(n => n.Key == data._scriptkey).Value;
                        // 放送する値はスクリプトの可変部のキーで持ち、ファイルのキーのままの値は保存用に残す
                        return CreateScheduleEvent(offset, data._time, script == null ? null : script.DeepCopy(), data._lang, data._scriptkey,
                            script == null ? data._business.DeepCopy() : AssembleScheduleFile.ToScriptBusiness(script, schedule.Value[0]._scriptkey.Split('_')[0], data._business),
                            false, data._repeat, data._interval, data._business);
                    });
                    master[schedule.Key] = CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(events.OrderBy(n => n.AnalysisTime)));
                }
            }
            _masterScheduleList = master;
        }

        /// <summary>
        /// 放送イベントを作ります。タッチ操作プログラムに無いスクリプトのイベントは取消にして「放送内容取得不可」を表示します。
        /// </summary>
        internal static ScheduleInfoView CreateScheduleEvent(string offset, string time, Script script, string[] langs, string key, Business business, bool isEventCancel, int repeat, int interval, Business fixedBusiness)
        {
            var view = new ScheduleInfoView(new ScheduleInfo(offset, time, script, langs, key, business, isEventCancel || script == null, repeat, interval, fixedBusiness));
            if (script == null)
            {
                view.Naiyou = "-";
                view.Notify = "放送内容取得不可";
            }
            return view;
        }

        /// <summary>
        /// マスタースケジュールの解析時刻を、そのスケジュールの日替わり時刻から計算し直して並べ直します。
        /// </summary>
        private void RecalculationAnalysisTime(string name)
        {
            if (name == null || !_masterScheduleList.ContainsKey(name))
            {
                return;
            }
            var entry = _assembleScheduleFileOffsetList.FirstOrDefault(n => n._name == name);
            var offset = entry != null ? entry._offset : Settings.Offset;
            var events = _masterScheduleList[name].Select(item => CreateScheduleEvent(offset, item.StartDate.ToString("H:mm:ss", CultureInfo.InvariantCulture),
                item.ScriptData, item.LangList, item.Key, item.BusinessData, item.IsEventCancel && item.Notify != "時刻重複", item.Repeat, item.TimeSpan, item.FixedBusiness));
            _masterScheduleList[name] = CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(events.OrderBy(n => n.AnalysisTime).ToList()));
        }

        /// <summary>
        /// 運用時刻の、日替わり時刻からの経過秒数（0〜86399）。mode を指定すると秒を切り捨てます。
        /// </summary>
        private int operationTimeToAnalysisTime(string mode)
        {
            int offsetSeconds = _nowOffsetTime.Hour * 3600 + _nowOffsetTime.Minute * 60;
            int parseSecond = string.IsNullOrEmpty(mode) ? _parseTime.Second : 0;
            return (_parseTime.Hour * 3600 + _parseTime.Minute * 60 + parseSecond - offsetSeconds + 86400) % 86400;
        }

        /// <summary>
        /// parseTime 以前で直近の hh:mm の時刻
        /// </summary>
        private DateTime SearchOffset(DateTime parseTime, int hh, int mm)
        {
            int parseSeconds = parseTime.Hour * 3600 + parseTime.Minute * 60 + parseTime.Second;
            return parseTime.AddSeconds(-((parseSeconds + 86400 - (hh * 3600 + mm * 60)) % 86400));
        }

        /// <summary>
        /// 運用時刻を進め、日替わりではスケジュールを基から作り直し、次のイベントの時刻になったら放送します。
        /// </summary>
        private void Schedule_timer(object sender, ElapsedEventArgs e)
        {
            if (!Monitor.TryEnter(_timerLock))
            {
                return;
            }
            try
            {
                _parseTime = e.SignalTime;
                if (_nowOperatingSchedule == null)
                {
                    return;
                }
                if ((_parseTime - _lastCheckTime).TotalSeconds > 86399 && _baseOperatingSchedule != null)
                {
                    _lastCheckTime = SearchOffset(_parseTime, _nowOffsetTime.Hour, _nowOffsetTime.Minute);
                    var schedule = _copySchedule;
                    Dispatcher.Invoke(() => ViewScheduleList(schedule, _canSchedulePlay, "ClearSchedule"));
                    copySchedule(_baseOperatingSchedule);
                    return;
                }
                var scheduleEvent = _timelist;
                if (scheduleEvent != null && scheduleEvent.AnalysisTime <= operationTimeToAnalysisTime(null))
                {
                    _timelist = _nowOperatingSchedule.Where(n => n.AnalysisTime > scheduleEvent.AnalysisTime && !n.IsEventCancel).FirstOrDefault();
                    if (_canSchedulePlay && !_licenseExpired && !scheduleEvent.IsEventCancel && string.IsNullOrEmpty(scheduleEvent.Notify))
                    {
                        PlayScheduleEvent(scheduleEvent);
                    }
                }
            }
            finally
            {
                Monitor.Exit(_timerLock);
            }
        }
        #endregion

        #region Screens
        private void ShowOverlay(UIElement element)
        {
            RegisterUserVisual("Overlay", element);
            ShowOverlayControl(element, null);
            MainWindowOverlay.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// オーバーレイの確認画面を閉じます。result が null なら保留中の処理（保存・削除）を実行し、"破棄" なら編集中の画面を保存せずに閉じます。
        /// </summary>
        private void MainWindowOverlayCollapsed(string result)
        {
            var confirmedAction = _confirmedAction;
            _confirmedAction = null;
            // 運用スケジュールがまだ無ければ起動時の選択画面に戻る
            bool selecting = string.IsNullOrEmpty(ScheduleTitle) && _startupSelectScheduleUserControl != null;
            foreach (var element in MainWindowOverlay.Children.OfType<UIElement>().ToList())
            {
                if (element == _resumeSchesuleConfimUserControl || element == _startupSelectScheduleUserControl)
                {
                    element.Visibility = (selecting && element == _startupSelectScheduleUserControl) ? Visibility.Visible : Visibility.Hidden;
                }
                else
                {
                    MainWindowOverlay.Children.Remove(element);
                }
            }
            MainWindowOverlay.Visibility = selecting ? Visibility.Visible : Visibility.Hidden;
            if (result == "破棄")
            {
                if (_eventEditControl != null && UserControlGrid.Children.Contains(_eventEditControl))
                {
                    UserControlGrid.Children.Remove(_eventEditControl);
                }
                else
                {
                    CollapsedEditControlGridForMaster(false, null, result);
                }
            }
            else if (confirmedAction != null)
            {
                confirmedAction(this, null);
            }
        }

        /// <summary>
        /// 確認画面の「キャンセル」「いいえ」：編集を続ける
        /// </summary>
        private void StayScheduleEventEdit()
        {
            _confirmedAction = null;
            MainWindowOverlayCollapsed(string.Empty);
        }

        /// <summary>
        /// 編集画面を閉じる・削除する前の確認画面を出し、確定したら confirmed を実行します（message は保存できない理由）。
        /// </summary>
        private void ControlGridVisible(bool visible, Action<object, ExecutedRoutedEventArgs> confirmed, string message)
        {
            if (!visible)
            {
                return;
            }
            _confirmedAction = confirmed;
            if (confirmed != null && confirmed.Method.Name.StartsWith("Delete"))
            {
                ShowOverlay(new MasterEventDeleteConfirmUserControl(MainWindowOverlayCollapsed, StayScheduleEventEdit));
                return;
            }
            var editConfirm = new EditConfirmUserControl(MainWindowOverlayCollapsed, StayScheduleEventEdit);
            editConfirm._canSave = string.IsNullOrEmpty(message);
            editConfirm.AttentionMessage = editConfirm._canSave ? "保存して戻る場合は「編集完了」ボタンを押してください" : message;
            ShowOverlay(editConfirm);
        }

        /// <summary>
        /// マスタースケジュール編集画面を閉じる
        /// </summary>
        private void CollapsedEditControlGridForMaster(bool visible, Action<object, ExecutedRoutedEventArgs> confirmed, string mode)
        {
            UserControlGrid.Children.Clear();
            UserControlGrid.Visibility = Visibility.Hidden;
            MasterEditButtons.Visibility = Visibility.Collapsed;
            _masterEditControl = null;
            _eventEditControl = null;
            ScheduleTitle = _operationgScheduleName;
            Status = _operationgScheduleName == null ? null : "スケジュール運用中";
        }

        /// <summary>
        /// イベント編集画面をマスタースケジュール編集画面の上に出す
        /// </summary>
        private void VisibleUserControlGrid(ScheduleEventEditUserControl eventEditor)
        {
            _eventEditControl = eventEditor;
            UserControlGrid.Children.Add(eventEditor);
            UserControlGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// イベント編集・行事取消・マスタースケジュール編集が終わった
        /// （sender がイベント編集画面：イベントを保存した、mode が null：行事取消を閉じた、それ以外：マスタースケジュールを保存した）
        /// </summary>
        private void CollapsedScheduleCancelUserControlGrid(object sender, string mode, ObservableCollection<ScheduleInfoView> schedule)
        {
            if (sender is ScheduleEventEditUserControl)
            {
                UserControlGrid.Children.Remove((UIElement)sender);
                var sorted = CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(schedule.OrderBy(n => n.AnalysisTime).ToList())).ToList();
                schedule.Clear();
                sorted.ForEach(schedule.Add);
                return;
            }
            if (mode == null)
            {
                UserControlGrid.Children.Remove(_scheduleCancelUserControl);
                UserControlGrid.Visibility = Visibility.Hidden;
                ViewScheduleList(_nowOperatingSchedule, _canSchedulePlay, "CollapsedScheduleCancelUserControlGrid");
                return;
            }
            var name = _selectMasterSchedule.Key;
            CollapsedEditControlGridForMaster(false, null, mode);
            RecalculationAnalysisTime(name);
            if (name == _operationgScheduleName)
            {
                ConfirmSelectSchedule(null, null, name);
            }
        }

        private void StartUpSelectScheduleUserControl()
        {
            if (_startupSelectScheduleUserControl == null)
            {
                _startupSelectScheduleUserControl = new ScheduleSelectUserControl(ConfirmSelectSchedule, "startUp");
                _startupSelectScheduleUserControl.SelectControlTitle = "運用スケジュールの選択";
                _startupSelectScheduleUserControl.LabelContent = "運用するスケジュールを選択してください";
                _startupSelectScheduleUserControl.SelectButtonContent = "確定";
                _startupSelectScheduleUserControl.CancelScheduleSelect(RemoveScheduleSelectUserControl);
                _startupSelectScheduleUserControl.SetScheduleNameList(_masterScheduleList.Keys.ToList());
                MainWindowOverlay.Children.Add(_startupSelectScheduleUserControl);
            }
            _startupSelectScheduleUserControl.Visibility = Visibility.Visible;
            MainWindowOverlay.Visibility = Visibility.Visible;
        }

        private void MasterSchedule_Click(object sender, RoutedEventArgs e)
        {
            ShowMasterScheduleSelectUserControl();
        }

        /// <summary>
        /// マスタースケジュール編集画面の「保存」「閉じる」：編集画面へ Save / Close のコマンドを送る
        /// </summary>
        private void MasterEditCommand_Click(object sender, RoutedEventArgs e)
        {
            ((RoutedCommand)((Button)sender).Tag).Execute(null, _masterEditControl);
        }

        /// <summary>
        /// 行事取消画面（運用中のスケジュールのイベントを取り消す）
        /// </summary>
        private void ScheduleCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_nowOperatingSchedule == null || Status == "マスタースケジュール編集中")
            {
                return;
            }
            _scheduleCancelUserControl = new ScheduleCancelUserControl(CollapsedScheduleCancelUserControlGrid);
            _scheduleCancelUserControl.SetScheduleData(_nowOperatingSchedule);
            UserControlGrid.Children.Add(_scheduleCancelUserControl);
            UserControlGrid.Visibility = Visibility.Visible;
        }

        private void ScheduleNameEdit_Click(object sender, RoutedEventArgs e)
        {
            ShowOverlay(new ScheduleNameEditUserControl(_masterScheduleList.Keys.ToArray(), ScheduleNameEdited, OpenKeyboard));
        }

        /// <summary>
        /// スケジュール名を変えてスケジュールファイルに保存する（result：変更前の名前→変更後の名前、null は変更なし）
        /// </summary>
        private void ScheduleNameEdited(Dictionary<string, string> result)
        {
            MainWindowOverlayCollapsed(string.Empty);
            if (result == null)
            {
                return;
            }
            SaveScheduleFile(schedules =>
            {
                foreach (var element in schedules.Where(n => result.ContainsKey((string)n.Attribute("name"))))
                {
                    element.SetAttributeValue("name", result[(string)element.Attribute("name")]);
                }
            });
            _masterScheduleList = _masterScheduleList.ToDictionary(n => result.ContainsKey(n.Key) ? result[n.Key] : n.Key, n => n.Value);
            _assembleScheduleFileOffsetList.Where(n => result.ContainsKey(n._name)).ToList().ForEach(n => n._name = result[n._name]);
            if (_operationgScheduleName != null && result.ContainsKey(_operationgScheduleName))
            {
                ScheduleTitle = _operationgScheduleName = result[_operationgScheduleName];
            }
        }

        private void ScheduleOffsetEdit_Click(object sender, RoutedEventArgs e)
        {
            ShowOverlay(new ScheduleOffsetEditUserControl(_assembleScheduleFileOffsetList, ScheduleOffsetEdited, OpenKeyboard));
        }

        /// <summary>
        /// 日替わり時刻を変えてスケジュールファイルに保存し、解析時刻を計算し直す（null は変更なし）
        /// </summary>
        private void ScheduleOffsetEdited(List<AssembleScheduleFile.ScheduleOffsetList> result)
        {
            MainWindowOverlayCollapsed(string.Empty);
            if (result == null)
            {
                return;
            }
            SaveScheduleFile(schedules =>
            {
                foreach (var element in schedules)
                {
                    var offset = result.FirstOrDefault(n => n._name == (string)element.Attribute("name"));
                    if (offset != null)
                    {
                        element.SetAttributeValue("offset", offset._offset);
                    }
                }
            });
            _assembleScheduleFileOffsetList = result;
            _masterScheduleList.Keys.ToList().ForEach(RecalculationAnalysisTime);
            if (_operationgScheduleName != null)
            {
                ConfirmSelectSchedule(null, null, _operationgScheduleName);
            }
        }

        /// <summary>
        /// 読み込んだスケジュールファイル（現場の schedule.xml、無ければ primary の schedule.xml）の schedules 要素を書き換えて保存します。
        /// </summary>
        private void SaveScheduleFile(Action<IEnumerable<XElement>> change)
        {
            var path = Path.Combine(Constz.Folder.Schedule, "schedule.xml");
            if (!File.Exists(path))
            {
                path = Path.Combine(Constz.Folder.Schedule, "primary", "schedule.xml");
            }
            try
            {
                var document = XDocument.Load(path);
                change(document.Root.Elements("schedules"));
                document.Save(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "マスタースケジュール保存失敗", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// タッチキーボードを開く
        /// </summary>
        private void OpenKeyboard()
        {
            try
            {
                Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"microsoft shared\ink\TabTip.exe"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            _importModeSelectWindow = new ImportModeSelectWindow(ImportModeSelected) { Owner = this };
            _importModeSelectWindow.ShowDialog();
            _importModeSelectWindow = null;
        }

        /// <summary>
        /// フォルダ（中の *.xml すべて）またはファイルを選んで取り込みの確認画面を出す
        /// </summary>
        private void ImportModeSelected(string mode)
        {
            string[] files = null;
            if (mode == "FolderSelection")
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    _importFolderSelectionDialog = System.Windows.Forms.DialogResult.None;
                    var result = dialog.ShowDialog();
                    // ライセンス切れで取り消されていれば取り込まない
                    if (_importFolderSelectionDialog == System.Windows.Forms.DialogResult.None && result == System.Windows.Forms.DialogResult.OK)
                    {
                        files = Directory.GetFiles(dialog.SelectedPath, "*.xml");
                    }
                    _importFolderSelectionDialog = result;
                }
            }
            else
            {
                using (var dialog = new System.Windows.Forms.OpenFileDialog() { Multiselect = true, Filter = "スケジュールファイル (*.xml)|*.xml" })
                {
                    _importFileSelectionDialog = System.Windows.Forms.DialogResult.None;
                    var result = dialog.ShowDialog();
                    if (_importFileSelectionDialog == System.Windows.Forms.DialogResult.None && result == System.Windows.Forms.DialogResult.OK)
                    {
                        files = dialog.FileNames;
                    }
                    _importFileSelectionDialog = result;
                }
            }
            if (files != null && files.Length > 0)
            {
                Dispatcher.BeginInvoke(new Action(() => ShowOverlay(new ImportConfirmUserControl(MainWindowOverlayCollapsed, () => Import(files)))));
            }
        }

        /// <summary>
        /// 取り込んだファイルの schedules を現場の schedule.xml に保存します。終了後は読み込み直すためアプリケーションを終了します。
        /// </summary>
        private void Import(string[] files)
        {
            MainWindowOverlayCollapsed(string.Empty);
            bool result = false;
            try
            {
                var imported = new AssembleScheduleFile(files, _langlist);
                if (imported._scheduleOriginalData != null && imported._scheduleOriginalData.Count > 0)
                {
                    new XDocument(new XElement(IXTERIX.Common.Constz.XML_ROOT_TAG, files.SelectMany(file => XDocument.Load(file).Root.Elements("schedules"))))
                        .Save(Path.Combine(Constz.Folder.Schedule, "schedule.xml"));
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("Import", "スケジュールファイルの取り込みに失敗しました。" + ex.Message, LogLevel.Warning);
            }
            if (!result)
            {
                MessageBox.Show("スケジュールファイルを取り込めませんでした。", Constz.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            var progress = new ImportProgressUserControl(MainWindowOverlayCollapsed, FromImportProgressScheduleApp_Exit);
            progress.Message = "取り込みが完了しました。アプリケーションを終了します。";
            progress.ImportFinish(true);
            ShowOverlay(progress);
        }

        private void FromImportProgressScheduleApp_Exit()
        {
            CloseByCode();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ShowOverlay(new ExitConfirmUserControl(MainWindowOverlayCollapsed, CloseByCode));
        }
        #endregion
    }
}
