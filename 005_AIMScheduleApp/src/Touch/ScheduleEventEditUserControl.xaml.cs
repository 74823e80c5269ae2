/*
 * Runs the touch screen that creates or edits one master schedule event. The owner builds it with
 * callbacks, the script catalogue and the remote play agent. It then passes the schedule list
 * through SelectMasterScheduleValue, sets the mode through ModeStatus and, when editing, loads the
 * event through FromMasterEditEvent. Choosing a script fetches it from the agent, and SetScript
 * builds the language list and one input per variable. The inputs update the shared _script and
 * _business fields, which Save reads to build the event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Broadcasting;
using IXTERIX.Extensions;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using IXTERIX.Wpf.Controls;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// マスタースケジュールのイベント編集画面。放送内容・開始時刻・可変部・言語・繰り返しを選び、
    /// 保存したイベントを編集中のマスタースケジュールに加えて（編集なら置き換えて）呼び出し元へ返す。
    /// </summary>
    public partial class ScheduleEventEditUserControl : UserControl
    {
        /// <summary>
        /// スクリプト一覧の項目が持つスクリプトと業務データ
        /// </summary>
        public class ScriptPackage
        {
            public Script _script;
            public Business _business;

            public ScriptPackage(Script script, Business business)
            {
                _script = script;
                _business = business;
            }
        }

        /// <summary>
        /// On the close command it receives true, the save handler and the current missing-input
        /// message; the owner decides what to do with them.
        /// </summary>
        private Action<bool, Action<object, ExecutedRoutedEventArgs>, string> _closeConfirm;
        private Action<object, string, ObservableCollection<ScheduleInfoView>> _saved;
        private ListBox _eventList;
        private Dictionary<string, int> _columns;
        private IRemotePlayAgent _iRemote;
        /// <summary>
        /// Only its hour and minute, formatted HH:mm, go into the saved event.
        /// </summary>
        private DateTime _offset;
        private ObservableCollection<ScheduleInfoView> _schedule;
        private ScheduleInfoView _editEvent;
        private string _mode;
        /// <summary>
        /// Replaced by SetScript and by agent callbacks after a variable changes; Save dereferences
        /// _script and _business, so a script must be chosen first.
        /// </summary>
        private Script _script;
        private Business _business;
        /// <summary>
        /// H:m:s text from the time picker; null until a time is picked or an event is loaded.
        /// </summary>
        private string _startTime;

        public ScheduleEventEditUserControl(Action<bool, Action<object, ExecutedRoutedEventArgs>, string> closeConfirm,
            Action<object, string, ObservableCollection<ScheduleInfoView>> saved,
            Dictionary<string, List<Script>> scriptList, ListBox eventList, Dictionary<string, int> columns, IRemotePlayAgent iRemote, DateTime offset)
        {
            InitializeComponent();
            _closeConfirm = closeConfirm;
            _saved = saved;
            _eventList = eventList;
            _columns = columns;
            _iRemote = iRemote;
            _offset = offset;
            CategoryListbox.ItemsSource = scriptList;
            RepeatListbox.ItemsSource = Settings.Repeats;
            IntervalListbox.ItemsSource = Settings.Intervals;
            // These defaults match the fallbacks Save uses when nothing is selected.
            RepeatListbox.SelectedValue = 1;
            IntervalListbox.SelectedValue = 0;
            // The picker starts with no time, and its callback keeps _startTime current.
            StartTimeHolder.Content = new StartTimeUserControl(time => _startTime = time, null);
        }

        /// <summary>
        /// 入力もれ（放送内容・言語）の内容。もれが無ければ空文字。
        /// </summary>
        public string AttentionMessage
        {
            get
            {
                // The script is checked before languages, so a screen missing both reports only
                // the script.
                if (_script == null)
                    return "放送内容が選択されていません";
                if (LanguageListbox.SelectedItems.Count == 0)
                    return "言語が選択されていません";
                return string.Empty;
            }
        }

        public void SelectMasterScheduleValue(ObservableCollection<ScheduleInfoView> schedule)
        {
            _schedule = schedule;
        }

        /// <summary>
        /// 編集モード（"masterDoEdit"：選んだイベントの変更、それ以外：新規・コピー）
        /// </summary>
        public void ModeStatus(string mode)
        {
            _mode = mode;
            ModeText.Text = mode == "masterDoEdit" ? "マスタースケジュール編集" : "マスタースケジュール新規";
        }

        /// <summary>
        /// 既存イベントの内容を画面に設定する
        /// </summary>
        public void FromMasterEditEvent(ScheduleInfoView e)
        {
            if (e == null)
                return;
            _editEvent = e;
            // H:m:s leaves the parts unpadded, e.g. 7:05:00 becomes "7:5:0", the same shape as
            // Save's "0:0:0" fallback.
            _startTime = e.StartDate.ToString("H:m:s", CultureInfo.InvariantCulture);
            StartTimeHolder.Content = new StartTimeUserControl(time => _startTime = time, _startTime);
            RepeatListbox.SelectedValue = e.Repeat;
            IntervalListbox.SelectedValue = e.TimeSpan;
            if (e.ScriptData != null)
            {
                // The business falls back from BusinessData to FixedBusiness, then to a new
                // business keyed "Traffic", and both values go through DeepCopy first.
                SetScript(e.ScriptData.DeepCopy(), (e.BusinessData ?? e.FixedBusiness ?? new Business { Key = "Traffic" }).DeepCopy());
                // Must follow SetScript, which replaces the language items; only languages both
                // offered by the script and listed in LangList get selected.
                foreach (var lang in LanguageListbox.Items.Cast<KeyValuePair<string, string>>().Where(l => e.LangList != null && e.LangList.Contains(l.Key)).ToList())
                    LanguageListbox.SelectedItems.Add(lang);
            }
        }

        private void CommandBinding_SaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string[] langs = LanguageListbox.SelectedItems.Cast<KeyValuePair<string, string>>().Select(l => l.Key).ToArray();
            // A non-int value, such as null when nothing is chosen, falls back to repeat 1 and
            // interval 0.
            int repeat = RepeatListbox.SelectedValue is int ? (int)RepeatListbox.SelectedValue : 1;
            int interval = IntervalListbox.SelectedValue is int ? (int)IntervalListbox.SelectedValue : 0;
            var saved = MainWindow.CreateScheduleEvent(_offset.ToString("HH:mm", CultureInfo.InvariantCulture), _startTime ?? "0:0:0",
                _script, langs, _script.Key, _business.DeepCopy(), false, repeat, interval, _business);
            // The event is replaced in place only in edit mode while the original is still in the
            // list. In any other case, including an edited event that has since been removed, the
            // new event is appended.
            if (_mode == "masterDoEdit" && _editEvent != null && _schedule.Contains(_editEvent))
                _schedule[_schedule.IndexOf(_editEvent)] = saved;
            else
                _schedule.Add(saved);
            // The owner is notified after the list changes, and then the new event is selected in
            // the owner's list if one was given.
            _saved(this, _mode, _schedule);
            if (_eventList != null)
                _eventList.SelectedItem = saved;
        }

        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The owner receives the save handler itself, so it can save on close.
            _closeConfirm(true, CommandBinding_SaveExecuted, AttentionMessage);
        }

        private void CategoryListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var category = CategoryListbox.SelectedItem as KeyValuePair<string, List<Script>>?;
            // Each script in the chosen category becomes one list item; its package carries no
            // business, because that arrives later from the agent.
            ScriptListbox.ItemsSource = category == null ? null : category.Value.Value.Select(script => new ScriptListItemView
            {
                ScriptKey = script.Key,
                ScriptTitle = script.Title,
                ScriptPlayList = new ScriptPackage(script, null),
            }).ToList();
        }

        private void ScriptListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = ScriptListbox.SelectedItem as ScriptListItemView;
            // The script and business come back from the agent in a callback, and SetScript, which
            // touches controls, is queued onto the UI thread through the Dispatcher.
            if (item != null)
            {
                // スクリプトと可変部の初期値はタッチ操作プログラムから取り直す
                _iRemote.GetScript(item.ScriptKey, (script, business) => Dispatcher.BeginInvoke(new Action(() => SetScript(script, business))));
            }
        }

        private IEnumerable<VariablePrompt> Variables()
        {
            // Only Japanese prompts with a key count, and there is one per key: three prompts
            // keyed "A" yield one input, taken from the first found.
            return _script.EnumDescendants().OfType<VariablePrompt>().Where(vp => vp.Language == "ja" && vp.Key != null)
                .GroupBy(vp => vp.Key).Select(g => g.First());
        }

        private void SetScript(Script script, Business business)
        {
            _script = script;
            _business = business;
            LanguageListbox.ItemsSource = script.GetLanguages().Select(l => new KeyValuePair<string, string>(l, l)).ToList();
            // The panel is cleared so it shows only the inputs for the current script.
            VariablePanel.Children.Clear();
            foreach (var vp in Variables())
            {
                VariablePanel.Children.Add(new Label { Content = vp.Key });
                // The hint is compared without regard to case; any other hint, or none, produces
                // choice buttons.
                string hint = (vp.Hint ?? string.Empty).ToLower();
                if (hint == "time")
                {
                    VariablePanel.Children.Add(new TimeVariableUserControl(TimeVariable_IsPressedChanged, _business, vp.Key));
                }
                else if (hint == "numeric")
                {
                    int digit;
                    // The digit count must parse to 1–4; otherwise it is 3, so "6" or "x" both
                    // give 3.
                    if (!int.TryParse(vp.Digit, out digit) || digit < 1 || digit > 4)
                        digit = 3;
                    dynamic value;
                    // The starting value is the stored business value when it is a string, and
                    // otherwise the prompt text; a missing key leaves value null.
                    _business.Data.TryGetValue(vp.Key, out value);
                    VariablePanel.Children.Add(new NumericVariableUserControl(NumericVariable_IsPressedChanged, digit, value as string ?? vp.Text, vp.Key));
                }
                else
                {
                    VariablePanel.Children.Add(CreateVariableButtons(vp.Key));
                }
            }
        }

        /// <summary>
        /// 選択式の可変部：タッチ操作プログラムの変数一覧をボタンで並べる
        /// </summary>
        private UIElement CreateVariableButtons(string key)
        {
            var panel = new WrapPanel();
            var buttons = new List<ColorSelectableButton>();
            // The panel is returned empty right away, and the buttons are added later on the UI
            // thread once the list arrives. A null list leaves the panel empty.
            _iRemote.GetVariables(_script, key, _business, (vlist, selection) => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (vlist == null)
                    return;
                foreach (var param in vlist)
                {
                    var button = new ColorSelectableButton
                    {
                        Style = FindResource("ScriptEditVariableButtonStyle") as Style,
                        Margin = new Thickness(0, 5, 5, 0),
                        Content = param["text"],
                        Tag = param["key"],
                        IsSelected = param["key"] == selection
                    };
                    // A press deselects the panel's other buttons, then asks the agent to apply
                    // the choice; the reply replaces _script and _business.
                    button.IsPressedChanged += (sender, e) =>
                    {
                        buttons.Where(b => b != button).ToList().ForEach(b => b.IsSelected = false);
                        _iRemote.SelectVariable(_script, key, (string)button.Tag, _business, (sc, biz) =>
                        {
                            _script = sc;
                            _business = biz;
                        });
                    };
                    buttons.Add(button);
                    panel.Children.Add(button);
                }
            })));
            return panel;
        }

        private void TimeVariable_IsPressedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The Tag holds the variable key and the time text, and DateTime.Parse throws if that
            // text is not a valid time.
            var tag = (KeyValuePair<string, string>)((FrameworkElement)sender).Tag;
            DateTime dt = DateTime.Parse(tag.Value);
            // The business is updated locally first, and then the agent's adjusted script and
            // business replace both fields.
            _business.Data[tag.Key] = dt;
            _iRemote.ModifyTime(_script, tag.Key, dt, _business, (sc, biz) =>
            {
                _script = sc;
                _business = biz;
            });
        }

        private void NumericVariable_IsPressedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The first string is the variable key, and the int is the chosen number, which is
            // stored as text.
            var tag = (KeyValuePair<string[], int>)((FrameworkElement)sender).Tag;
            string key = tag.Key[0];
            string value = tag.Value.ToString();
            _business.Data[key] = value;
            // Unlike the time and choice variables, the number is written straight into every
            // prompt with this key in every language, with no call to the agent.
            foreach (var vp in _script.EnumDescendants().OfType<VariablePrompt>().Where(vp => vp.Key == key))
            {
                vp.Text = value;
                vp.RealText = value;
            }
        }
    }
}
