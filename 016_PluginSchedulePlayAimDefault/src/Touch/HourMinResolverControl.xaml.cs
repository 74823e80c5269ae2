/*
 * Builds a touch picker of 24 hour buttons and 60 minute buttons for a DateTime kept in
 * business.Data, and writes each pick back into that DateTime. Prepare reads the stored value
 * under "time" or the configured key, creates the buttons, preselects the ones matching that
 * value, and attaches to every button a handler made by GetButton_IsPressedChanged. The two button
 * lists are state shared with the handler, which uses them to tell whether an hour or a minute was
 * pressed and to clear the other selections in that group. After writing the new value, the
 * handler calls the result callback with an empty string and null.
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
    /// HourMinResolverControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HourMinResolverControl : UserControl
    {
        /// <summary>
        /// The 24 hour buttons, kept so the press handler can recognise an hour press and deselect
        /// the other hours.
        /// </summary>
        private List<ColorSelectableButton> _buttons_hour = new List<ColorSelectableButton>();
        /// <summary>
        /// The 60 minute buttons, used the same way for minute presses.
        /// </summary>
        private List<ColorSelectableButton> _buttons_min = new List<ColorSelectableButton>();

        public HourMinResolverControl()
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
            DateTime? dt = null;
            // "time" is checked before the configured key, so when both entries exist the "time"
            // value is the one shown.
            var keys = new string[] { "time", searchinfo["key"] };
            var key = keys.Where(obj => business.Data.ContainsKey(obj)).FirstOrDefault();
            if (key != null)
            {
                // If the stored value is not a DateTime, dt stays null and no button starts
                // selected.
                dt = business.Data[key] as DateTime?;
            }
            // Tag keeps the number as an int so the handler can read it back, and Content shows
            // it. Each button gets its own handler closure bound to the same business, searchinfo
            // and callback.
            Func<int, int, ColorSelectableButton> createButton = (width, param) =>
            {
                var button = new ColorSelectableButton
                {
                    Style = this.FindResource("ScriptEditVariableButtonStyle") as Style,
                    Width = width,
                    Content = param.ToString(),
                    Tag = param
                };

                button.IsPressedChanged += this.GetButton_IsPressedChanged(business, searchinfo, resultCallback);

                return button;
            };

            Enumerable.Range(0, 24).ToList().ForEach(hour =>
            {
                var button = createButton(50, hour);
                this._buttons_hour.Add(button);
                // The grid is 4 columns by 6 rows, so hour 13 goes to column 1, row 3.
                Grid.SetColumn(button, hour % 4);
                Grid.SetRow(button, hour / 4);

                // 親に登録
                this.m_hour.Children.Add(button);
                if (dt.HasValue)
                {
                    if (hour == dt.Value.Hour)
                    {
                        button.IsSelected = true;
                    }
                }
            });

            Enumerable.Range(0, 60).ToList().ForEach(minute =>
            {
                var button = createButton(50, minute);
                this._buttons_min.Add(button);
                // The grid is 10 columns by 6 rows, so minute 37 goes to column 7, row 3.
                Grid.SetColumn(button, minute % 10);
                Grid.SetRow(button, minute / 10);

                // 親に登録
                this.m_minute.Children.Add(button);

                if (dt.HasValue)
                {
                    if (minute == dt.Value.Minute)
                    {
                        button.IsSelected = true;
                    }
                }
            });
        }

        /// <summary>
        /// ボタンPush時の処理
        /// </summary>
        private ColorSelectableButton.IsPressedChangedEventHandler GetButton_IsPressedChanged(Business business, Dictionary<string, string> searchinfo, Action<string, Dictionary<string, string>> callback)
        {

            return (sender, e) =>
            {
                var target = sender as ColorSelectableButton;
                var value = (target.Tag as int?);

                // Only buttons made by createButton carry an int Tag, and any other sender is
                // ignored.
                if (!value.HasValue)
                {
                    return;
                }

                // These defaults apply when nothing is stored yet. Pressing hour 9 first then
                // stores 0001-01-01 09:00.
                int year = 1;
                int month = 1;
                int day = 1;
                int hour = 0;
                int min = 0;


                DateTime? dt = null;
                var keys = new string[] { "time", searchinfo["key"] };
                // Writes back under whichever key was found, "time" first. When neither key
                // exists, the configured key is used.
                var key = keys.Where(obj => business.Data.ContainsKey(obj)).FirstOrDefault() ?? searchinfo["key"];
                // The fallback key may not exist yet on the first press, so it is checked before
                // reading.
                if (business.Data.ContainsKey(key))
                {
                    dt = business.Data[key] as DateTime?;
                }
                // DataからUIパラメータへ
                if (dt.HasValue)
                {
                    year = dt.Value.Year;
                    month = dt.Value.Month;
                    day = dt.Value.Day;
                    hour = dt.Value.Hour;
                    min = dt.Value.Minute;
                }


                // An hour press deselects the other hour buttons but leaves the minute selection
                // alone. The date and minute are kept, and seconds are always reset to 0.
                if (this._buttons_hour.Contains(target))
                {
                    this._buttons_hour
                        .Where(button => !(button == target))
                        .ToList()
                        .ForEach(button => button.IsSelected = false);

                    // UIパラメータからDataへ
                    business.Data[key] = new DateTime(year, month, day, value.Value, min, 0);
                }
                else if (this._buttons_min.Contains(target))
                {
                    this._buttons_min
                        .Where(button => !(button == target))
                        .ToList()
                        .ForEach(button => button.IsSelected = false);

                    // UIパラメータからDataへ
                    business.Data[key] = new DateTime(year, month, day, hour, value.Value, 0);
                }
                // This runs after any press with an int Tag, even if the button is in neither
                // list.
                callback.Invoke("", null);
            };
        }
    }
}
