/*
 * A WPF control that holds the list of scripts to broadcast and the language, repeat, interval and
 * script-interval choices, and reports user actions outward through its events instead of acting
 * on them itself. The constructor fills the choice lists from Settings and restores the last
 * selections while _noEvents is raised, so that restoring them raises no change events. Show and
 * DelScript maintain _scripts, which is bound to ScriptList, and the count label follows every
 * change to it. Play turns the rows into ScriptPlayInfo objects, and server status comes back
 * through ChangeInNowPlaying. _isScheduleON blocks editing, deleting and starting, and
 * _isNowPlaying blocks starting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using IXTERIX.Broadcasting;
using IXTERIX.Events;
using IXTERIX.Scripting;
using Plugin.PlayManager.Default.Touch.DataViews;

namespace Plugin.PlayManager.Default.Touch
{
    /// <summary>
    /// 放送画面: 放送するスクリプトの一覧、言語・回数・間隔の選択、スクリプト間インターバル、放送開始
    /// </summary>
    public partial class MainControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// Raised only by Play, with one ScriptPlayInfo per listed package in list order.
        /// </summary>
        public event EventHandler<ScriptPlayEventArgs> PlayStartRequest;
        /// <summary>
        /// Raised by Edit_Executed with callbacks that rebuild the edited row's text when editing
        /// ends.
        /// </summary>
        public event EventHandler<ScriptEditEventArgs> ShoeEditRequest;
        public event EventHandler<string[]> SelectedLanguageChanged;
        public event EventHandler<string> SelectedRepeatChanged;
        public event EventHandler<string> SelectedIntervalChanged;
        public event EventHandler<bool> PlayStatusChanged;
        public event EventHandler<int> PlayStatusNowIntervalChanged;
        public event EventHandler<int> ScriptIntervalChanged;
        public event EventHandler<int> ScriptIntervalPitchChanged;
        /// <summary>
        /// Raised once per row removed by the user, carrying that row's script key; DelScript does
        /// not raise it.
        /// </summary>
        public event EventHandler<string> SelectedScriptDeleted;

        /// <summary>
        /// 放送がスケジュールアプリ(リモート)から開始されたか
        /// </summary>
        public bool PlayWithRemote { get; private set; }
        /// <summary>
        /// true: Show adds the scripts to the list; false: Show replaces the list
        /// </summary>
        public bool IsMultiPlayMode { get; set; }
        /// <summary>
        /// スケジュール実行中は一覧を編集・削除できない
        /// </summary>
        public bool _isScheduleON;

        private IPlayManagerClientHost _host;
        /// <summary>
        /// Script keys stay unique within this collection because Show skips keys that are already
        /// present.
        /// </summary>
        private ObservableCollection<ScriptListItemView> _scripts = new ObservableCollection<ScriptListItemView>();
        /// <summary>
        /// DataContext of the control, holding the select-all state, the count text and the script
        /// interval in tenths of a second.
        /// </summary>
        private DeleteControlItemView _commonView = new DeleteControlItemView();
        /// <summary>
        /// Last status reported through ChangeInNowPlaying; starting a broadcast is refused while
        /// it is true.
        /// </summary>
        private bool _isNowPlaying = false;
        private bool _noEvents = false;

        public MainControl(IPlayManagerClientHost playManagerClientHostProxy)
        {
            InitializeComponent();
            _host = playManagerClientHostProxy;

            // Assigning ItemsSource and SelectedItem fires SelectionChanged, so the flag is held
            // until all four lists are set up.
            _noEvents = true;
            LanguageList.ItemsSource = Settings.Languages.Value.Select(kv => new ControlItemView(kv.Key, kv.Value)).ToList();
            // Saved language keys that no longer appear in Settings.Languages are skipped without
            // error.
            foreach (var item in LanguageList.Items.OfType<ControlItemView>().Where(item => Settings.LastLanguages.Value.Contains(item.Key)))
            {
                LanguageList.SelectedItems.Add(item);
            }
            // When CanRepeat is false, only the REPEATS_DEF_NO1_KEY entry stays enabled.
            RepeatList.ItemsSource = Settings.Repeats.Value.Select(kv => new ControlItemView(kv.Key, kv.Value)
            {
                IsEnabled = Settings.CanRepeat.Value || kv.Key == Constz.REPEATS_DEF_NO1_KEY
            }).ToList();
            // The saved value is matched against string keys; with no match the selection stays
            // null, and SelectedKey later falls back to its default.
            RepeatList.SelectedItem = RepeatList.Items.OfType<ControlItemView>().FirstOrDefault(item => item.Key == Settings.LastRepeat.Value.ToString());
            IntervalList.ItemsSource = Settings.Intervals.Value.Select(kv => new ControlItemView(kv.Key, kv.Value)).ToList();
            IntervalList.SelectedItem = IntervalList.Items.OfType<ControlItemView>().FirstOrDefault(item => item.Key == Settings.LastInterval.Value.ToString());
            ScriptIntervalPitchList.ItemsSource = Settings.ScriptIntervalPitch.Value.Select(kv => new ScriptIntervalValueItemView(kv.Value, kv.Key)).ToList();
            ScriptIntervalPitchList.SelectedItem = ScriptIntervalPitchList.Items.OfType<ScriptIntervalValueItemView>().FirstOrDefault(item => item.Key == Settings.LastScriptIntervalPitch.Value);
            _noEvents = false;

            // The command can always execute; ScriptInterval_Calc reads its parameter to decide
            // the direction.
            _commonView.Command_ScriptInterval_Calc = new _DelegateCommand(ScriptInterval_Calc, param => true);
            // SetScriptInterval raises no event, so loading the saved value is not reported back
            // as a change.
            SetScriptInterval(Settings.ScriptInterval.Value);
            ScriptList.ItemsSource = _scripts;
            _scripts.CollectionChanged += (sender, e) => RefreshCount();
            // Called once directly because the handler above only runs on later changes, so the
            // empty list shows "0件" from the start.
            RefreshCount();
            this.DataContext = _commonView;
        }

        #region 放送状態

        /// <summary>
        /// 放送中の変化(サーバーのSTATUS)。変化した時だけPlayStatusChangedを通知する
        /// </summary>
        public void ChangeInNowPlaying(bool nowPlaying)
        {
            // Status can arrive off the UI thread, so the call is re-run synchronously on the
            // dispatcher.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => ChangeInNowPlaying(nowPlaying));
                return;
            }
            // Repeated reports of the same status are dropped, so PlayStatusChanged fires only on
            // a real transition.
            if (_isNowPlaying == nowPlaying)
            {
                return;
            }
            _isNowPlaying = nowPlaying;
            PlayStart.Content = nowPlaying ? "放送中" : "放送開始";
            PlayStatusChanged?.Invoke(this, nowPlaying);
            if (!nowPlaying)
            {
                // The remote flag lasts only until the broadcast ends, and Play sets it again for
                // the next one.
                PlayWithRemote = false;
            }
        }

        /// <summary>
        /// 放送中スクリプトの変化(サーバーのINTERVALSTATUS)、0はくり返しの間隔待ち
        /// </summary>
        public void ChangePlayingForInterval(int count)
        {
            // No dispatcher hop is made here, so handlers run on the caller's thread.
            PlayStatusNowIntervalChanged?.Invoke(this, count);
        }

        #endregion

        #region 一覧

        public void Show(IEnumerable<ScriptPackage> packages)
        {
            if (!IsMultiPlayMode)
            {
                _scripts.Clear();
            }
            foreach (var package in packages)
            {
                // Packages without a script are skipped, as are keys already listed; in multi-play
                // mode, re-sending a listed script leaves its existing row unchanged.
                if (package._script == null || _scripts.Any(shown => shown.ScriptKey == package._script.Key))
                {
                    continue;
                }
                var row = new ScriptListItemView()
                {
                    ScriptPackage = package,
                    ScriptKey = package._script.Key,
                    ScriptTitle = package._script.Title ?? package._script.Key,
                };
                // Toggles between expanded ("－") and collapsed ("＋"), treating any state other
                // than Visible as collapsed.
                row.Command_ScriptContent_View = new _DelegateCommandForListBox(row, (item, param) =>
                {
                    var view = (ScriptListItemView)item;
                    var open = view.ScriptContentViewStatus != Visibility.Visible;
                    view.ScriptContentViewStatus = open ? Visibility.Visible : Visibility.Collapsed;
                    view.ScriptContentViewButton = open ? "－" : "＋";
                }, param => true);
                row.Command_SelectedScript_DeleteCheck = new _DelegateCommandForListBox(row, (item, param) =>
                {
                    var view = (ScriptListItemView)item;
                    view.DeleteStatus = !view.DeleteStatus;
                    // Select-all turns on only when every row is checked; with three rows,
                    // checking the last unchecked one sets it to true.
                    _commonView.SelectAllStatus = _scripts.All(r => r.DeleteStatus);
                }, param => true);
                // The text is built before the row is added, so the list never shows a row without
                // content.
                RefreshContent(row, null);
                _scripts.Add(row);
            }
        }

        public void DelScript(Script[] scripts)
        {
            var keys = scripts.Select(script => script.Key).ToList();
            // The ToList snapshot keeps removal from altering the sequence that is being
            // enumerated.
            foreach (var row in _scripts.Where(row => keys.Contains(row.ScriptKey)).ToList())
            {
                _scripts.Remove(row);
            }
        }

        /// <summary>
        /// スクリプトの変数を解決し、本文を組み立てる
        /// </summary>
        private void RefreshContent(ScriptListItemView row, Action<string, VariablePrompt> regvarp)
        {
            var package = row.ScriptPackage;
            // All variable prompts in the whole script are gathered and handed to each tree walk.
            var others = package._script.EnumDescendants().OfType<VariablePrompt>().ToList();
            var text = new StringBuilder();
            // Only the primary-language trees are walked, and each piece is appended as the
            // prompt's text or as the plain string.
            foreach (var tree in package._script.EnumFilterByPrimaryLanguage())
            {
                package._setItemsTree(tree, others, (str, varp) =>
                {
                    text.Append(varp != null ? varp.ToString() : str);
                    regvarp?.Invoke(str, varp);
                }, null, null);
            }
            row.ScriptContent = text.ToString();
        }

        private void RemoveRows(IEnumerable<ScriptListItemView> rows)
        {
            // The snapshot is needed because callers pass _scripts itself or a lazy filter over
            // it.
            foreach (var row in rows.ToList())
            {
                _scripts.Remove(row);
                SelectedScriptDeleted?.Invoke(this, row.ScriptKey);
            }
            _commonView.SelectAllStatus = false;
        }

        private void RefreshCount()
        {
            // For example, three rows give "3件".
            _commonView.ScriptSelectedCount = string.Format("{0}件", _scripts.Count);
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var row in _scripts)
            {
                // Copies the current SelectAllStatus onto every row's delete check.
                row.DeleteStatus = _commonView.SelectAllStatus;
            }
        }

        private void Modify_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Editing and single deletion need a row as the command parameter and are disabled
            // while a schedule runs.
            e.CanExecute = !_isScheduleON && e.Parameter is ScriptListItemView;
        }

        private void Edit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var row = (ScriptListItemView)e.Parameter;
            var package = row.ScriptPackage;
            ShoeEditRequest?.Invoke(this, new ScriptEditEventArgs(package._script, package._business, package._script.Key, "",
                (business, paramKeys, freeKeys, commit) =>
                {
                    // The row is rebuilt whether or not the edit is committed; only a commit
                    // passes the business on to the package's change callback.
                    RefreshContent(row, null);
                    if (commit)
                    {
                        package._changedCallback?.Invoke(business);
                    }
                },
                (onClear, business) => RefreshContent(row, onClear)));
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RemoveRows(new[] { (ScriptListItemView)e.Parameter });
        }

        private void AllDeleteChecked_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_isScheduleON && _scripts.Any(row => row.DeleteStatus);
        }

        private void AllDeleteChecked_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RemoveRows(_scripts.Where(row => row.DeleteStatus));
        }

        private void Clear_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_isScheduleON && _scripts.Count > 0;
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RemoveRows(_scripts);
        }

        #endregion

        #region 言語・回数・間隔

        private string[] SelectedLanguages
        {
            // Keys follow the list's display order, not the order in which they were clicked.
            get { return LanguageList.Items.OfType<ControlItemView>().Where(item => LanguageList.SelectedItems.Contains(item)).Select(item => item.Key).ToArray(); }
        }

        private static int SelectedKey(ListBox list, int def)
        {
            var item = list.SelectedItem as ControlItemView;
            int key;
            // If nothing is selected, or the key is not an integer, def is returned.
            return item != null && int.TryParse(item.Key, out key) ? key : def;
        }

        private void LanguageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_noEvents)
                SelectedLanguageChanged?.Invoke(this, SelectedLanguages);
        }

        private void RepeatList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_noEvents && RepeatList.SelectedItem != null)
                SelectedRepeatChanged?.Invoke(this, ((ControlItemView)RepeatList.SelectedItem).Key);
        }

        private void IntervalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_noEvents && IntervalList.SelectedItem != null)
                SelectedIntervalChanged?.Invoke(this, ((ControlItemView)IntervalList.SelectedItem).Key);
        }

        private void ScriptIntervalPitchList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_noEvents && ScriptIntervalPitchList.SelectedItem != null)
                ScriptIntervalPitchChanged?.Invoke(this, ((ScriptIntervalValueItemView)ScriptIntervalPitchList.SelectedItem).Key);
        }

        /// <summary>
        /// スクリプト間インターバル(0.1秒単位)を送り値で増減、0～上限
        /// </summary>
        private void ScriptInterval_Calc(object param)
        {
            var pitch = ScriptIntervalPitchList.SelectedItem as ScriptIntervalValueItemView;
            var step = pitch != null ? pitch.Key : Constz.SCRIPT_INTERVAL_PITCH_MIN;
            // A "-" parameter subtracts the step and anything else adds it; the result is clamped
            // to 0..MaxScriptInterval, so 15 with step 5 and "-" gives 10, and 3 gives 0.
            var value = _commonView.CommonSetting_Interval + ((string)param == "-" ? -step : step);
            SetScriptInterval(Math.Max(0, Math.Min(Settings.MaxScriptInterval.Value, value)));
            // Raised even when clamping leaves the value unchanged.
            ScriptIntervalChanged?.Invoke(this, _commonView.CommonSetting_Interval);
        }

        private void SetScriptInterval(int value)
        {
            _commonView.CommonSetting_Interval = value;
            // Tenths of a second shown with one decimal place, so 15 becomes "1.5秒".
            ScriptIntervalText.Text = string.Format("{0:0.0}秒", value / 10.0);
        }

        #endregion

        #region 放送開始

        private void PlayStart_Click(object sender, RoutedEventArgs e)
        {
            if (_isNowPlaying || _isScheduleON)
            {
                return;
            }
            // A local start, so withRemote is false.
            Play(_scripts.Select(row => row.ScriptPackage).ToArray(), SelectedKey(RepeatList, Constz.LAST_REPEAT_DEF), SelectedKey(IntervalList, Constz.LAST_INTERVAL_DEF), SelectedLanguages, false);
        }

        /// <summary>
        /// 一覧の順にScriptPlayInfoを作りPlayStartRequestで送る(withRemote: スケジュールアプリからの放送)
        /// </summary>
        public void Play(ScriptPackage[] packages, int repeat, int interval, string[] langs, bool withRemote)
        {
            // An empty list starts nothing and leaves PlayWithRemote untouched.
            if (packages == null || packages.Length == 0)
            {
                return;
            }
            PlayWithRemote = withRemote;
            // Each package gets a new Guid and Normal priority, and null langs become an empty
            // list.
            var spis = packages.Select(package => new ScriptPlayInfo(package._script, PlayPriority.Normal, Guid.NewGuid(), (langs ?? new string[0]).ToList())
            {
                Business = package._business,
                SourceGuid = package._sourceGuid,
                UserData = package._userData,
                Repeat = repeat,
                Interval = interval,
                ScriptIntervalMilliseconds = _commonView.CommonSetting_Interval * 100,
            }).ToArray();
            PlayStartRequest?.Invoke(this, new ScriptPlayEventArgs(spis));
        }

        #endregion
    }
}
