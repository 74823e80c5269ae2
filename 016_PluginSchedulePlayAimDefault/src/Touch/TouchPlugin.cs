/*
 * Runs the accessible touch scheduling plugin: it builds the schedule list, edit, cancel,
 * master-schedule and import screens, registers them with the host, and starts scheduled or manual
 * playback. Release(ITouchPluginHost) must run before Initialize, because Initialize uses _host
 * throughout. Initialize reads settings, loads the master schedules, builds and wires every
 * control on the UI thread, and restores the last operation state. It sets _initialized last, and
 * ClockTick does nothing until then. An edit goes from a list button to the edit screen, then the
 * confirm overlay, then EditSaved, and OperationScheduleEdited rebuilds the sorted rows, which the
 * list hands back through SetScheduleData.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX;
using IXTERIX.Broadcasting;
using IXTERIX.Events;
using IXTERIX.Extensions;
using IXTERIX.Logs;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Plugin;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using IXTERIX.Timers;
using Plugin.SchedulePlay.AimDefault.Touch.DataViews;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// アクセシビリティタッチプラグイン
    /// </summary>
    public partial class TouchPlugin : PluginBase, ITouchPlugin, IRemotingClient, IClockSupport, IBusinessClientSupport, IPlayManagerClient
    {
        IRemotingClientHost _remoteHost;
        /// <summary>
        /// Host given through Release(ITouchPluginHost); Initialize, the show calls, ManualPlay and
        /// ClockTick all dereference it, so that Release must come first.
        /// </summary>
        ITouchPluginHost _host;
        /// <summary>
        /// Created once, lazily and on the UI thread, by RegisterRequest; later calls reuse this
        /// instance.
        /// </summary>
        ResolverUi _resolver;
        IPlayManagerClientHost _playManagerHost;
        /// <summary>
        /// Built inside Initialize; ClockTick returns early while it is still null.
        /// </summary>
        ScheduleList ScheduleListUi;
        MasterScheduleEventList MasterScheduleEventListUi;
        /// <summary>
        /// The list row being edited; set only by ScheduleListUi_EditEvent. While non-null, a save
        /// replaces or supplements that row; null means the save adds a new row. It is cleared on
        /// discard and after each processed save.
        /// </summary>
        ScheduleInfoView _changeScheduleEventData;
        
        AssembleScheduleFile _scheduleData;
        DateTime _today = DateTime.Now;
        Dictionary<string, string> _langlist;
        /// <summary>
        /// Set as the last step of Initialize so ClockTick never touches controls that are not yet
        /// built.
        /// </summary>
        bool _initialized = false;
        /// <summary>
        /// ManualCanPlay refuses manual playback while this is true.
        /// </summary>
        bool _isNowPlaying = false;
        /// <summary>
        /// The clock panel and labelTime can arrive in either order, so both GetClockPanel and
        /// Initialize try to attach the label.
        /// </summary>
        StackPanel _mainClockPanel;
        /// <summary>
        /// Operation time shown and checked on each tick; while null, ClockTick skips all
        /// time-driven updates.
        /// </summary>
        DateTime? _operationTime;
        /// <summary>
        /// Moved back 24 hours by ClockTick whenever it is not earlier than the current operation
        /// time.
        /// </summary>
        DateTime _lastCheckTime;

        ScheduleSelectUserControl _scheduleSelectUserControl;
        ScheduleEventEditUserControl _scheduleEventEditUserControl;
        /// <summary>
        /// 編集確認モーダル
        /// </summary>
        EditConfirmUserControl _editConfirmUserControl;
        ScheduleEventCancelUserControl _scheduleEventCancelUserControl;
        ManualPlayUserControl _manualPlayUserControl;
        ScheduleSelectUserControl _masterScheduleSelectUserControl;
        MasterScheduleEventEditUserControl _masterScheduleEventEditUserControl;
        MasterEventDeleteConfirmUserControl _masterEventDeleteConfirmUserControl;
        #region 「本文」ファイルのインポートからスケジュール登録モーダル
        ImportConfirmUserControl _importConfirmUserControl;
        private ImportProgressUserControl _importingprogressUserControl;
        #endregion
        /// <summary>
        /// While non-null, every clock tick calls ClearSchedule on the UI thread.
        /// </summary>
        ObservableCollection<ScheduleInfo> _baseOperatingSchedule;

        #region スケジュールコピー用
        ObservableCollection<ScheduleInfo> _copySchedule;
        CancellationTokenSource _ctForCopySch;
        #endregion

        List<Script> _scripts = new List<Script>();
        Dictionary<string, ObservableCollection<ScheduleInfo>> _masterScheduleList = new Dictionary<string, ObservableCollection<ScheduleInfo>>();
        /// <summary>
        /// Scripts grouped by category, replaced by FetchScripts; the create, copy and edit
        /// handlers do nothing while it is null.
        /// </summary>
        Dictionary<string, List<Script>> _categoryGroupingScriptList;
        string[] _buttontitles;
        /// <summary>
        /// 設定ファイルの設定名とその説明（設定ファイルにコメントとして書く）
        /// </summary>
        Dictionary<string, string> _settings;
        /// <summary>
        /// Day-change offset of the schedule in operation; OperationScheduleEdited falls back to
        /// the Offset setting when it is null.
        /// </summary>
        string _nowOperationOffset;
        /// <summary>
        /// The rows the list currently shows, handed over by the list through the SetScheduleData
        /// callback; saves and cancellations change this same collection.
        /// </summary>
        ObservableCollection<ScheduleInfoView> _scheduleViewData;
        ObservableCollection<ScheduleInfo> _schedules;
        /// <summary>
        /// 次回放送時刻の表示
        /// </summary>
        Label labelTime;

        #region IPluginCore のメンバ

        // このプラグイン上で発生した放送を他のプラグインで反映させるためのイベントを公開する
        public event EventHandler<NowPlayingEventArgs> NowPlayingChanged;
        public event EventHandler<NowPlayingEventArgs> NowPlayScriptChanged;
        public event EventHandler<NowPlayingEventArgs> PlayStopped;
        /// <summary>
        /// Raised with the play state; Initialize subscribes the operating-schedule selector to it.
        /// </summary>
        internal event EventHandler<bool> PlayStatusChaged;

        #endregion

        #region ITouchPlugin のメンバ

        public void Release(ITouchPluginHost host)
        {
            _host = host;
        }

        public void Initialize()
        {
            // Read first because AssembleScheduleFile and both edit controls take this language
            // map.
            _langlist = Settings.Languages.Value;
            _settings = new Dictionary<string, string>
            {
                { "Languages", "言語コードと表示名" },
                { "OperationScheduleName", "参照先のスケジュール名を設定する。" },
                { "ScheduleOperation", "スケジュール運用（ON/OFF）" },
                { "Offset", "日替わり時刻" },
                { "TestOperation", "運用開始前テスト運用（ONで有効）" },
                { "Repeats", "繰り返し回数の選択肢（カンマ区切り、-1は∞）" },
                { "Intervals", "繰り返し間隔（秒）の選択肢（カンマ区切り）" }
            };
            ConfirmSetting();

            // 日替わり時刻とマスタースケジュールの読込
            _scheduleData = new AssembleScheduleFile(_langlist);
            // Master schedules keyed by schedule name; they feed both schedule selectors and the
            // restore step at the end of Initialize.
            _masterScheduleList = ScheduleListLoader.Load(GetScheduleFilePath(null));

            // All controls are WPF elements, so they are built on the dispatcher thread; Invoke
            // blocks, so the code after it can rely on them existing.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ScheduleListUi = new ScheduleList();
                ScheduleListUi.SelectionChanged += ScheduleListUi_SelectionChanged;
                ScheduleListUi.VisibleChanged += ScheduleListUi_IsVisibleChanged;
                ScheduleListUi.ShowScheduleSelect += ScheduleListUi_ShowScheduleSelect;
                ScheduleListUi.CreateNewEvent += ScheduleListUi_CreateNewEvent;
                ScheduleListUi.CopyEvent += ScheduleListUi_CopyEvent;
                ScheduleListUi.EditEvent += ScheduleListUi_EditEvent;
                ScheduleListUi.CancelEditEvent += ScheduleListUi_CancelEditEvent;
                ScheduleListUi.ScheduleStop = ScheduleStop;
                // Each settings menu entry carries the handler it runs when chosen.
                ScheduleListUi.SettingList.ItemsSource = new List<SettingItemView>
                {
                    new SettingItemView("マスタースケジュール編集", SelectMasterSchedule),
                    new SettingItemView("スケジュールインポート", ImportSelection),
                    new SettingItemView("スケジュール名称変更", ScheduleNameEdit),
                    new SettingItemView("日替わり時刻変更", ScheduleOffsetEdit)
                };
                ScheduleListUi.ScheduleMenuPopupButton.Click += (sender, e) => ScheduleListUi.ScheduleMenuPopup.IsOpen = true;
                // The list starts empty; SetScheduleData is the callback through which the list
                // reports its current rows back into _scheduleViewData.
                ScheduleListUi.Initialize(new ObservableCollection<ScheduleInfo>(), SetScheduleData);

                MasterScheduleEventListUi = new MasterScheduleEventList();
                MasterScheduleEventListUi.CreateNewEvent += MasterScheduleEventListUi_CreateNewEvent;
                MasterScheduleEventListUi.CopyEvent += MasterScheduleEventListUi_CopyEvent;
                MasterScheduleEventListUi.EditEvent += MasterScheduleEventListUi_EditEvent;
                MasterScheduleEventListUi.ConfirmDelete += MasterScheduleEventListUi_ConfirmDelete;
                MasterScheduleEventListUi.Closed += MasterScheduleEventListUi_Closed;
                MasterScheduleEventListUi.HideMasterUi += MasterScheduleListUi_HideMasterUi;

                // Both selectors start from the same snapshot of names;
                // ScheduleListUi_ShowScheduleSelect refreshes the operating selector before each
                // display.
                var names = _masterScheduleList.Keys.ToList();
                _scheduleSelectUserControl = new ScheduleSelectUserControl(names, "スケジュール選択", "運用するスケジュールを選択してください");
                // Choosing a schedule here makes it the operating schedule; the master selector
                // below instead opens that schedule's event list for editing.
                _scheduleSelectUserControl._callback = ScheduleSelectUserControl_ScheduleSelected;
                PlayStatusChaged += _scheduleSelectUserControl.PlayStatusChanged;
                _masterScheduleSelectUserControl = new ScheduleSelectUserControl(names, "マスタースケジュール編集", "編集するスケジュールを選択してください");
                _masterScheduleSelectUserControl._callback = CreateMasterEventListUi;

                // The scripts are passed as a lambda, so the edit controls read whichever grouping
                // FetchScripts stored last rather than a copy from now.
                _scheduleEventEditUserControl = new ScheduleEventEditUserControl(_host, () => _categoryGroupingScriptList, _langlist);
                _scheduleEventEditUserControl.EditSaved += ScheduleEventEditUserControl_EditSaved;
                _scheduleEventEditUserControl.Closed += ScheduleEventEditUserControl_Closed;
                _masterScheduleEventEditUserControl = new MasterScheduleEventEditUserControl(_host, () => _categoryGroupingScriptList, _langlist);
                _masterScheduleEventEditUserControl.EditSaved += MasterScheduleEventEditUserControl_EditSaved;
                _masterScheduleEventEditUserControl.Closed += MasterScheduleEventEditUserControl_Closed;
                // One confirm modal serves both editors; an empty _mode means the normal schedule
                // editor and a non-empty one the master editor, as
                // EditConfirmUserControl_ConfirmClosed branches on it.
                _editConfirmUserControl = new EditConfirmUserControl(null, null);
                _editConfirmUserControl.ConfirmClosed += EditConfirmUserControl_ConfirmClosed;
                _scheduleEventCancelUserControl = new ScheduleEventCancelUserControl(null);
                _scheduleEventCancelUserControl.ScheduleCancelClose += ScheduleEventCancelUserControl_ScheduleCancelClose;
                _manualPlayUserControl = new ManualPlayUserControl();
                _manualPlayUserControl.ManualCanPlay = ManualCanPlay;
                _manualPlayUserControl.ManualPlay += ManualPlay;
                _masterEventDeleteConfirmUserControl = new MasterEventDeleteConfirmUserControl();
                _importConfirmUserControl = new ImportConfirmUserControl(Import);
                _importingprogressUserControl = new ImportProgressUserControl(_host.ImportFinishedClose);
                // Shows the next event time; it is attached here only if the clock panel has
                // already arrived, otherwise GetClockPanel attaches it.
                labelTime = new Label();
                if (_mainClockPanel != null)
                    _mainClockPanel.Children.Add(labelTime);

                // The schedule list is the plugin's main view; the screens below start hidden and
                // appear only through ShowRegisterd.
                _host.RegisterMain(this, ScheduleListUi, "スケジュール", Icon, 51);
                // Full-screen screens go into the "Main" region.
                foreach (FrameworkElement block in new FrameworkElement[] { MasterScheduleEventListUi, _scheduleEventEditUserControl, _masterScheduleEventEditUserControl, _scheduleEventCancelUserControl })
                {
                    block.Visibility = Visibility.Hidden;
                    _host.Register(this, "Main", block);
                }
                // Modal dialogs go into the "Overlay" region.
                foreach (FrameworkElement block in new FrameworkElement[] { _editConfirmUserControl, _scheduleSelectUserControl, _masterScheduleSelectUserControl, _masterEventDeleteConfirmUserControl, _importConfirmUserControl, _importingprogressUserControl })
                {
                    block.Visibility = Visibility.Hidden;
                    _host.Register(this, "Overlay", block);
                }
                // The manual play bar is registered and shown at once, so it is visible from
                // start-up.
                _host.Register(this, "SecondBar", _manualPlayUserControl);
                _host.ShowRegisterd(this, "SecondBar", _manualPlayUserControl);
            });
            _host.NowPlayingChanged += Host_NowPlayingChanged;

            // Scripts are loaded now and again on every script change, which keeps
            // _categoryGroupingScriptList current.
            FetchScripts();
            _host.ScriptSource.ScriptChanged += (sender, e) => FetchScripts();

            // 前回の運用状態と運用スケジュールを引き継ぐ
            bool scheduleOn = Settings.ScheduleOperation.Value == "ON";
            // The saved ON/OFF state is applied to the UI on its thread and also reported to the
            // host, so both start in the same mode.
            Application.Current.Dispatcher.Invoke(() => ChangeScheduleON(scheduleOn));
            _host.ChangeScheduleOperation(scheduleOn);
            // A missing setting becomes an empty string, because Dictionary.ContainsKey throws on
            // a null key.
            string operationScheduleName = Settings.OperationScheduleName.Value ?? string.Empty;
            // The previous operating schedule is restored only if a master schedule of that name
            // still exists; otherwise none is selected.
            if (_masterScheduleList.ContainsKey(operationScheduleName))
            {
                ScheduleSelectUserControl_ScheduleSelected(this, operationScheduleName);
            }
            _initialized = true;
        }

        public void Release(IPlayManagerClientHost playManagerClientHostProxy)
        {
            _playManagerHost = playManagerClientHostProxy;
        }

        public void GetClockPanel(StackPanel panel)
        {
            _mainClockPanel = panel;
            // The Parent check stops the label from being added a second time, since a WPF element
            // may have only one parent panel.
            if (_mainClockPanel != null && labelTime != null && labelTime.Parent == null)
                _mainClockPanel.Children.Add(labelTime);
            // In test operation the panel is stacked vertically and its first Grid child, if any,
            // is made visible.
            if (_mainClockPanel != null && Settings.TestOperation.Value == "ON")
            {
                _mainClockPanel.Orientation = Orientation.Vertical;
                var grid = _mainClockPanel.Children.OfType<Grid>().FirstOrDefault();
                if (grid != null)
                {
                    grid.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 手動再生が可能か確認する
        /// </summary>
        private bool ManualCanPlay()
        {
            // Returns true only when nothing is playing, a row is selected, and that row's Notify
            // is not the "content unavailable" marker. The selected row's text is copied into the
            // play bar, or the bar is cleared for a marker row.
            var flg = false;
            if (!_isNowPlaying)
            {
                var list = ScheduleListUi.ScheduleListBox;
                if (list != null && list.SelectedItem != null)
                {
                    var sc = list.SelectedItem as ScheduleInfoView;
                    if (sc.Notify != "放送内容取得不可")
                    {
                        Application.Current.Dispatcher.Invoke(() => _manualPlayUserControl.nowSelectedText.Text = sc.Naiyou);
                        return true;
                    }
                    Application.Current.Dispatcher.Invoke(() => _manualPlayUserControl.nowSelectedText.Text = String.Empty);
                }
            }
            return flg;
        }

        /// <summary>
        /// 手動で再生を行う
        /// </summary>
        private void ManualPlay(object sender, EventArgs e)
        {
            // Starts the selected row at once through the host, using a "Traffic" business built
            // from the row's stored data.
            var list = ScheduleListUi.ScheduleListBox;
            if (list != null && list.SelectedItem != null)
            {
                var sc = list.SelectedItem as ScheduleInfoView;
                if (sc.Notify != "放送内容取得不可")
                {
                    var biz = new Business();
                    biz.Key = "Traffic";
                    if (sc.ScriptData != null)
                    {
                        // Only Japanese variable prompts are matched against the row's business
                        // data; prompts whose key is absent from that data are skipped.
                        var scriptlist = sc.ScriptData.EnumDescendants().OfType<VariablePrompt>().Where(vp => vp.Language == "ja");
                        foreach (var res in scriptlist)
                        {
                            if (sc.BusinessData.Data.ContainsKey(res.Key))
                            {
                                // A key containing "time." copies the stored value; a failure
                                // there is logged and that key is left out. Every other matched
                                // key takes the prompt's own text.
                                if (res.Key.Contains("time."))
                                {
                                    try
                                    {
                                        biz.Data[res.Key] = sc.BusinessData.Data[res.Key];
                                    }
                                    catch (Exception)
                                    {
                                        Log.WriteEntry("ManualPlay", $"放送開始時刻{sc.StartDate.ToLongTimeString()}:時刻可変部が不正です。");
                                    }
                                    continue;
                                }
                                biz.Data[res.Key] = res.Text;
                            }
                        }
                    }

                    // The schedule id is carried over only when the row has one.
                    if (sc.BusinessData.Data.ContainsKey("ScheduleId"))
                    {
                        biz.Data["ScheduleId"] = sc.BusinessData.Data["ScheduleId"];
                    }
                    // Repeat count, interval and language list come from the row, so a manual play
                    // repeats the same way the scheduled one would.
                    _host.SchedulePlay(sc.ScriptData, biz, sc.Repeat, sc.TimeSpan, sc.LangList);
                }                 
            }
        }

        /// <summary>
        /// スケジュール編集を保存したことを通知する
        /// </summary>
        private void ScheduleEventEditUserControl_EditSaved(object sender, ArrayList e)
        {
			// The list is rebuilt before the screens switch back, so it already shows the saved
			// event.
			OperationScheduleEdited(e);
            _scheduleEventEditUserControl.Visibility = Visibility.Collapsed;
            _editConfirmUserControl.Visibility = Visibility.Collapsed;
            // The play-now button returns only when schedule operation is off.
            if (!ScheduleListUi.ScheduleONStatus)
                _manualPlayUserControl.PlayNow.Visibility = Visibility.Visible;
            _host.ShowRegisterd(this, "Main", ScheduleListUi);
        }

        /// <summary>
        /// 編集モード遷移確認モーダルのボタンが押されました。
        /// </summary>
        private void EditConfirmUserControl_ConfirmClosed(object sender, string e)
        {
            // "破棄" is the discard choice; any other value is taken as a request to save.
            if (e == "破棄")
            {
                // Normal editor: close it and return to the schedule list. Master editor: reset
                // its mode and selection and return to the master event list.
                if (string.IsNullOrEmpty(_editConfirmUserControl._mode))
                {
                    _scheduleEventEditUserControl.Visibility = Visibility.Collapsed;
                    if (!ScheduleListUi.ScheduleONStatus)
                        _manualPlayUserControl.PlayNow.Visibility = Visibility.Visible;
                    _host.ShowRegisterd(this, "Main", ScheduleListUi);
                }
                else
                {
                    _editConfirmUserControl._mode = string.Empty;
                    _masterScheduleEventEditUserControl.Visibility = Visibility.Collapsed;
                    _masterScheduleEventEditUserControl.ModeStatus(null);
                    _masterScheduleEventEditUserControl.SelectMasterScheduleValue(null);
                    _manualPlayUserControl.PlayNow.Visibility = Visibility.Hidden;
                    _host.ShowRegisterd(this, "Main", MasterScheduleEventListUi);
                }

                // Discarding drops the row being edited, so a later save is treated as a new
                // event.
                _changeScheduleEventData = null;
            }
            else
            {
                // In normal mode this only triggers the editor's save; no view is shown here.
                if (string.IsNullOrEmpty(_editConfirmUserControl._mode))
                {
                    _scheduleEventEditUserControl.Visibility = Visibility.Collapsed;
                    _scheduleEventEditUserControl.CommandBinding_SaveExecuted(null, null);
                }
                else
                {
                    // The mode is cleared and the master editor's mode and selection are reset
                    // before its save command runs.
                    _editConfirmUserControl._mode = string.Empty;
                    _masterScheduleEventEditUserControl.Visibility = Visibility.Collapsed;
                    _masterScheduleEventEditUserControl.ModeStatus(null);
                    _masterScheduleEventEditUserControl.SelectMasterScheduleValue(null);
                    _masterScheduleEventEditUserControl.CommandBinding_SaveExecuted(null, null);

                    _manualPlayUserControl.PlayNow.Visibility = Visibility.Hidden;
                    _host.ShowRegisterd(this, "Main", MasterScheduleEventListUi);
                }
            }
            _editConfirmUserControl.Visibility = Visibility.Collapsed;
            
        }

        /// <summary>
        /// スケジュール編集画面が閉じられた場合の処理
        /// </summary>
        private void ScheduleEventEditUserControl_Closed(object sender, EventArgs e)
        {
            // BeginInvokeでは、ScheduleListUi_EditEvent処理完「後」に呼ばれる＝インスタンス生成後でメンバ変数に値があるかわかる状態
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // An empty attention message allows saving. Otherwise saving is blocked and the
                // message about missing entries is shown in the confirm modal.
                if (string.IsNullOrEmpty(_scheduleEventEditUserControl.AttentionMessage))
					//通常の閉じる処理
                {
                    _editConfirmUserControl._canSave = true;
                    _editConfirmUserControl.AttentionTextBlock.Text = "保存して戻る場合は「編集完了」ボタンを押してください";
                }
                else
					//入稿もれがないか発生
                {
                    _editConfirmUserControl._canSave = false;
                    _editConfirmUserControl.AttentionTextBlock.Text = _scheduleEventEditUserControl.AttentionMessage;

                }
                _host.ShowRegisterd(this, "Overlay", _editConfirmUserControl);
                // The manual play bar is hidden while the confirm modal is open.
                _manualPlayUserControl.Visibility = Visibility.Hidden;
            }));

        }

        /// <summary>
        /// ブロックのあるリストが表示される前に
        /// コールバックビジネスを実行する
        /// </summary>
        public Business CallbackBiz(Script script)
        {
            // A null script yields an empty "Traffic" business.
            var biz = new Business();
            biz.Key = "Traffic";
            if (script != null)
            {
                // Collects the script's variable prompts in every language, which SetItemsTree
                // receives for each primary-language block.
                IEnumerable<VariablePrompt> scriptall = script.EnumDescendants().OfType<VariablePrompt>().Select(vp => { return vp; });

                foreach(var block in script.EnumFilterByPrimaryLanguage())
                {
                        SetItemsTree(block, biz, scriptall);
                }
            }
            return biz;
        }

        /// <summary>
        /// プラグイン間メッセージの受信ハンドラです。
        /// </summary>
        public bool OnInterPluginMessageRecieved(ITouchPlugin sender, int message, object data, List<object> results)
        {
            // No inter-plugin message is handled; every call reports false.
            return false; // 処理する必要がない場合
        }

        #endregion

        #region IRemotingClient のメンバ

        public void Release(IRemotingClientHost remotingHost)
        {
            _remoteHost = remotingHost;
        }

        public void OnConnected(EventArgs e)
        {
        }

        public void OnDisconnected(EventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
        {
        }

        #endregion

        #region IClockSupport のメンバ

        public bool Allways
        {
            get { return false; }
        }

        /// <summary>
        /// 自動再生チェック
        /// </summary>
        public void ClockTick(object sender, TickEventArgs e)
        {
            #region エラー処理
            // Ticks can arrive before Initialize finishes; nothing runs until then.
            if (!_initialized)
            {
                return;
            }

            if (ScheduleListUi == null) {
                return;
            }
            #endregion 

            #region 実行直前に
            // CurrentCheck runs on the UI thread and blocks; the next two checks then run on the
            // tick's own thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ScheduleListUi.CurrentCheck();
            });

            ScheduleListUi.CheckNextScheduleEvent();

            //放送開始監視
            ScheduleListUi.SurveillanceScheduleEvent();
            #endregion

            // 運用開始前テスト運用のための運用時間反映
            if (Settings.TestOperation.Value != "ON")
            {
                // Outside test operation, operation time follows the tick's signal time. The
                // ToString comparison treats times within the same second as equal, e.g.
                // 10:00:00.2 and 10:00:00.9. When _lastCheckTime is 10:00:00 today and the tick is
                // 10:00:00, it becomes 10:00:00 yesterday.
                _operationTime = e.SignalTime;
                if (_lastCheckTime >= _operationTime || _lastCheckTime.ToString() == _operationTime.ToString())
                {
                    // 運用開始前で既に今の日付になっているならば
                    _lastCheckTime = _lastCheckTime.AddHours(-24);
                }
            }
            // UIを更新するのはプラグイン作者次第です。
            if (_operationTime != null)
            {
           		// Both lists receive the same operation time, so they judge current and next
           		// events alike.
           		ScheduleListUi.TimeManager(_operationTime);
            	MasterScheduleEventListUi.TimeManager(_operationTime);
            	// 運用時刻で放送開始（開始時刻のイベントをホストのSchedulePlayへ）と日替わりを確認する
            	ScheduleListUi.Schedule_timer(_host.SchedulePlay);
            	if (_baseOperatingSchedule != null)
            	    Application.Current.Dispatcher.Invoke(ClearSchedule);
            	// The label update is queued without waiting, so a busy UI thread does not hold up
            	// the tick.
            	Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(delegate { labelTime.Content = ScheduleListUi.ShowNextEventTime; }));                
            }


        }

        #endregion

        #region IBusinessClientSupport のメンバ

        public void RegisterRequest(List<IBusinessResolverWithUi> registry)
        {

            // Built on the UI thread because it is a UI resolver. The same instance is added to
            // the registry on every call, so repeated requests register it repeatedly.
            if (_resolver == null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // 遅延生成
                    _resolver = new ResolverUi();
                });
            }

            registry.Add(_resolver);
        }


        #endregion

        #region イベントハンドラ

        /// <summary>
        /// スケジュールリストユーザーコントロールの
        /// ＜新規予約＞ボタンをおしました
        /// </summary>
        private void ScheduleListUi_CreateNewEvent(object sender, EventArgs e)
        {
            // Nothing happens until the scripts are loaded, because the editor needs the script
            // groups.
            if (_categoryGroupingScriptList != null && _scheduleEventEditUserControl != null)
            {
                _scheduleEventEditUserControl.Clear();
                SetEventEditMode();
                _host.ShowRegisterd(this, "Main", _scheduleEventEditUserControl);
            }
        }

        private void ScheduleListUi_CopyEvent(object sender, ScheduleInfoView e)
        {
            if (_categoryGroupingScriptList != null && _scheduleEventEditUserControl != null)
            {
                _scheduleEventEditUserControl.Clear();
                SetEventEditMode();
                _scheduleEventEditUserControl.LanguageListbox.SelectedIndex = -1;
                // The row is deep-copied so edits never touch the listed row.
                // _changeScheduleEventData stays null, so saving adds a new event.
                _scheduleEventEditUserControl.SetCopyEvent(e.DeepCopy(), _nowOperationOffset);
                _host.ShowRegisterd(this, "Main", _scheduleEventEditUserControl);
            }
        }

        /// <summary>
        /// 編集ボタンクリック
        /// </summary>
        private void ScheduleListUi_EditEvent(object sender, ScheduleInfoView e)
        {
            if (_categoryGroupingScriptList != null && _scheduleEventEditUserControl != null)
            {
                _scheduleEventEditUserControl.Clear();
                SetEventEditMode();
                _scheduleEventEditUserControl.LanguageListbox.SelectedIndex = -1;
                // The original row is remembered so OperationScheduleEdited can replace it on
                // save; the editor gets a deep copy.
                _changeScheduleEventData = e;
                _scheduleEventEditUserControl.SetCopyEvent(e.DeepCopy(), _nowOperationOffset);
                _host.ShowRegisterd(this, "Main", _scheduleEventEditUserControl);
            }
        }

        /// <summary>
        /// スケジュールリストユーザーコントロールの
        /// ＜キャンセル＞ボタンをおしました
        /// </summary>
        private void ScheduleListUi_CancelEditEvent(object sender, EventArgs e)
        {
            // The cancel screen receives the live row collection and scrolls to the current event;
            // the play-now button is hidden meanwhile.
            _scheduleEventCancelUserControl.SetScheduleData(_scheduleViewData);
            _scheduleEventCancelUserControl.MoveToCurrent();
            _manualPlayUserControl.PlayNow.Visibility = Visibility.Hidden;
            _host.ShowRegisterd(this, "Main", _scheduleEventCancelUserControl);
        }

        /// <summary>
        /// スケジュールリストユーザーコントロールの
        /// ＜スケジュールキャンセル＞画面が閉じられました
        /// </summary>
        private void ScheduleEventCancelUserControl_ScheduleCancelClose(object sender, EventArgs e)
        {
            // Cancellations chosen on that screen are applied to the same live collection before
            // returning to the list.
            _scheduleEventCancelUserControl.DelScheduleData(_scheduleViewData);
            if (!ScheduleListUi.ScheduleONStatus)
                _manualPlayUserControl.PlayNow.Visibility = Visibility.Visible;
            _host.ShowRegisterd(this, "Main", ScheduleListUi);
        }

        /// <summary>
        /// スケジュール編集画面がONの場合と、
        /// スケジュール編集モード＝手動予約＝manualを設定
        /// </summary>
        private void SetEventEditMode()
        {
            //最優先：手動予約
            if (!ScheduleListUi.ScheduleONStatus)
            {
                // With schedule operation off, edits are manual reservations ("manual"); with it
                // on, the mode is empty.
                _scheduleEventEditUserControl.ModeStatus("manual");                   
            }else{
                _scheduleEventEditUserControl.ModeStatus(string.Empty);
            }     
        }
        #endregion

        #region operation
        /// <summary>
        /// 　運用中のスケジュールを編集したらリストの更新をする
        /// </summary>
        private void OperationScheduleEdited(ArrayList item)
        {
            if (item != null)
            {
                // Expected layout: [0] Script, [1] start DateTime, [2] Business, [3] language
                // codes, [4] a list of repeat count and interval. Without a script nothing
                // changes.
                ArrayList items = item;
                Script tempScript = items[0] as Script;
                DateTime calcStartTime = (DateTime)items[1];
                Business tempBiz = items[2] as Business;
                string[] tempLang = items[3] as string[];
                List<int> repeatList = items[4] as List<int>;
                if (tempScript != null)
                {
                    string tempOffset = "00:00";

                    if (_nowOperationOffset != null)
                    {
                        tempOffset = _nowOperationOffset;
                    }
                    else
                    {
                        tempOffset = Settings.Offset.Value;
                    }
                    // Takes the first business key containing "time."; FirstOrDefault on key/value
                    // pairs gives a default pair whose Key is null when none matches.
                    var targetkey = tempBiz.Data.Where(data => data.Key.IndexOf("time.") >= 0).FirstOrDefault().Key;
                    Business tempOperateBiz = new Business();
                    if (targetkey != null)
                    {
                        // The copy holds that time as a long time string; tempBiz keeps the
                        // original value.
                        tempOperateBiz = tempBiz.DeepCopy();
                        DateTime temptime = tempBiz.Data[targetkey];
                        tempOperateBiz.Data.Remove(targetkey);
                        tempOperateBiz.Data.Add(targetkey, temptime.ToLongTimeString());
                    }
                    else
                    {
                        tempOperateBiz = tempBiz;
                    }

                    // A repeat count of 1 means a single play, so the interval is forced to 0; {1,
                    // 30} becomes {1, 0}.
                    if (repeatList[0] == 1) {
                        repeatList[1] = 0;
                    }

                    // The invariant culture fixes the format to 24-hour text such as "14:05:00",
                    // whatever the machine's culture.
                    string tempStartTime = calcStartTime.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    var scheinfo = new ScheduleInfo(tempOffset, tempStartTime,
                        tempScript, tempLang, tempScript.Key, tempBiz, false,
                        repeatList[0], repeatList[1], tempOperateBiz);
                    scheinfo.ScriptData = tempScript;
                    scheinfo.GuidableLangs = FormatLanguage(tempScript, scheinfo.LangList);
                    ScheduleInfoView scheview = new ScheduleInfoView(scheinfo);
                    // 編集の場合はリストから一度削除する。
                    if (_changeScheduleEventData != null)
                    {
                        ScheduleInfoView listview = _scheduleViewData.FirstOrDefault(n => n == _changeScheduleEventData);
                        if (listview != null)
                        {
                            if (ScheduleListUi.ScheduleONStatus)
                            {
                                //運用中の場合、編集対象が＜現在＞か＜次回＞のイベントか確認する
                                int operationanlysistime = ScheduleListUi.operationTimeToAnalysisTime(null);
                                // In operation, a row is replaced only when its AnalysisTime minus
                                // 2 exceeds the current one. With an operation value of 100, a row
                                // at 103 (101 > 100) is replaced, but a row at 101 (99) stays and
                                // the edited one is added beside it.
                                if (_changeScheduleEventData.AnalysisTime - 2 > operationanlysistime)
                                {
                                    //＜現在＞＜次回＞以外
                                     _scheduleViewData.Remove(listview);
                                    _scheduleViewData.Add(scheview);

                                }
                                else
                                {
                                     //＜現在＞あるいは＜次回＞の場合
                                    _scheduleViewData.Add(scheview);
                                 } 
                            }else{
                                //その他の場合
                                _scheduleViewData.Remove(listview);
                                _scheduleViewData.Add(scheview);
                            }
                        }
                        // Cleared even when the original row is no longer in the list, so the next
                        // save is not taken for this edit.
                        _changeScheduleEventData = null;
                    }
                    else
                    {
                        _scheduleViewData.Add(scheview);
                    }

                    ObservableCollection<ScheduleInfoView> result = new ObservableCollection<ScheduleInfoView>();
                    // スケジュールオーバーラップチェック（開始時刻で並び変える）
                    var temp = (from sc in _scheduleViewData
                                orderby sc.AnalysisTime
                                select sc).ToArray();
                    // Rows are sorted by AnalysisTime before the overlap check, and the checked
                    // set replaces the display together with the new row.
                    result = ScheduleListUi.CheckTimeOverlap(new ObservableCollection<ScheduleInfoView>(temp));

                    ScheduleListUi.ViewSchedule(result, scheview, SetScheduleData);
                }
            }
        }

        #endregion
        
        #region スケジュールコピー
        /// <summary>
        /// スケジュール選択ポップアップ＜ロード＞クリック
        /// </summary>
        private void ScheduleListUi_ShowScheduleSelect(object sender, EventArgs e)
        {
            //コピーターゲットの名前リストを入稿して表示させる
            _scheduleSelectUserControl._names = _masterScheduleList.Keys.ToList<string>();
            _scheduleSelectUserControl.SetScheduleNameList();
            _host.ShowRegisterd(this, "Overlay", _scheduleSelectUserControl);

        }

        /// <summary>
        /// スケジュール予約イベントのリストを更新する
        /// </summary>
        /// <param name="scheduleViewData"></param>
        private void SetScheduleData(ObservableCollection<ScheduleInfoView> scheduleViewData)
        {
            // Keeps the list's own collection reference rather than a copy, so changes here are
            // the rows the list shows.
            _scheduleViewData = scheduleViewData;
        }

        #endregion
    }
}
