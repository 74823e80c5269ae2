/*
 * Builds a digit-by-digit picker for an integer variable, with one column of ten buttons (0–9) per
 * decimal place and the highest place on the left. Each column sits under a label such as "100の位".
 * The constructor parses the stored value, lays out the grid and preselects the button that
 * matches each digit of that value. When a button raises IsPressedChanged, the handler clears the
 * other buttons in the same place and splices the pressed digit into _value. It then writes the
 * key, place and new total into that button's Tag and forwards the event to the callback given to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using IXTERIX.Wpf.Controls;
using IXTERIX.Broadcasting;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// NumericVariableUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NumericVariableUserControl : UserControl
    {
        /// <summary>
        /// 放送中・放送対象コンポーネントなどの情報
        /// </summary>
        private Business _business;
        /// <summary>
        /// テレテキスト情報
        /// </summary>
        Dictionary<string, string> _searchinfo;
        /// <summary>
        /// 桁数
        /// </summary>
        private int _digit;
        /// <summary>
        /// ボタンが押されたことの応答
        /// </summary>
        private Action<object, Func<Business, Dictionary<string, string>, Func<string, string, string>, KeyValuePair<string, string>>, Func<string, string, string>> _changedCallback;

        /// <summary>
        /// ボタンが押されたことを応答
        /// </summary>
        private Action<object, DependencyPropertyChangedEventArgs> _callbackButton_IsPressedChanged;

        /// <summary>
        /// Buttons for each decimal place: key 1 is the ones place, 2 the tens, and so on; each
        /// list index equals the digit its button shows, which SetButtonList relies on when it
        /// selects by digit.
        /// </summary>
        private Dictionary<int, List<ColorSelectableButton>> _digiButton_Dic = new Dictionary<int, List<ColorSelectableButton>>();
       
        /// <summary>
        /// DBに保存された初期値
        /// </summary>
        private int _value;

        /// <summary>
        /// Copied into every button Tag as the first element of its string array, next to the place
        /// number.
        /// </summary>
        string _variableKey;

        /// <summary>
        /// 初期化
        /// </summary>
        public NumericVariableUserControl(Action<object, DependencyPropertyChangedEventArgs> button_IsPressedChanged, int digit, string value, string key)
        {
            InitializeComponent();
            _digit = digit;

            _variableKey = key;

            // An unparsable value leaves _value at 0, so every place starts with 0 selected.
            Int32.TryParse(value, out _value);
            // Builds the layout from _digit and _value, so both must be set first; each call to
            // Prepare appends more columns and panels to maingrid.
            Prepare(null, null, null);
            _callbackButton_IsPressedChanged = button_IsPressedChanged;
        }

        public void Prepare(Business business, Dictionary<string, string> searchinfo, Action<object, Func<Business, Dictionary<string, string>, Func<string, string, string>, KeyValuePair<string, string>>, Func<string, string, string>> changedCallback)
        {
            //--変数入力のためのUI作成--//
            //桁数分のUIを並べる
            //数値セレクタを桁数分だけ作って並べる
            set_MainGrid(_digit);

            SetButtonList(_digit, _value);
        }

        /// <summary>
        /// 桁数に対応したmaingridの項目を生成
        /// </summary>
        /// <param name="digit">桁数</param>
        private void set_MainGrid(int digit) {
            // Digit columns of 4* are interleaved with digit-1 spacer columns of 1*, so 3 digits
            // give 4*,1*,4*,1*,4* and the place panels sit at column indexes 0, 2 and 4.
            int a = digit - 1;
            for (int i = 0; i < digit; i++) {
                maingrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
                if (a > 0) {
                    maingrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    a--;
                }
            }

            RowDefinition header = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
            RowDefinition main = new RowDefinition();
            maingrid.RowDefinitions.Add(header);
            maingrid.RowDefinitions.Add(main);
        }

        /// <summary>
        /// 桁数に対応したボタンの生成と、選択状態を設定
        /// </summary>
        /// <param name="digit">桁数</param>
        /// <param name="value_">選択状態</param>
        private void SetButtonList(int digit, int value_) {
            int value = value_;

            for (int i = 0; i < digit; i++) {
                // pos counts places from the right (1 = ones) while columnparam counts from the
                // left, so with 3 digits the ones place goes to grid column 4 and the hundreds to
                // column 0.
                int pos = i + 1;
                int columnparam = digit - pos;
                _digiButton_Dic[pos] = setNumericPanel(columnparam, digit);

                //桁数の指示を押したときに対応
                int selected = 0;
                int divide = 0;
                if (pos - 1 <= 0) {
                    divide = 1;
                } else {
                    // divide is 10^(pos-1); pos 1 needs its own branch because Aggregate without a
                    // seed throws on an empty sequence.
                    divide = Enumerable.Repeat(10, pos - 1).Aggregate((work, element) => work * element);
                }
                // Picks out this place's digit: for 205, pos 1 gives 5, pos 2 gives 0 and pos 3
                // gives 2; digits above the highest place are not shown.
                selected = (value / divide) % 10;
                if (_digiButton_Dic.ContainsKey(pos)) {
                    _digiButton_Dic[pos][selected].IsSelected = true;
                }
            }
        }


        /// <summary>
        /// ボタンが押されたときに、その情報を格納して、親に応答
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_IsPressedChanged(object sender, DependencyPropertyChangedEventArgs e) {
            ColorSelectableButton target = sender as ColorSelectableButton;
            int value = Convert.ToInt32(target.Content);
            int pos = 0;
            // The place number is the second element of the Tag key that setNumericPanel writes;
            // if it cannot be parsed, the handler uses place 3.
            if (!(Int32.TryParse(((KeyValuePair<string[], int>)target.Tag).Key[1], out pos))) {
                pos = 3;
            }
            
            if (_digiButton_Dic.ContainsKey(pos)) {

                //ほかのボタンの選択を解除
                _digiButton_Dic[pos].Where(button => button != target).ToList().ForEach((button) => {
                    button.IsSelected = false;
                });

                //新しく設定された値で再計算
                //位置に対応した既存の値を取得
                int divide = Enumerable.Repeat(10, pos).Aggregate((work, element) => work * element);
                int prev_value = _value % divide;
                int divide_2 = 0;
                //位置から下位の部分を削除して、新しく設定された数字を加算する
                if (pos - 1 <= 0) {
                    divide_2 = 1;
                } else {
                    divide_2 = Enumerable.Repeat(10, pos - 1).Aggregate((work, element) => work * element);
                }
                // Replaces only this place's digit: prev_value is the part below 10^pos,
                // prev_value % divide_2 keeps the lower places and value*divide_2 adds the new
                // digit. With _value 275 and 3 pressed in the tens (pos 2): divide 100, prev_value
                // 75, divide_2 10, so 275 - 75 + 5 + 30 = 235.
                _value = _value - prev_value + prev_value % divide_2 + value * divide_2;
            }
            ((FrameworkElement)sender).Tag = new KeyValuePair<string[], int>(new string[] { _variableKey, pos.ToString() }, _value);

            _callbackButton_IsPressedChanged(sender, e);
        }

        private List<ColorSelectableButton> setNumericPanel(int columnparam, int digit) {
            //ボタンを保持するlist
            List<ColorSelectableButton> button_list = new List<ColorSelectableButton>();

            string pos_str = "";
            int pos = digit - columnparam;
            
            Label num_label = new Label();

            // Pads "1" with zeros to the place number, so place 3 is labelled "100".
            pos_str = "1".PadRight(pos, '0');
            num_label.Content = pos_str + "の位";
            num_label.Style = FindResource("SettingLabel") as Style;
            maingrid.Children.Add(num_label);
            Grid.SetColumn(num_label, columnparam * 2);
            Grid.SetRow(num_label, 0);

            //ボタンを配置するグリッド
            Grid panel = new Grid();
            panel.ColumnDefinitions.Add(new ColumnDefinition());
            panel.ColumnDefinitions.Add(new ColumnDefinition());
            panel.RowDefinitions.Add(new RowDefinition());
            panel.RowDefinitions.Add(new RowDefinition());
            panel.RowDefinitions.Add(new RowDefinition());
            panel.RowDefinitions.Add(new RowDefinition());
            panel.RowDefinitions.Add(new RowDefinition());
            maingrid.Children.Add(panel);
            Grid.SetColumn(panel, columnparam * 2);
            Grid.SetRow(panel, 1);

            //何の桁数のどの値が選択されたかを把握するためのKVP
            //string[]-変数キー、桁数
            //int-数値
            var tag = new KeyValuePair<string[], int>(new string[] { _variableKey, pos.ToString() }, 0);
            // Buttons 0–9 fill a 2-column, 5-row panel in reading order (0 and 1 in row 0, 8 and 9
            // in row 4) and are added to the list in digit order.
            for (int i = 0; i < 10; i++) {
                ColorSelectableButton button = new ColorSelectableButton();
                button.Style = FindResource("ScheduleScriptEditVariableButtonStyle") as Style;
                button.Width = Double.NaN;
                button.Margin = new Thickness(0, 5, 5, 0);
                button.Content = i;
                button.Tag = tag;
                panel.Children.Add(button);
                Grid.SetColumn(button, i % 2);
                Grid.SetRow(button, i / 2);
                button_list.Add(button);
                button.IsPressedChanged += new ColorSelectableButton.IsPressedChangedEventHandler(Button_IsPressedChanged);
            }

            return button_list;
        }
    }
}
