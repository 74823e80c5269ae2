/*
 * Drives the schedule event editor. Clear or SetCopyEvent fills the screen; picking a category and
 * then a script asks the host for that script and its variable values; SetScript then rebuilds the
 * language list and adds one input per Japanese variable prompt. The input handlers keep _script
 * and _business current and write entered values into _business.Data. AttentionMessage checks that
 * data, and the save command packs script, computed start time, business, language codes and
 * repeat settings into EditSaved. SetScript must run before any variable handler fires, because
 * they dereference _script and _business.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Broadcasting;
using IXTERIX.Plugin;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using IXTERIX.Wpf.Controls;
using Plugin.SchedulePlay.AimDefault.Touch.DataViews;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// スケジュールイベント編集画面。放送内容・開始時刻・可変部・言語・繰り返しを選び、
    /// 保存時に [Script, 開始時刻, Business, 言語コード配列, {繰り返し回数, 間隔}] を EditSaved で通知する。
    /// </summary>
    public partial class ScheduleEventEditUserControl : UserControl
    {
        private ITouchPluginHost _host;
        private Func<Dictionary<string, List<Script>>> _scriptList;
        private Dictionary<string, string> _langlist;
        private Script _script;
        private Business _business;
        /// <summary>
        /// Time of day as "H:m:s" text, split on ':' at save; null means none was picked, and
        /// saving then uses midnight.
        /// </summary>
        private string _startTime;
        /// <summary>
        /// 日替わり時刻。これより前の開始時刻は翌日の放送として扱う。
        /// </summary>
        public DateTime _offset;

        internal event EventHandler<ArrayList> EditSaved;
        /// <summary>
        /// Raised only by the close command; the master editor subclass hooks it.
        /// </summary>
        internal event EventHandler Closed;

        public ScheduleEventEditUserControl(ITouchPluginHost host, Func<Dictionary<string, List<Script>>> scriptList, Dictionary<string, string> langlist)
        {
            InitializeComponent();
            _host = host;
            _scriptList = scriptList;
            _langlist = langlist;
            // The lists are bound once here; Clear and SetCopyEvent only change the selection.
            RepeatListbox.ItemsSource = Settings.RepeatsList;
            IntervalListbox.ItemsSource = Settings.IntervalsList;
        }

        /// <summary>
        /// 入稿もれ（放送内容・言語・可変部の未入力）の内容。もれが無ければ空文字。
        /// </summary>
        public string AttentionMessage
        {
            get
            {
                if (_script == null)
                    return "放送内容が選択されていません";
                if (LanguageListbox.SelectedItems.Count == 0)
                    return "言語が選択されていません";
                // A variable counts as blank if its key is missing, its value is null or its
                // string form is empty. For example, if Data holds a="x" and b="" and the prompts
                // are a, b and c, then blanks is [b, c], both named in prompt order.
                var blanks = Variables().Where(vp => !_business.Data.ContainsKey(vp.Key) || _business.Data[vp.Key] == null || _business.Data[vp.Key].ToString() == "")
                    .Select(vp => vp.Key).ToArray();
                if (blanks.Length > 0)
                    return string.Format("可変部「{0}」が入力されていません", string.Join("、", blanks));
                return string.Empty;
            }
        }

        /// <summary>
        /// 新規入力の状態に戻す
        /// </summary>
        public void Clear()
        {
            // Dropping the script first makes AttentionMessage report no script until one is
            // picked again.
            _script = null;
            _business = null;
            _startTime = null;
            var scripts = _scriptList();
            // Each category name has surrounding underscores trimmed for display and carries its
            // whole script list as Title, which the category handler expands into script items; a
            // null dictionary leaves the list empty.
            CategoryListbox.ItemsSource = scripts == null ? null : scripts.Select(kv => new ScriptSelectView { Category = kv.Key.Trim('_'), Title = kv.Value }).ToList();
            ScriptListbox.ItemsSource = null;
            LanguageListbox.ItemsSource = null;
            VariablePanel.Children.Clear();
            // These defaults of one repeat and zero interval match the fallbacks used at save.
            RepeatListbox.SelectedValue = 1;
            IntervalListbox.SelectedValue = 0;
            // A fresh picker with no initial time; its callback writes each picked time into
            // _startTime.
            StartTimeHolder.Content = new StartTimeUserControl(time => _startTime = time, null);
        }

        /// <summary>
        /// 編集モード（"manual"：手動予約、""：運用中、"master"：マスタ新規、"masterDoEdit"：マスタ編集、null：解除）
        /// </summary>
        public void ModeStatus(string mode)
        {
            switch (mode)
            {
                case "manual": ModeText.Text = "手動予約"; break;
                case "": ModeText.Text = "運用中スケジュール編集"; break;
                case "master": ModeText.Text = "マスタースケジュール新規"; break;
                case "masterDoEdit": ModeText.Text = "マスタースケジュール編集"; break;
                // Any other value, including null, blanks the label.
                default: ModeText.Text = string.Empty; break;
            }
        }

        /// <summary>
        /// 既存イベント（コピー）の内容を画面に設定する
        /// </summary>
        public void SetCopyEvent(ScheduleInfoView e, string offset)
        {
            DateTime dt;
            // An unparsable offset keeps the previous _offset. On first use that is the default
            // DateTime, whose time of day is midnight, so no start is ever moved to the next day.
            if (DateTime.TryParse(offset, out dt))
                _offset = dt;
            // Only the time of day is copied; save rebuilds the date from today. The invariant
            // 24-hour format keeps the text splittable on ':'.
            _startTime = e.StartDate.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            StartTimeHolder.Content = new StartTimeUserControl(time => _startTime = time, _startTime);
            RepeatListbox.SelectedValue = e.Repeat;
            IntervalListbox.SelectedValue = e.TimeSpan;
            // Without script data, only the time and repeat settings are copied.
            if (e.ScriptData != null)
            {
                // A missing business is replaced by a new one keyed Constz.BUSINESSES_KEY, so the
                // variable inputs have a Business to write into.
                SetScript(e.ScriptData, e.BusinessData ?? new Business { Key = Constz.BUSINESSES_KEY });
                // SetScript has just rebuilt the language items from the script, so only languages
                // that both the script offers and the copied event listed get selected.
                foreach (var lang in LanguageListbox.Items.Cast<KeyValuePair<string, string>>().Where(l => e.LangList != null && e.LangList.Contains(l.Key)).ToList())
                    LanguageListbox.SelectedItems.Add(lang);
            }
        }

        public void CommandBinding_SaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // "13:05:00" gives 13 h 5 m 0 s. Each part must parse as an int and there must be at
            // least three parts, or this throws.
            var hms = (_startTime ?? "0:0:0").Split(':').Select(int.Parse).ToArray();
            var time = new TimeSpan(hms[0], hms[1], hms[2]);
            DateTime start = DateTime.Today + time;
            // With _offset at 04:00, a start of 02:30 becomes tomorrow at 02:30, while 04:00 and
            // 05:00 stay today.
            if (time < _offset.TimeOfDay)
                start = start.AddDays(1);
            var selected = LanguageListbox.SelectedItems.Cast<KeyValuePair<string, string>>().Select(l => l.Key).ToList();
            // Codes come out in _langlist key order, not in selection order.
            string[] langs = _langlist.Keys.Where(selected.Contains).ToArray();
            // A missing or non-int selection falls back to one repeat and zero interval.
            var repeat = RepeatListbox.SelectedValue is int ? (int)RepeatListbox.SelectedValue : 1;
            var interval = IntervalListbox.SelectedValue is int ? (int)IntervalListbox.SelectedValue : 0;
            // The args are in this order: script, start, business, language codes, then [repeat,
            // interval]. Nothing is raised when no handler is attached.
            EditSaved?.Invoke(this, new ArrayList { _script, start, _business, langs, new List<int> { repeat, interval } });
        }

        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private void CategoryListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var category = CategoryListbox.SelectedItem as ScriptSelectView;
            // Choosing a category only replaces the script items; _script and the variable inputs
            // stay as they were until a script is picked.
            ScriptListbox.ItemsSource = category == null ? null : category.Title.Select(script => new ScriptSelectView(script)).ToList();
        }

        private void ScriptListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = ScriptListbox.SelectedItem as ScriptSelectView;
            if (item != null)
            {
                // スクリプトと可変部の初期値はホストから取り直す
                _host.GetScript(item.Script.Key, (script, business) => Dispatcher.Invoke(() => SetScript(script, business)));
            }
        }

        private IEnumerable<VariablePrompt> Variables()
        {
            // Only Japanese prompts with a key count, and a repeated key yields its first prompt.
            // For example, two "ja" prompts keyed num plus an "en" one give a single entry.
            // _script must not be null.
            return _script.EnumDescendants().OfType<VariablePrompt>().Where(vp => vp.Language == "ja" && vp.Key != null)
                .GroupBy(vp => vp.Key).Select(g => g.First());
        }

        private void SetScript(Script script, Business business)
        {
            _script = script;
            _business = business;
            var languages = script.GetLanguages();
            // Offers the intersection of _langlist and the script's languages, in _langlist order;
            // replacing the items also drops earlier selections.
            LanguageListbox.ItemsSource = _langlist.Where(l => languages.Contains(l.Key)).ToList();
            // Clearing first removes the inputs of the previous script before the new ones are
            // added.
            VariablePanel.Children.Clear();
            foreach (var vp in Variables())
            {
                VariablePanel.Children.Add(new Label { Content = vp.Key });
                // Lowercasing lets "Time" or "NUMERIC" match; a null hint becomes empty and falls
                // through to buttons.
                string hint = (vp.Hint ?? string.Empty).ToLower();
                if (hint == "time")
                {
                    VariablePanel.Children.Add(new TimeVariableUserControl(TimeVariable_IsPressedChanged, _business, vp.Key));
                }
                else if (hint == "numeric")
                {
                    int digit;
                    // The digit count must be 1 to 4; "7", "" or non-numbers become 3.
                    if (!int.TryParse(vp.Digit, out digit) || digit < 1 || digit > 4)
                        digit = 3;
                    dynamic value;
                    _business.Data.TryGetValue(vp.Key, out value);
                    // A stored string value wins over the prompt's own text. A missing key or a
                    // non-string value, such as a DateTime, falls back to vp.Text.
                    VariablePanel.Children.Add(new NumericVariableUserControl(NumericVariable_IsPressedChanged, digit, value as string ?? vp.Text, vp.Key));
                }
                else
                {
                    VariablePanel.Children.Add(CreateVariableButtons(vp.Key));
                }
            }
        }

        /// <summary>
        /// 選択式の可変部：ホストの変数一覧をボタンで並べる
        /// </summary>
        private UIElement CreateVariableButtons(string key)
        {
            // The panel is returned empty at once and fills when the host's callback runs; a null
            // value list leaves it empty.
            var panel = new WrapPanel();
            var buttons = new List<ColorSelectableButton>();
            _host.GetVariables(_script, key, _business, (vlist, selection) =>
            {
                if (vlist == null)
                    return;
                foreach (var param in vlist)
                {
                    var button = new ColorSelectableButton
                    {
                        Style = FindResource("ScheduleScriptEditVariableButtonStyle") as Style,
                        Margin = new Thickness(0, 5, 5, 0),
                        Content = param["text"],
                        Tag = param["key"],
                        IsSelected = param["key"] == selection
                    };
                    button.IsPressedChanged += (sender, e) =>
                    {
                        // The buttons list is local to this call, so pressing clears only the
                        // other buttons of the same variable; buttons added later are still
                        // covered because the list is captured.
                        buttons.Where(b => b != button).ToList().ForEach(b => b.IsSelected = false);
                        _host.SelectVariable(_script, key, (string)button.Tag, _business, (sc, biz) =>
                        {
                            _script = sc;
                            _business = biz;
                        });
                        // The displayed text, not the key, is stored, and it is written after
                        // SelectVariable returns, into whichever Business _business holds then.
                        _business.Data[key] = (string)button.Content;
                    };
                    buttons.Add(button);
                    panel.Children.Add(button);
                }
            });
            return panel;
        }

        private void TimeVariable_IsPressedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Tag must be a string pair of variable key and time text. The text is parsed in the
            // current culture, so "08:30" gives today at 08:30, and unparsable text throws.
            var tag = (KeyValuePair<string, string>)((FrameworkElement)sender).Tag;
            DateTime dt = DateTime.Parse(tag.Value);
            _host.ModifyTime(_script, tag.Key, dt, _business, (sc, biz) =>
            {
                _script = sc;
                _business = biz;
            });
            // Stores the DateTime itself, whose non-empty string form satisfies AttentionMessage.
            _business.Data[tag.Key] = dt;
        }

        private void NumericVariable_IsPressedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Tag carries key strings and the entered number; only the first key is used.
            var tag = (KeyValuePair<string[], int>)((FrameworkElement)sender).Tag;
            string key = tag.Key[0];
            string value = tag.Value.ToString();
            _business.Data[key] = value;
            // Updates every prompt with that key in any language, whereas Variables only considers
            // Japanese prompts.
            foreach (var vp in _script.EnumDescendants().OfType<VariablePrompt>().Where(vp => vp.Key == key))
            {
                vp.Text = value;
                vp.RealText = value;
            }
        }
    }
}
