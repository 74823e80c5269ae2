using Plugin.PlaySource.History.Default.Touch.DataVews;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IXTERIX.Broadcasting;
using IXTERIX.Exceptions;
using IXTERIX.Extensions;
using IXTERIX.Logs;
using IXTERIX.Scripting;
using Condition = IXTERIX.Scripting.Condition;

namespace Plugin.PlaySource.History.Default.Touch
{
    /// <summary>
    /// MainControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MainControl : UserControl
    {
        #region Inner Class

        /// <summary>
        /// Evaluates a condition against a business record and reports the outcome through result.
        /// BuildText reads only the out value and ignores the returned bool.
        /// </summary>
        internal delegate bool ApplyConditionDelegate(Business business, Condition condition, out bool result);

        #endregion

        #region Fields

        /// <summary>
        /// The apply condition delegate
        /// </summary>
        private ApplyConditionDelegate _funcApplyCondition;
        /// <summary>
        /// Fills in a variable prompt's text from the business record. BuildText calls it after
        /// clearing ParamKey, RealText and Text, so nothing from an earlier call carries over.
        /// </summary>
        private Func<Business, VariablePrompt, bool> _funcConvertVariable;

        /// <summary>
        /// The script source
        /// </summary>
        private IScriptSource _scriptSource;

        /// <summary>
        /// The history view
        /// </summary>
        private ObservableCollection<HistoryItemView> _historyView = new ObservableCollection<HistoryItemView>();

        /// <summary>
        /// The lock shared with WPF for the history view
        /// </summary>
        private readonly object _historyViewLock = new object();

        /// <summary>
        /// The lock shared with WPF for the categories
        /// </summary>
        private readonly object _categoriesLock = new object();

        /// <summary>
        /// The category
        /// </summary>
        private ObservableCollection<CategoryItemView> _categories = new ObservableCollection<CategoryItemView>();

        /// <summary>
        /// The collection view history
        /// </summary>
        private CollectionViewSource _collectionViewHistory;

        /// <summary>
        /// The filter category
        /// </summary>
        private string _filterCategory;

        /// <summary>
        /// The filter keyword
        /// </summary>
        private string _filterKeyword;

        /// <summary>
        /// The work scripts
        /// </summary>
        private Dictionary<string, Script> _workScripts = new Dictionary<string, Script>();

        /// <summary>
        /// The language string cache
        /// </summary>
        private Dictionary<string, string> _langStringCache = new Dictionary<string, string>();

        /// <summary>
        /// The registerd categories
        /// </summary>
        private List<string> _registerdCategories = new List<string>();

        /// <summary>
        /// The ignore message until
        /// </summary>
        private DateTime _ignoreMessageUntil = DateTime.MinValue;

        /// <summary>
        /// True when the OS is set to raise the touch keyboard by itself, in which case a touch on
        /// the search box does not start it again.
        /// </summary>
        private bool _isAutoTabTip;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when [history selected].
        /// </summary>
        internal event EventHandler<HistoryInfo> HistorySelected;

        /// <summary>
        /// Occurs when [refresh request].
        /// </summary>
        internal event EventHandler RefreshRequest;

        /// <summary>
        /// Occurs when [visible changed].
        /// </summary>
        internal event EventHandler<bool> VisibleChanged;

        #endregion

        /// <summary>
        /// Gets or sets the today.
        /// </summary>
        /// <value>
        /// The today.
        /// </value>
        internal DateTime? Today { get; set; }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainControl"/> class.
        /// </summary>
        public MainControl()
        {
            InitializeComponent();

            // The filter is attached to this view source rather than to the ListBox, so Refresh on
            // its View reapplies the category and keyword filters.
            _collectionViewHistory = this.Resources["HistoryViewSource"] as CollectionViewSource;
            _collectionViewHistory.Source = _historyView;
            // Lets AddHistory add items from a thread other than the UI thread; ReplyHistorys
            // handling calls it directly from the remote-command callback.
            BindingOperations.EnableCollectionSynchronization(_historyView, _historyViewLock);

            //初期値をセット
            this.CategoryList.DataContext = _categories;
            // Categories are also added inside AddHistory, which may run off the UI thread, so
            // this list needs the same synchronization.
            BindingOperations.EnableCollectionSynchronization(_categories, _categoriesLock);
            // A null Value means "no category filter", so this entry shows every group. It must
            // stay at index 0 because Initialize selects index 0.
            _categories.Add(new CategoryItemView("すべて", null));

            _collectionViewHistory.Filter += CollectionViewHistory_Filter;
            this.IsVisibleChanged += MainControl_IsVisibleChanged;
            this.HistoryListbox.SelectionChanged += HistoryListbox_SelectionChanged;
            this.CloseButton.Click += CloseButton_Click;
            this.RefreshButton.Click += RefreshButton_Click;
            this.SearchButton.Click += SearchButton_Click;
            this.SearchTextbox.KeyDown += SearchTextbox_KeyDown;
            this.CategoryList.SelectionChanged += CategoryList_SelectionChanged;
            this.DateSelector.SelectedDateChanged += DateSelector_SelectedDateChanged;
            this.DateSelector.CalendarClosed += DateSelector_CalendarClosed;
            this.SearchTextbox.TouchDown += SearchTextbox_TouchDown;

            ((Storyboard)this.FindResource("OpenGridAnimation")).Completed += OnGridOpened;

            // Read once at construction, so a later change to the keyboard setting takes effect
            // only for a new control.
            this._isAutoTabTip = GetAutoTabTipInRegistory();
        }

        /// <summary>
        /// Any missing key, non-integer value or registry access failure counts as "not
        /// auto-invoked", which makes the search box open the keyboard itself.
        /// </summary>
        private bool GetAutoTabTipInRegistory()
        {
            try
            {
                var value = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\TabletTip\1.7", "EnableDesktopModeAutoInvoke", null);
                if (value != null && value is int)
                {
                    return (int)value == 1;
                }
            }
            catch
            {
            }
            return false;
        }

        private void OnGridOpened(object sender, EventArgs e)
        {
            // Once the side panel becomes visible, the selected entry is scrolled back into view
            // because the list column narrows.
            if (HistoryListbox.SelectedItem == null) return;

            HistoryListbox.ScrollIntoView(HistoryListbox.SelectedItem);
        }

        #endregion

        /// <summary>
        /// Closes the popup.
        /// </summary>
        internal void ClosePopup()
        {
            this.CategoryList.IsDropDownOpen = false;
            this.DateSelector.IsDropDownOpen = false;
        }

        /// <summary>
        /// Can be called from the clock thread, so the work is marshalled to the UI thread before
        /// the DatePicker is touched.
        /// </summary>
        internal void ResetDateSelectorSelectableRange(DateTime today)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Invoke is synchronous: Today is set before the caller's ClockTick returns.
                this.Dispatcher.Invoke(new Action(() => ResetDateSelectorSelectableRange(today)));
                return;
            }

