/*
 * Builds a dialog for editing a time offset for each named schedule, taking a dictionary of
 * "hour:minute" strings and returning the edited dictionary through a callback. The constructor
 * builds one four-column grid per entry, holding an hour box, a label, a minute box and a label,
 * plus a matching ScheduleName record. The grids are linked back to their entries through Tag
 * values. Each text change is checked on the dispatcher, which strips non-digits and resets
 * out-of-range values. OK rebuilds "hour:minute" strings from the boxes and passes them to the
 * callback, while Cancel passes null; either way the window then closes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Exceptions;

namespace IXTERIX.TouchUi.Window
{
    /// <summary>
    /// ScheduleOffsetEditWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ScheduleOffsetEditWindow : System.Windows.Window
    {

        /// <summary>
        /// スケジュール名
        /// </summary>
        public ObservableCollection<ScheduleName> ScheduleNameList { get; set; } = new ObservableCollection<ScheduleName>();

        /// <summary>
        /// オフセット設定画面
        /// </summary>
        public ObservableCollection<Grid> OffsetEditGrid { get; set; } = new ObservableCollection<Grid>();

        /// <summary>
        /// Source entries keyed by schedule name, with values in "hour:minute" form; this is read
        /// only while the grids are built.
        /// </summary>
        private Dictionary<string, string> _list = new Dictionary<string, string>();
        /// <summary>
        /// Receives the edited dictionary on OK, or null on Cancel, just before the window closes.
        /// </summary>
        private System.Action<Dictionary<string, string>> _callback;

        private bool _isAutoTabTip;

        private Action _openKeyboard;

        /// <summary>
        /// Both patterns match a string made only of digits, including the empty string; textCheck
        /// applies them one character at a time.
        /// </summary>
        private Regex hourReg = new Regex("^[0-9]*$");
        private Regex minReg = new Regex("^[0-9]*$");

        public ScheduleOffsetEditWindow(Dictionary<string, string> list, System.Action<Dictionary<string, string>> callback, Action openKeyboard)
        {
            _list = list;
            _callback = callback;
            _openKeyboard = openKeyboard;
            // Read once here, so a change to the registry setting while the window is open has no
            // effect.
            _isAutoTabTip = GetAutoTabTipInRegistory();
            // Fills both collections before the XAML loads; the DataContext is then set to the
            // window, so bindings resolve against its own properties.
            this.ScheduleNameView();

            this.InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// タブレット入力パネルをレジストリから取得
        /// </summary>
        /// <returns></returns>
        private bool GetAutoTabTipInRegistory()
        {
            try
            {
                // Reads the tablet keyboard's desktop auto-invoke setting for the current user.
                // Only an int value of 1 gives true; a missing value, another type or any
                // exception gives false.
                var result = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\TabletTip\1.7", "EnableDesktopModeAutoInvoke", null);
                if (result != null && result is int)
                {
                    return ((int)result == 1);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// スケジュール名の画面を生成
        /// </summary>
        private void ScheduleNameView()
        {
            // A null list leaves both collections empty, which keeps OK disabled through
            // CommandBinding_OKCanExecute.
            if (_list != null)
            {
                foreach (KeyValuePair<string, string> el in _list)
                {
                    string key = el.Key;

                    Grid grid = new Grid();
                    for (int i = 0; i < 4; i++)
                    {
                        grid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                    // The schedule name in Tag is how CommandBinding_OKExecuted finds this grid
                    // again.
                    grid.Tag = key;

                    // Expects "H:M". For example, "1:30" gives hour 1 and minute 30, and the boxes
                    // show "1" and "30". A value without a colon or with non-numeric parts throws
                    // from Split indexing or int.Parse.
                    string[] valuesPlus = el.Value.Split(':');
                    int hour = int.Parse(valuesPlus[0]);
                    int min = int.Parse(valuesPlus[1]);

                    // The "_hour" suffix in the tag makes textCheck apply the 0–23 range; every
                    // other tag gets the 0–59 minute range.
                    TextBox hourTb = this.CreateTextBox(key + "_hour", hour);
                    TextBox minTb = this.CreateTextBox(key + "_min", min);

                    var hourLabel = new TextBlock();
                    hourLabel.Text = "時";
                    hourLabel.FontSize = 18;
                    hourLabel.Margin = new Thickness(0, 5, 0, 5);

                    var minLabel = new TextBlock();
                    minLabel.Text = "分";
                    minLabel.FontSize = 18;
                    minLabel.Margin = new Thickness(0, 5, 0, 5);

                    grid.Children.Add(hourTb);
                    grid.Children.Add(hourLabel);
                    grid.Children.Add(minTb);
                    grid.Children.Add(minLabel);

                    Grid.SetColumn(hourTb, 0);
                    Grid.SetColumn(hourLabel, 1);
                    Grid.SetColumn(minTb, 2);
                    Grid.SetColumn(minLabel, 3);

                    this.OffsetEditGrid.Add(grid);
                    ScheduleNameList.Add(new ScheduleName()
                    {
                        Name = key,
                        HourTextBoxName = key + "_hour",
                        MinTextBoxName = key + "_min",
                    });
                }
            }
        }

        /// <summary>
        /// TextBoxの生成
        /// </summary>
        /// <param name="name"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private TextBox CreateTextBox(string name, int param)
        {
            TextBox tb = new TextBox
            {
                Height = 30,
                FontSize = 18,
                Width = 100
            };
            tb.TextChanged += this.Textbox_TextChanged;
            tb.TouchDown += this.Textbox_TouchDown;
            tb.StylusDown += this.Textbox_StylusDown;
            tb.PreviewMouseDown += this.Textbox_PreviewMouseDown;

            // textCheck later cuts the text to two characters, so only two of these three
            // characters survive.
            tb.MaxLength = 3;
            tb.Margin = new Thickness(0, 5, 0, 5);
            tb.Text = param.ToString();
            tb.Tag = name;

            return tb;
        }

        /// <summary>
        /// キーボードを自動で開く
        /// </summary>
        private void NowOpenKeyboard()
        {
            // Opens the keyboard only when the registry setting was 1. The callback runs on a
            // thread-pool thread, so it must not touch UI elements directly.
            if (_isAutoTabTip)
            {
                Task.Run(() =>
                {
                    _openKeyboard();
                });
            }
        }

        /// <summary>
        /// マウスイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.NowOpenKeyboard();
            // Leaving Handled false lets the mouse press continue to the text box so it still
            // takes focus and places the caret.
            e.Handled = false;
        }

        /// <summary>
        /// ペンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_StylusDown(object sender, StylusDownEventArgs e)
        {
            this.NowOpenKeyboard();
        }

        /// <summary>
        /// タッチイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_TouchDown(object sender, TouchEventArgs e)
        {
            this.NowOpenKeyboard();
        }

        /// <summary>
        /// Textbox変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Queues the check instead of running it inline, so it edits Text after the current
            // change completes. Each edit textCheck makes raises TextChanged again and queues
            // another check.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.textCheck(sender, e);
            }));
        }

        /// <summary>
        /// Textbox入力のチェック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textCheck(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                try
                {
                    // Keeps the first two characters. Substring throws when the text is shorter
                    // than two characters, and the empty catch then leaves it unchanged.
                    tb.Text = tb.Text.Substring(0, 2);
                }
                catch { }
                string text = tb.Text;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    try
                    {
                        if (tb.Tag != null && tb.Tag.ToString().Contains("_hour"))
                        {
                            if (!hourReg.IsMatch(c.ToString()))
                            {
                                // Removes every occurrence of the offending character, not just
                                // this one. For example, "1a" becomes "1".
                                tb.Text = tb.Text.Replace(c.ToString(), "");
                                tb.Select(tb.Text.Length, 0);
                            }
                            else
                            {
                                int val = 0;
                                // Checks the whole text once each character passes the pattern.
                                // For example, "25" in an hour box is reset to "0", while "23" is
                                // kept.
                                if (int.TryParse(tb.Text, out val) && val > 23)
                                {
                                    tb.Text = "0";
                                }
                            }
                        }
                        else
                        {
                            if (!minReg.IsMatch(c.ToString()))
                            {
                                tb.Text = tb.Text.Replace(c.ToString(), "");
                                tb.Select(tb.Text.Length, 0);
                            }
                            else
                            {
                                int val = 0;
                                // Same rule for minutes: "75" becomes "0" and "59" is kept.
                                if (int.TryParse(tb.Text, out val) && val > 59)
                                {
                                    tb.Text = "0";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure during the check is rethrown as a FileException at warning
                        // level, with the original exception attached.
                        throw new FileException(Logs.LogLevel.Warn, 6012, ex.Message, null, ex);
                    }
                }
                // Moves the caret to the end, since the edits above can leave it elsewhere.
                tb.SelectionStart = tb.Text.Length;
            }
        }

        /// <summary>
        /// OKボタン判定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_OKCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // When no grids exist, CanExecute keeps its default of false, so OK stays disabled.
            if (this.OffsetEditGrid.Count > 0)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_OKExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Dictionary<string, string> resultList = new Dictionary<string, string>();
            foreach (var schedule in ScheduleNameList)
            {
                // Matches grids and boxes by the Tag values set in ScheduleNameView.
                var grid = OffsetEditGrid.FirstOrDefault(n => n.Tag.ToString() == schedule.Name);
                string hourVal = grid.Children.OfType<TextBox>().FirstOrDefault(x => x.Tag.ToString() == schedule.HourTextBoxName).Text;
                string minVal = grid.Children.OfType<TextBox>().FirstOrDefault(x => x.Tag.ToString() == schedule.MinTextBoxName).Text;

                // Empty boxes get defaults. For example, hour "7" with an empty minute gives
                // "7:00". Non-empty values are not padded, so hour "7" with minute "5" gives
                // "7:5".
                if (hourVal == "")
                {
                    hourVal = "0";
                }

                if (minVal == "")
                {
                    minVal = "00";
                }

                resultList[schedule.Name] = hourVal + ":" + minVal;
            }
            // The callback runs before Close, so it sees the window still open.
            _callback(resultList);
            this.Close();
        }

        /// <summary>
        /// スケジュール名と入力欄の名前を格納するクラス
        /// </summary>
        public class ScheduleName
        {
            public string Name { get; set; }

            public string HourTextBoxName { get; set; }

            public string MinTextBoxName { get; set; }
        }

        /// <summary>
        /// Cancelボタンが押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommandBinding_CancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Null tells the callback that the edit was cancelled, as opposed to an empty
            // dictionary.
            _callback(null);
            this.Close();
        }
    }
}
