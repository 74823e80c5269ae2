/*
 * A dialog that lets the user rename a set of schedule names and hands the result back through a
 * callback. The constructor builds one TextBox per given name before InitializeComponent runs, so
 * both collections are filled before DataContext is set. Each box strips forbidden characters
 * after every edit. Touch, pen or mouse presses may open the on-screen keyboard when the registry
 * setting allows it. OK is enabled only when there is at least one box and the trimmed names are
 * unique and not blank. OK passes a map from each original name to its new text, and Cancel passes
 * null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;

namespace IXTERIX.TouchUi.Window
{
    /// <summary>
    /// ScheduleNameEditWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ScheduleNameEditWindow : System.Windows.Window
    {
        /// <summary>
        /// スケジュール名データリスト
        /// </summary>
        public ObservableCollection<ScheduleName> ScheduleNameList { get; set; } = new ObservableCollection<ScheduleName>();
        /// <summary>
        /// スケジュール名入力テキストボックスリスト
        /// </summary>
        public ObservableCollection<TextBox> ScheduleNameTextBox { get; set; } = new ObservableCollection<TextBox>();
        /// <summary>
        /// コールバック処理
        /// </summary>
        private Action<Dictionary<string, string>> _callback;
        /// <summary>
        /// スケジュールネームデータ
        /// </summary>
        private string[] _name;
        /// <summary>
        /// キーボード自動表示がオンになっているかどうか
        /// </summary>
        private bool _isAutoTabTip = false;
        /// <summary>
        /// キーボード表示処理
        /// </summary>
        private Action _openKeyboard;
        /// <summary>
        /// 禁止文字データ
        /// </summary>
        private char[] _checkParams = { ':', '\\', '?', '[', ']', '/', '*', '<', '>', '|', '"', '：', '￥', '？', '［', '］', '／', '＊', '＜', '＞', '｜', '”', '“' };

        public ScheduleNameEditWindow(string[] name, Action<Dictionary<string, string>> callback, Action openKeyboard)
        {
            _name = name;
            _callback = callback;
            _openKeyboard = openKeyboard;
            // The setting is read once here, so later registry changes are not seen by this
            // window.
            _isAutoTabTip = GetAutoTabTipInRegistory();
            ScheduleNameView();
            InitializeComponent();
            DataContext = this;
        }
        /// <summary>
        /// キーボード自動表示設定をレジストリから取得
        /// </summary>
        private bool GetAutoTabTipInRegistory()
        {
            try
            {
                // GetValue gives null when the key is missing and the given default (null) when
                // the value is missing, so either case falls through to false.
                var objCurrentUserKey = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\TabletTip\1.7", "EnableDesktopModeAutoInvoke", null);
                if (objCurrentUserKey != null && objCurrentUserKey is Int32)
                {
                    // Only the exact DWORD value 1 counts as on, and 0 or any other number gives
                    // false.
                    return ((Int32)objCurrentUserKey) == 1;
                }
            }
            // レジストリが存在しない場合はキーボードを非表示として処理を進める
            catch { }

            return false;
        }
        /// <summary>
        /// スケジュールネームデータをリストへ
        /// </summary>
        private void ScheduleNameView()
        {
            // A null array leaves both lists empty, which keeps OK disabled.
            if (_name != null)
            {
                foreach (var i in _name)
                {
                    // Both collections are filled in the same order, but ScheduleNameList keeps
                    // the original names, and edits land only in the TextBoxes.
                    ScheduleNameTextBox.Add(CreateTextBox(i));
                    ScheduleNameList.Add(new ScheduleName() { Name = i });
                }
            }
        }
        /// <summary>
        /// スケジュールネーム入力テキストボックスの生成
        /// </summary>
        /// <param name="name">スケジュールネームデータ</param>
        private TextBox CreateTextBox(string name)
        {
            var textBox = new TextBox()
            {
                Height = 30,
                FontSize = 18,
            };
            textBox.TextChanged += Textbox_TextChanged;
            textBox.TouchDown += Textbox_TouchDown;
            textBox.StylusDown += Textbox_StylusDown;
            textBox.PreviewMouseDown += Textbox_PreviewMouseDown;
            textBox.Margin = new Thickness(0, 5, 0, 5);
            textBox.Text = name;
            // Tag keeps the original name as the key used by CommandBinding_OKExecuted, because
            // Text changes as the user types.
            textBox.Tag = name;
            return textBox;
        }
        /// <summary>
        /// キーボード表示処理（自動表示がオンの場合のみ）
        /// </summary>
        private void NowOpenKeyboard()
        {
            if (_isAutoTabTip)
            {
                // The keyboard callback runs on a thread-pool thread, so it cannot touch WPF
                // objects directly.
                System.Threading.Tasks.Task.Run(() =>
                {
                    _openKeyboard();
                });
            }
        }
        /// <summary>
        /// マウス操作検出時
        /// </summary>
        private void Textbox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NowOpenKeyboard();
            // Handled stays false so the press still reaches the TextBox as usual.
            e.Handled = false;
        }
        /// <summary>
        /// 電子ペン操作検出時
        /// </summary>
        private void Textbox_StylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            NowOpenKeyboard();
        }
        /// <summary>
        /// タッチ操作検出時
        /// </summary>
        private void Textbox_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            NowOpenKeyboard();
        }
        /// <summary>
        /// テキストボックスの内容が変更された
        /// </summary>
        private void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The check is deferred to the dispatcher so Text is not changed inside its own
            // TextChanged event. The change textCheck makes raises TextChanged again, which queues
            // a second pass that finds nothing left to remove.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                textCheck(sender, e);
            }));
        }
        /// <summary>
        /// 禁止文字があれば入力を回避
        /// </summary>
        private void textCheck(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                var str = tb.Text;
                // Each forbidden character found removes every copy of it and moves the caret to
                // the end. For "a/b/c", index 1 finds '/' and Text becomes "abc". The loop keeps
                // walking the original str, so index 3 finds '/' again and Replace changes
                // nothing.
                for (var i = 0; i < str.Length; i++)
                {
                    char c = str[i];
                    if (_checkParams.Contains(c))
                    {
                        tb.Text = tb.Text.Replace(c.ToString(), "");
                        tb.Select(tb.Text.Length, 0);
                    }
                }
            }
        }
        /// <summary>
        /// 決定ボタンが使用可能かどうかの判断
        /// </summary>
        private void CommandBinding_OKCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // CanExecute defaults to false, so leaving it unset keeps the OK button disabled.
            if (ScheduleNameTextBox.Count > 0 && DuplicationCheck())
            {
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// 重複がないか確認
        /// </summary>
        private bool DuplicationCheck()
        {
            bool ret = true;
            var se = new HashSet<string>();
            if (ScheduleNameTextBox != null)
            {
                // The loop returns on the first blank or repeated name. For boxes "Main" and "  ",
                // the second is whitespace-only, so the check fails.
                foreach (var se_item in ScheduleNameTextBox.Select(item => item.Text).ToList())
                {
                    // The comparison is exact and case-sensitive, and ignores trailing spaces, so "A"
                    // and "A " count as the same here.
                    if (!se.Add(se_item.TrimEnd()) || string.IsNullOrWhiteSpace(se_item))
                    {
                        ret = false;
                        return ret;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// 決定ボタンが押された時
        /// </summary>
        private void CommandBinding_OKExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Keys are the original names from Tag and values are the edited names, so an
            // unchanged box maps a name to itself.
            var itemary = new Dictionary<string, string>();
            if (ScheduleNameTextBox != null)
            {
                foreach (var item in ScheduleNameTextBox)
                {
                    // Trailing spaces are trimmed at save time, matching the trimmed comparison
                    // in DuplicationCheck. Two boxes with the same
                    // original Tag share a key, and the later one overwrites the earlier.
                    itemary[item.Tag.ToString()] = item.Text.TrimEnd();
                }
            }
            // The callback runs before Close, while the window is still open.
            _callback(itemary);
            this.Close();
        }
        /// <summary>
        /// キャンセルボタンが押された時
        /// </summary>
        private void CommandBinding_CancelExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // null, rather than a map, marks cancellation for the callback.
            _callback(null);
            this.Close();
        }
        /// <summary>
        /// スケジュールネームデータ
        /// </summary>
        public class ScheduleName
        {
            /// <summary>
            /// Holds one original name, and nothing in this window writes back to it after
            /// creation.
            /// </summary>
            public string Name { get; set; }
        }
    }
}
