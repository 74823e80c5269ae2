/*
 * Builds a touch panel for entering a number one decimal place at a time. For each place it adds a
 * label such as "100の位" and a 2-by-5 grid of buttons 0–9, then selects the button that matches
 * that place's digit of the initial value. The constructor stores the place count, key and parsed
 * value and then calls Prepare, which lays out the outer grid and creates the panels. Pressing a
 * button deselects the other buttons of its place, rewrites that place's digit in _value, stores
 * the key, place and new value in the button's Tag, and forwards the event to the constructor's
 * callback. _digiButton_Dic, keyed by place number (1 = ones), is the state shared between
 * building the panels and handling presses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTERIX.Wpf.Controls;
using System.Windows;
using System.Windows.Controls;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// NumericVariableUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NumericVariableUserControl : UserControl
    {
        #region メンバ変数
        /// <summary>
        /// 放送情報クラスのインスタンス
        /// </summary>
        private IXTERIX.Broadcasting.Business _business;
        /// <summary>
        /// 検索キーワードとその置換え値
        /// </summary>
        private Dictionary<string, string> _searchinfo;
        /// <summary>
        /// 桁数
        /// </summary>
        private int _digit;
        /// <summary>
        /// 変更通知のコールバック
        /// </summary>
        private Action<object, Func<IXTERIX.Broadcasting.Business, Dictionary<string, string>,
            Func<string, string, string>, KeyValuePair<string, string>>, Func<string, string, string>> _changedCallback;
        /// <summary>
        /// ボタンの変更通知のコールバック
        /// </summary>
        private Action<object, System.Windows.DependencyPropertyChangedEventArgs> _callbackButton_IsPressedChanged;
        /// <summary>
        /// 桁数別のボタンリスト
        /// </summary>
        private Dictionary<int, List<ColorSelectableButton>> _digiButton_Dic = new Dictionary<int, List<ColorSelectableButton>>();
        /// <summary>
        /// ボタンで設定した数値
        /// </summary>
        private int _value;
        /// <summary>
        /// 数値変数のキー
        /// </summary>
        private string _variableKey;
        #endregion

        #region コンストラクタ・デストラクタ
        /// <summary>
        /// このクラスのインスタンスを初期化する
        /// </summary>
        /// <param name="button_IsPressedChanged">ボタンの値変更時イベントハンドラ</param>
        /// <param name="digit">桁</param>
        /// <param name="value">初期化値</param>
        /// <param name="key">数値変数のキー</param>
        public NumericVariableUserControl(Action<object, System.Windows.DependencyPropertyChangedEventArgs> button_IsPressedChanged, int digit, string value, string key)
        {
            // The layout code fills maingrid, so the generated component must be initialised
            // before anything else runs.
            this.InitializeComponent();
            _digit = digit;
            _variableKey = key;
            // A value that is not a valid integer leaves _value at 0, so every place starts with 0
            // selected. These fields are set before Prepare because the layout code reads _digit,
            // _value and _variableKey.
            int.TryParse(value, out _value);
            this.Prepare(null, null, null);
            _callbackButton_IsPressedChanged = button_IsPressedChanged;
        }
        #endregion

        #region メソッド
        #region 外部から使う
        /// <summary>
        /// 必要な情報のセットを行って、コントロールの準備を整える
        /// </summary>
        /// <param name="business">放送情報クラスのインスタンス</param>
        /// <param name="searchinfo">検索キーワードとその置換え値</param>
        /// <param name="changedCallback">入力通知のコールバック</param>
        public void Prepare(IXTERIX.Broadcasting.Business business, 
            Dictionary<string, string> searchinfo, Action<object, Func<IXTERIX.Broadcasting.Business, Dictionary<string, string>, Func<string, string, string>,
            KeyValuePair<string, string>>, Func<string, string, string>> changedCallback)
        {
            // Columns and rows must exist before SetButtonList places labels and button grids into
            // them.
            set_MainGrid(_digit);
            SetButtonList(_digit, _value);
        }
        #endregion

        #region 内部使用
        /// <summary>
        /// Creates 2×digit−1 columns: a 4-star column for each place, with a 1-star spacer between
        /// neighbouring places. With digit 3 the widths are 4,1,4,1,4 and the panels sit in columns
        /// 0, 2 and 4. Row 0 (Auto) holds the place labels and row 1 holds the button grids.
        /// </summary>
        private void set_MainGrid(int digit)
        {
            int digitTemp = digit - 1;

            // 列数を設定
            for (int i = 0; i < digit; i++)
            {
                maingrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new System.Windows.GridLength(4, System.Windows.GridUnitType.Star)
                });
                // digitTemp counts the spacers still to add, so no spacer follows the last place
                // column.
                if (digitTemp > 0)
                {
                    maingrid.ColumnDefinitions.Add(new ColumnDefinition()
                    {
                        Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star)
                    });
                    digitTemp--;
                }
            }

            // パネル間余白用RowDefinitionを追加
            RowDefinition rowDefinition1 = new RowDefinition()
            {
                Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto)
            };
            // ボタンとラベルの定義
            RowDefinition rowDefinition2 = new RowDefinition()
            {

            };
            // The row order matters because setNumericPanel puts labels in row 0 and button grids
            // in row 1.
            maingrid.RowDefinitions.Add(rowDefinition1);
            maingrid.RowDefinitions.Add(rowDefinition2);
        }

        /// <summary>
        /// ボタン作成
        /// </summary>
        /// <param name="digit">桁数</param>
        /// <param name="value_">初期値</param>
        private void SetButtonList(int digit, int value_)
        {
            int n = value_;

            for (int i = 0; i < digit; i++)
            {
                // it is the place number (1 = ones) and item is the panel index from the left.
                // With digit 3 the ones panel gets index 2, which is the rightmost column.
                int it = i + 1;
                int item = digit - it;

                // Each panel's list is indexed by numeral, so entry d is the button that shows d.
                _digiButton_Dic[it] = setNumericPanel(item, digit);

                int height = 0;
                int divnum = 0;
                // Aggregate without a seed throws on an empty sequence, so the ones place uses 1
                // directly. For any other place divnum is 10^(it−1).
                if ((it - 1) <= 0)
                {
                    divnum = 1;
                }
                else
                {
                    divnum = System.Linq.Enumerable.Repeat(10, it - 1).Aggregate((work, element) => (work * element));
                }
                // Takes the digit at this place. For value 305 with digit 3 this gives 5, 0 and 3
                // for places 1, 2 and 3. Digits above the highest shown place are dropped, so 1234
                // with digit 3 selects 4, 3 and 2.
                height = n / divnum % 10;
                if (_digiButton_Dic.ContainsKey(it))
                {
                    _digiButton_Dic[it][height].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// ボタンの値変更時、再設定
        /// </summary>
        private void Button_IsPressedChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // sender is one of the digit buttons from setNumericPanel. Its Content holds the
            // numeral 0–9 and its Tag holds the key and place pair.
            var button = sender as ColorSelectableButton;
            int v_ = Convert.ToInt32(button.Content);
            int digit = 0;
            // Key[1] holds the place number written in setNumericPanel. If it cannot be parsed,
            // place 3 is assumed.
            if (!int.TryParse(((KeyValuePair<string[], int>)button.Tag).Key[1], out digit))
            {
                digit = 3;
            }

            if (_digiButton_Dic.ContainsKey(digit))
            {
                // Clears every other button of this place so that only one stays selected; the
                // pressed button itself is not changed here.
                _digiButton_Dic[digit].Where(button_ => button_ != button).ToList().ForEach(button_ =>
                {
                    button_.IsSelected = false;
                });
                // divnum is 10^place, so mod is the part of _value at this place and below.
                int divnum = System.Linq.Enumerable.Repeat(10, digit).Aggregate((work, element) => (work * element));
                int other = 0;
                int mod = _value % divnum;
                // Uses the same empty-sequence guard as SetButtonList: other is 1 for the ones
                // place and 10^(place−1) for any other place.
                if ((digit - 1) <= 0)
                {
                    other = 1;
                }
                else
                {
                    other = System.Linq.Enumerable.Repeat(10, digit - 1).Aggregate((work, element) => (work * element));
                }
                // Replaces only this place's digit: it removes the low part, adds back the places
                // below, then adds the new digit times its weight. With _value 305 and 7 pressed
                // in place 2: divnum 100, mod 5, other 10, so 305−5+5+70 = 375.
                _value = _value - mod + (mod % other) + (v_ * other);
            }

            // The new whole value is written into the pressed button's Tag so the outer callback
            // can read key, place and value from sender. The other buttons keep their older Tag
            // values.
            button.Tag = new KeyValuePair<string[], int>(new string[] { _variableKey, digit.ToString() }, _value);
            _callbackButton_IsPressedChanged(sender, e);
        }

        /// <summary>
        /// ボタン部品設定
        /// </summary>
        /// <param name="columnparam">列数</param>
        /// <param name="digit">桁数</param>
        /// <returns></returns>
        private List<ColorSelectableButton> setNumericPanel(int columnparam, int digit)
        {
            List<ColorSelectableButton> _ColorSelectableButtonlist = new List<ColorSelectableButton>();
            string labelparam = "";
            //Columnによって10の位～、100の位～、1000の位～となるよう調整
            int digittemp = digit - columnparam;
            Label label = new Label();
            // PadRight pads "1" with zeros to digittemp characters, so place 1 gives "1" and place
            // 3 gives "100". digittemp turns the panel index back into the place number.
            labelparam = "1".PadRight(digittemp, '0');
            label.Content = labelparam + "の位";
            label.Style = FindResource("SettingLabel") as Style;
            maingrid.Children.Add(label);
            // Panels use only the even columns, leaving the odd columns as spacers from
            // set_MainGrid.
            Grid.SetColumn(label, (columnparam) * 2);
            Grid.SetRow(label, 0);

            // Each panel gets its own grid of 2 columns by 5 rows for its ten buttons.
            Grid buttongrid = new Grid();
            buttongrid.ColumnDefinitions.Add(new ColumnDefinition());
            buttongrid.ColumnDefinitions.Add(new ColumnDefinition());
            buttongrid.RowDefinitions.Add(new RowDefinition());
            buttongrid.RowDefinitions.Add(new RowDefinition());
            buttongrid.RowDefinitions.Add(new RowDefinition());
            buttongrid.RowDefinitions.Add(new RowDefinition());
            buttongrid.RowDefinitions.Add(new RowDefinition());
            maingrid.Children.Add(buttongrid);
            Grid.SetColumn(buttongrid, (columnparam) * 2);
            Grid.SetRow(buttongrid, 1);

            //各ボタンを設定
            KeyValuePair<string[], int> tag = new KeyValuePair<string[], int>(new string[] { _variableKey, digittemp.ToString() }, 0);

            // The tag is a struct, so each button holds its own copy, but all ten copies share one
            // array holding the variable key and place number. Its value part stays 0 until a
            // press rewrites it.
            for (var number = 0; number < 10; number++)
            {
                //ボタンを設定
                ColorSelectableButton _colorSelectableButtonTime = new ColorSelectableButton();
                _colorSelectableButtonTime.Style = FindResource("ScriptEditVariableButtonStyle") as Style;
                // NaN clears any fixed width, so the button is sized by layout.
                _colorSelectableButtonTime.Width = double.NaN;
                _colorSelectableButtonTime.Margin = new System.Windows.Thickness(0,5,5,0);
                _colorSelectableButtonTime.Content = number;
                _colorSelectableButtonTime.Tag = tag;
                buttongrid.Children.Add(_colorSelectableButtonTime);
                // Buttons run two per row: 0 and 1 on the top row, 8 and 9 on the bottom row.
                Grid.SetColumn(_colorSelectableButtonTime, number % 2);
                Grid.SetRow(_colorSelectableButtonTime, number / 2);
                _ColorSelectableButtonlist.Add(_colorSelectableButtonTime);
                // Every digit button shares Button_IsPressedChanged, which tells the places apart
                // by each button's Tag.
                _colorSelectableButtonTime.IsPressedChanged += Button_IsPressedChanged;
            }
            // The list is in order 0 to 9, which SetButtonList relies on when it indexes by digit.
            return _ColorSelectableButtonlist;
        }
        #endregion
        #endregion
    }
}
