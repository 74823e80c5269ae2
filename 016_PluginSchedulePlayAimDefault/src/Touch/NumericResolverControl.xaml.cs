/*
 * Builds a number pad with one column per decimal digit (1 to 4, default 3) for an integer stored
 * as a string in business.Data under searchinfo["key"]. Prepare reads the digit count and current
 * value, lays out maingrid with set_MainGrid, then creates and preselects the buttons through
 * SetButtonList and setNumericPanel. After that it attaches a press handler to every button.
 * _digiButton_Dic is the state shared by the builder and the handler: it maps each place to its
 * ten buttons. A press replaces only that place's digit in the stored value, writes the result
 * back as a string, and calls the result callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using IXTERIX.Broadcasting;
using IXTERIX.Wpf.Controls;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// NumericResolverControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NumericResolverControl : UserControl
    {
        /// <summary>
        /// The key is the place index, counted from 1 for ones, 2 for tens, and so on. The list
        /// index equals the button's digit, so [p][d] is the button for digit d at place p.
        /// </summary>
        private Dictionary<int, List<ColorSelectableButton>> _digiButton_Dic = new Dictionary<int, List<ColorSelectableButton>>();

        public NumericResolverControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// UIにリストをセットする
        /// </summary>
        public void Prepare(Business business,
            Dictionary<string, string> searchinfo,
            Func<string, string, string> converter,
            Action<string, Dictionary<string, string>> resultCallback)
        {
            var key = searchinfo["key"];
            var digit = 3;
            if (searchinfo.ContainsKey("digit"))
            {
                // A failed parse sets digit to 0, which the range check then turns into 3. "5"
                // also becomes 3.
                int.TryParse(searchinfo["digit"], out digit);
                if(digit <1 || digit > 4)
                {
                    digit = 3;
                }
            }

            // DataからUIパラメータへ
            int dtValue = 0;
            if (business.Data.ContainsKey(key))
            {
                if(business.Data[key] != null)
                {
                    // An unparseable value leaves dtValue at 0, so every column starts on 0.
                    int.TryParse(business.Data[key], out dtValue);
                }
            }

            // The grid columns must exist before the panels are placed into them.
            set_MainGrid(digit);
            SetButtonList(digit, dtValue);

            foreach(KeyValuePair<int, List<ColorSelectableButton>>kvpair in _digiButton_Dic)
            {
                foreach(var button in kvpair.Value)
                {
                    button.IsPressedChanged += GetButton_IsPressedChanged(business, searchinfo, converter, resultCallback);
                }
                
            }

        }
        /// <summary>
        /// ボタンPush時の処理
        /// </summary>
        private ColorSelectableButton.IsPressedChangedEventHandler GetButton_IsPressedChanged(Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter, Action<string, Dictionary<string, string>> callback)
        {

            return (sender, e) =>
            {
                // Content holds the digit 0 to 9, and Tag holds the place index set by
                // setNumericPanel.
                var targetButton = sender as ColorSelectableButton;
                var selectIntValue = Convert.ToInt32(targetButton.Content);
                var selectedColumn = Convert.ToInt32(targetButton.Tag);
                var key = searchinfo["key"];

                // DataからUIパラメータへ
                int dtValue = 0;
                // The stored value is read again on every press, so digits chosen earlier in other
                // columns are kept.
                if (business.Data.ContainsKey(key))
                {
                    if(business.Data[key] != null)
                    {
                        int.TryParse(business.Data[key], out dtValue);
                    }
                }

                if(_digiButton_Dic.ContainsKey(selectedColumn))
                {
                    _digiButton_Dic[selectedColumn]
                        .Where(button => !(button == targetButton) ).
                        ToList().ForEach(button => button.IsSelected = false);

                    // This multiplies selectedColumn copies of 10, giving 10 to the power
                    // selectedColumn. Keys start at 1, so the sequence is never empty.
                    int devided = System.Linq.Enumerable.Repeat(10, selectedColumn).Aggregate((work, element) => work * element);



                    // データ変換　selectedColumn = 2のときdevided=100
                    // 下の位は元の値
                    // 上の位はそのまま

                    int dtupper = dtValue % devided;
                    int dtdevider = 0;
                    // The ones place uses divisor 1 because Aggregate without a seed throws on the
                    // empty sequence Repeat(10, 0).
                    if (selectedColumn - 1 <= 0)
                    {
                        dtdevider = 1;
                    }
                    else
                    {
                        dtdevider = System.Linq.Enumerable.Repeat(10, selectedColumn - 1).Aggregate((work, element) => work * element);
                    }

                    // For example, take 345 with 7 pressed in the tens place. Then devided is 100,
                    // dtupper is 45 and dtdevider is 10, so the result is 300 + 5 + 70 = 375.
                    // Digits above the shown columns are kept because only the part below devided
                    // is rebuilt.
                    dtValue = (dtValue - dtupper) + (dtupper % dtdevider)
                        + (selectIntValue * dtdevider);



                    // UIパラメータからDataへ

                    business.Data[key] = dtValue.ToString();
                    callback.Invoke("", null);
                }
            };
        }
        #region 数字桁+桁数を指定して、パネルを作る
        /// <summary>
        /// For n digits this makes n star-4 digit columns with n-1 star-1 gap columns between them,
        /// so 3 digits give 5 columns and the panels sit at columns 0, 2 and 4. Row 0 sizes to the
        /// labels, and row 1 takes the buttons.
        /// </summary>
        private void set_MainGrid(int digit)
        {
            int digitParam = digit - 1;
            for (int digidx = 0; digidx < digit; ++digidx)
            {
                maingrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });

                if (digitParam > 0)
                {
                    maingrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    digitParam--;
                }
            }

            var rd = new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) };
            var rd2 = new RowDefinition();
            maingrid.RowDefinitions.Add(rd);
            maingrid.RowDefinitions.Add(rd2);



        }
        private void SetButtonList(int digit, int value_)
        {
            int d = value_;


            for (int digidx = 0; digidx < digit; ++digidx)
            {
                var dgIndex = digidx + 1;
                // The highest place goes leftmost. With 3 digits, the ones place (dgIndex 1) gets
                // colParam 2, which is grid column 4.
                var colParam = digit - dgIndex;
                this._digiButton_Dic[dgIndex] = setNumericPanel(colParam, digit);

                int selectedRow = 0;
                int devided = 0;
                if (dgIndex - 1 <= 0)
                {
                    devided = 1;
                }
                else
                {
                    devided = System.Linq.Enumerable.Repeat(10, dgIndex - 1).Aggregate((work, element) => work * element);
                }
                // This picks the digit at this place. For 345 at dgIndex 2, (345 / 10) % 10 gives
                // 4, so button 4 is selected.
                selectedRow = (d / devided) % 10;

                if (this._digiButton_Dic.ContainsKey(dgIndex))
                {
                    this._digiButton_Dic[dgIndex][selectedRow].IsSelected = true;
                }


            }
        }
        /// <summary>
        /// ボタンパネルを作成する
        /// </summary>
        private List<ColorSelectableButton> setNumericPanel(int columnparam, int digit)
        {
            List<ColorSelectableButton> buttonList = new List<ColorSelectableButton>();

            
            string digigitvalue = "";
            // Because the caller passes colParam = digit - dgIndex, units equals dgIndex. The
            // label pads "1" to that length, so place 3 reads "100の位".
            var units = digit - columnparam;

            var label = new Label();
            digigitvalue = "1".PadRight(units, '0');
            label.Content = digigitvalue + "の位";
            label.Style = this.FindResource("SettingLabel") as Style;

            maingrid.Children.Add(label);
            Grid.SetColumn(label, columnparam * 2);
            Grid.SetRow(label, 0);

            var digigridGrid = new Grid();
            digigridGrid.ColumnDefinitions.Add(new ColumnDefinition());
            digigridGrid.ColumnDefinitions.Add(new ColumnDefinition());
            digigridGrid.RowDefinitions.Add(new RowDefinition());
            digigridGrid.RowDefinitions.Add(new RowDefinition());
            digigridGrid.RowDefinitions.Add(new RowDefinition());
            digigridGrid.RowDefinitions.Add(new RowDefinition());
            digigridGrid.RowDefinitions.Add(new RowDefinition());
            maingrid.Children.Add(digigridGrid);

            Grid.SetColumn(digigridGrid, columnparam * 2);
            Grid.SetRow(digigridGrid, 1);
            // The ten buttons are laid out 2 across by 5 down, so 7 lands in column 1, row 3. Tag
            // = units tells the handler which place was pressed.
            for (int idx = 0; idx < 10; idx++)
            {
                var button = new ColorSelectableButton
                {
                    Style = this.FindResource("ScriptEditVariableButtonStyle") as Style,
                    Width = double.NaN,
                    Margin = new Thickness(0, 0, 5, 0),
                    Content = idx,
                    Tag = units
                };

                digigridGrid.Children.Add(button);
                Grid.SetColumn(button, idx % 2);
                Grid.SetRow(button, idx / 2);
                buttonList.Add(button);

            }

            return buttonList;
        }
        #endregion
    }


}