            // The picker can show whole months, but only the past year is selectable. For today =
            // 2024-03-15: min = 2023-03-15, display runs 2023-03-01..2024-03-31, and
            // 2023-03-01..03-14 and 2024-03-16..03-31 are blacked out.
            var min = today.AddYears(-1);
            var max = today;

            //指定可能範囲を指定
            var minDate = min.AddDays(1 - min.Day);
            // Back to day 0 of this month (last day of the previous one), then forward by this
            // month's length, which gives the last day of this month.
            var maxDate = max.AddDays(-max.Day).AddDays(DateTime.DaysInMonth(max.Year, max.Month));
            this.DateSelector.DisplayDateStart = minDate;
            this.DateSelector.DisplayDateEnd = maxDate;

            //ブラックアウトの設定
            this.DateSelector.BlackoutDates.Clear();
            // When min is the 1st, this range ends before it starts; CalendarDateRange swaps the
            // ends, so day 1 of that month is also blacked out.
            var firstRange = new CalendarDateRange(minDate, min.AddDays(-1));
            var endRange = new CalendarDateRange(max.AddDays(1), maxDate);
            this.DateSelector.BlackoutDates.Add(firstRange);
            this.DateSelector.BlackoutDates.Add(endRange);

            //表示日を設定
            Today = today;
        }

        /// <summary>
        /// Searches the by keyword.
        /// </summary>
        private void SearchByKeyword()
        {
            //キーワードを取得し絞り込み実行
            if (string.IsNullOrEmpty(this.SearchTextbox.Text))
            {
                // An empty box clears the filter. A box holding only spaces trims to "" and then
                // matches every entry, because Contains("") is true.
                _filterKeyword = null;
            }
            else
            {
                _filterKeyword = this.SearchTextbox.Text.Trim();
            }

            _collectionViewHistory.View.Refresh();
            MoveToDate();
        }

        /// <summary>
        /// Collections the view history filter.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FilterEventArgs"/> instance containing the event data.</param>
        private void CollectionViewHistory_Filter(object sender, FilterEventArgs e)
        {
            // Items are assumed to be HistoryItemView; anything else would throw here.
            HistoryItemView data = e.Item as HistoryItemView;

            // Comparison is exact and case-sensitive against the group string stored in
            // AddHistory, including the "-" placeholder.
            if (_filterCategory != null && _filterCategory != data.Category)
            {
                e.Accepted = false;
                return;
            }

            // An entry is rejected only when both Title and Text are non-null and neither contains
            // the keyword. An entry with a null Title or null Text always passes.
            if (_filterKeyword != null &&
                ((data.Title != null && !data.Title.Contains(_filterKeyword)) &&
                (data.Text != null && !data.Text.Contains(_filterKeyword))))
            {
                e.Accepted = false;
                return;
            }

            // e.Accepted defaults to true, so returning here keeps the item.
            return;
        }

        /// <summary>
        /// Handles the CalendarClosed event of the DateSelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        void DateSelector_CalendarClosed(object sender, RoutedEventArgs e)
        {
            MoveToDate();
        }

        /// <summary>
        /// Handles the SelectedDateChanged event of the DateSelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void DateSelector_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            MoveToDate();
        }

        /// <summary>
        /// Moves to date.
        /// </summary>
        private void MoveToDate()
        {
            // Calendar close and date change both fire for one pick. A second call within 100 ms
            // of the last one is swallowed and resets the guard, so only the first scroll takes
            // effect.
            var ms = _ignoreMessageUntil.Subtract(DateTime.Now).TotalMilliseconds;
            // With an empty list there is nothing to scroll to, and indexing Items below would
            // fail.
            if ((ms > 0 && ms < 100) || this.HistoryListbox.Items.Count == 0)
            {
                _ignoreMessageUntil = DateTime.MinValue;
                return;
            }

            _ignoreMessageUntil = DateTime.Now.AddMilliseconds(100);

            //日付を取得
            var data = this.DateSelector.SelectedDate ?? DateTime.Today;

            //一番古い日付から順番に比較
            var nextDay = data.AddDays(1);
            // The loop relies on items running newest first. It finds the first entry dated before
            // the day after the selected date, which is the newest entry on or before that date.
            // If none is found, it falls back to the oldest entry.
            int index = HistoryListbox.Items.Count - 1;
            for (int i = 0; i < HistoryListbox.Items.Count; i++)
            {
                var item = HistoryListbox.Items[i] as HistoryItemView;
                if (item.Date < nextDay)
                {
                    index = i;
                    break;
                }
            }

            //一番最後を表示
            if (VisualTreeHelper.GetChildrenCount(this.HistoryListbox) > 0)
            {
                ((ScrollViewer)((Border)VisualTreeHelper.GetChild(this.HistoryListbox, 0)).Child).ScrollToBottom();
                // Scrolling to the bottom first makes ScrollIntoView bring the target in from
                // below, so it lands at the top of the viewport.
                HistoryListbox.ScrollIntoView(HistoryListbox.Items[Math.Min(index, HistoryListbox.Items.Count - 1)]);
            }

            // The window restarts after scrolling, because the second event may arrive while the
            // scroll is still being processed.
            _ignoreMessageUntil = DateTime.Now.AddMilliseconds(100);
        }

        /// <summary>
        /// Handles the SelectionChanged event of the CategoryList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void CategoryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selection is cleared, the filter is dropped but the view is not refreshed;
            // the next refresh applies it.
            if (e.AddedItems.Count < 1)
            {
                _filterCategory = null;
                return;
            }

            // Setting CategoryList.SelectedIndex in Initialize raises this event and applies the
            // "all" filter.
            _filterCategory = (e.AddedItems[0] as CategoryItemView).Value;
            _collectionViewHistory.View.Refresh();
            MoveToDate();
        }

        /// <summary>
        /// Handles the Click event of the RefreshButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the IsVisibleChanged event of the MainControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void MainControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                VisibleChanged?.Invoke(this, true);

                if (this.HistoryListbox.SelectedItem != null)
                {
                    // ショートカットメニューから起動した場合に、グリッドが開かず、選択したものが消える事象の回避。
                    // 再描画に紐づけたセッティングを、強制的に再構築する。
                    var selectedItem = this.HistoryListbox.SelectedItem as HistoryItemView;
                    // The selection is raised again so the play manager is rebuilt on reappearing;
                    // otherwise the side panel stays closed and the selection is lost.
                    this.HistorySelected?.Invoke(this, selectedItem.History);
                }

                // Set before the refresh request so the reply that follows scrolls to the selected
                // date once it has been added.
                _nextMoveToDate = true;
                RefreshRequest?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                CloseKeyboard();
            }
        }
        private bool _nextMoveToDate = false;

        /// <summary>
        /// Handles the Click event of the CloseButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection raises no HistorySelected event, because the handler reacts
            // only to added items.
            this.HistoryListbox.SelectedItem = null;
        }

        /// <summary>
        /// Handles the SelectionChanged event of the HistoryListbox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void HistoryListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 選択があればプレイマネージャーを置く右側を開き、選択が外れたら閉じる
            VisualStateManager.GoToElementState((FrameworkElement)this.Content, this.HistoryListbox.SelectedItem != null ? "OpenGrid" : "CloseGrid", true);
            if (e.AddedItems.Count > 0)
            {
                HistorySelected?.Invoke(this, (e.AddedItems[0] as HistoryItemView).History);
            }
        }

        /// <summary>
        /// Initializes the specified script source.
        /// </summary>
        /// <param name="scriptSource">The script source.</param>
        /// <param name="funcApplyCondition">The function apply condition.</param>
        /// <param name="funcConvertVariable">The function convert variable.</param>
        internal void Initialize(IScriptSource scriptSource, ApplyConditionDelegate funcApplyCondition, Func<Business, VariablePrompt, bool> funcConvertVariable)
        {
            _scriptSource = scriptSource;
            _funcApplyCondition = funcApplyCondition;
            _funcConvertVariable = funcConvertVariable;
            this.CategoryList.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds the history.
        /// </summary>
        /// <param name="histories">The histories.</param>
        internal void AddHistory(List<HistoryInfo> histories)
        {
            // A null reply (for example JSON "null") adds nothing, and any pending date move stays
            // queued.
            if (histories == null) return;

            foreach (var history in histories)
            {
                try
                {
                    //スクリプトの取得
                    Script sc;
                    // Scripts are cached by key as deep copies, because BuildText writes into
                    // VariablePrompt fields and must not alter the host's script. A key whose
                    // script is missing is retried on every reply.
                    if (!_workScripts.ContainsKey(history.ScriptKey))
                    {
                        var workScript = _scriptSource.Get(history.ScriptKey);
                        if (workScript is null) continue;
                        _workScripts.Add(history.ScriptKey, workScript.DeepCopy());
                    }
                    sc = _workScripts[history.ScriptKey];

                    var view = new HistoryItemView(history);
                    view.Date = history.Date;
                    // Text formats follow the current culture, for example 2024/3/05 and 9:07.
                    view.DateString = history.Date.ToString("yyyy/M/dd");
                    view.TimeString = history.Date.ToString("H:mm");
                    view.Title = sc.Title;

                    //サマリの作成
                    var sb = new StringBuilder();
                    foreach (TreeBase item in sc.EnumFilterByPrimaryLanguage())
                    {
                        BuildText(item, history.Business, sb);
                    }
                    view.Text = sb.ToString();

                    // カテゴリ/グループ
                    string category = null;
                    if (history.UserData != null && history.UserData.ContainsKey("Group"))
                    {
                        category = history.UserData["Group"];
                    }
                    // Entries without a group are gathered under "-", so they stay selectable
                    // through the category filter.
                    if (string.IsNullOrEmpty(category))
                    {
                        category = "-";
                    }
                    // Tracks which groups already have a CategoryItemView, so each group appears
                    // once in the drop-down, in order of first appearance.
                    if (!_registerdCategories.Contains(category))
                    {
                        var ci = new CategoryItemView(category);
                        lock (_categoriesLock)
                        {
                            _categories.Add(ci);
                        }
                        _registerdCategories.Add(category);
                    }
                    view.Category = category;

                    view.RepeatAndIntervalString = FormatRepeatAndInterval(history.Repeat, history.Interval);

                    view.Languages = FormatLanguage(history);

                    lock (_historyViewLock)
                    {
                        _historyView.Add(view);
                    }
                }
                catch (Exception ex)
                {
                    // The failure is wrapped in a HistoryException only so it is logged in that
                    // form. One bad entry is skipped and the rest of the batch continues.
                    try
                    {
                        throw new HistoryException(LogLevel.Error, 1003200, "履歴項目の表示に失敗しました。", history, ex);
                    }
                    catch (BaseException ex1)
                    {
                        Log.WriteException(ex1);
                    }
                }
            }

            if (_nextMoveToDate)
            {
                // Runs on the UI thread because MoveToDate reads the ListBox and its visual tree.
                this.Dispatcher.Invoke(new Action(() => this.MoveToDate()));
                // The flag is cleared only after a reply that has been added, so each visibility
                // change causes one move.
                _nextMoveToDate = false;
            }
        }

        /// <summary>
        /// Formats the repeat and interval.
        /// </summary>
        /// <param name="repeat">The repeat.</param>
        /// <param name="interval">The interval.</param>
        /// <returns></returns>
        private string FormatRepeatAndInterval(int repeat, int interval)
        {
            //4回/なし
            var sb = new StringBuilder();

            // -1 means endless (∞), 1 means no repeat (なし), and any other count is shown as N回.
            // For example, repeat 4 with interval 0 gives "4回/なし", and repeat -1 with interval 30
            // gives "∞/30秒".
            switch (repeat)
            {
                default:
                    sb.AppendFormat("{0}回", repeat);
                    break;
                case -1:
                    sb.Append("∞");
                    break;
                case 1:
                    sb.Append("なし");
                    break;
            }

            sb.Append("/");

            if (interval == 0)
            {
                sb.Append("なし");
            }
            else
            {
                sb.AppendFormat("{0}秒", interval);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Formats the language.
        /// </summary>
        /// <param name="hi">The hi.</param>
        /// <returns></returns>
        private string FormatLanguage(HistoryInfo hi)
        {
            // Codes are kept in order of first appearance across all play results, without
            // duplicates. Codes with no entry in Settings.Languages are left out, so the text can
            // be empty.
            var codes = new List<string>();
            var unsorted = new List<string>();

            //再生結果から言語コードのリストを作る
            foreach (PlayResult item in hi.History)
            {
                if (item.Languages != null)
                {
                    foreach (var lang in item.Languages)
                    {
                        if (!codes.Contains(lang))
                        {
                            codes.Add(lang);
                        }
                    }
                }
            }

            foreach (var code in codes)
            {
                //言語IDを言語文字列に変換
                if (!_langStringCache.ContainsKey(code))
                {
                    if (Settings.Languages.Value.ContainsKey(code))
                    {
                        _langStringCache.Add(code, Settings.Languages.Value[code]);
                    }
                }
                if (_langStringCache.ContainsKey(code))
                {
                    unsorted.Add(_langStringCache[code]);
                }
            }

            return string.Join("/", unsorted);
        }

        /// <summary>
        /// Builds the text.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="business">The business.</param>
        /// <param name="sb">The sb.</param>
        private void BuildText(TreeBase item, Business business, StringBuilder sb)
        {
            // Walks the script tree in order. Containers recurse, conditional branches are
            // included only when the condition holds for this history's business, and leaves
            // append their text with no separator.
            if (item is LanguageSet)
            {
                foreach (var sub in (item as LanguageSet).SubItems)
                {
                    BuildText(sub, business, sb);
                }
            }
            else if (item is Block)
            {
                foreach (var sub in (item as Block).SubItems)
                {
                    BuildText(sub, business, sb);
                }
            }
            else if (item is Condition)
            {
                var c =item as Condition;
                this._funcApplyCondition(business, c, out var res);
                if (res)
                {
                    foreach (var sub in (item as Condition).SubItems)
                    {
                        BuildText(sub, business, sb);
                    }
                }
            }
            else if (item is Prompt)
            {
                var prompt = item as Prompt;
                sb.Append(prompt.ToString());
            }
            else if (item is Tts)
            {
                var tts = item as Tts;
                sb.Append(tts.ToString());
            }
            else if (item is VariablePrompt)
            {
                var val = item as VariablePrompt;
                // Clears the values from the previous history's conversion, because the same
                // cached script is reused for every entry with this key.
                val.ParamKey = null;
                val.RealText = null;
                val.Text = "";
                _funcConvertVariable(business, val);
                sb.Append(val.ToString());
            }
        }

        private void SearchTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The keyboard is closed before filtering so it does not cover the scrolled list.
                CloseKeyboard();
                SearchByKeyword();
            }
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            SearchByKeyword();
        }

        private void SearchTextbox_TouchDown(object sender, TouchEventArgs e)
        {
            if (!this._isAutoTabTip)
            {
                OpenKeyboard();
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_CLOSE = 0xF060;

        private static void OpenKeyboard()
        {
            try
            {
                // The path is lowercased and " (x86)" is removed so that a 32-bit process on 64-bit
                // Windows starts the keyboard from the 64-bit Common Files folder. Start failures
                // are ignored.
                Process.Start(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles).ToLower().Replace(" (x86)", ""),
                        @"microsoft shared\ink\tabtip.exe")
                );
            }
            catch
            {
            }
        }

        private static void CloseKeyboard()
        {
            // Finds the touch keyboard window by its class and closes it with a system close
            // command. If no keyboard is open, nothing happens.
            IntPtr tipWindow = FindWindow("IPTip_Main_Window", "");
            if (tipWindow != IntPtr.Zero)
            {
                SendMessage(tipWindow, WM_SYSCOMMAND, SC_CLOSE, 0);
            }
        }
    }
}
