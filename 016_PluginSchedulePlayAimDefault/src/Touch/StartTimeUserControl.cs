/*
 * Lets a touch user pick a start time from three grids of toggle buttons: hours 0–23, minutes 0–59
 * and seconds 0–59. A start time string in "h:m:s" form, if given, chooses the button selected at
 * start in each grid. When any button's pressed state changes, the other buttons in its grid are
 * deselected and the number on it is saved. The whole time is then passed to the callback as
 * "h:m:s".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Wpf.Controls;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public partial class StartTimeUserControl : UserControl
    {
        private List<ColorSelectableButton> _buttons_hour = new List<ColorSelectableButton>();
        private List<ColorSelectableButton> _buttons_min = new List<ColorSelectableButton>();
        private List<ColorSelectableButton> _buttons_sec = new List<ColorSelectableButton>();
        private int _hour;
        private int _min;
        private int _sec;
        /// <summary>
        /// Split on ':' and read as three parts, so a non-null value needs at least two colons.
        /// </summary>
        private string _startTime;

        private Action<string> _callback;

        public StartTimeUserControl(Action<string> callback, string startTime)
        {
            InitializeComponent();
            _startTime = startTime;
            CreateTimeVariableButton();
            _callback = callback;
        }

        private void CreateTimeVariableButton()
        {
            Func<int, int, ColorSelectableButton> createButton = (width, param) =>
            {
                // Content is the number as a string, which Button_IsPressedChanged parses back
                // into the hour, minute or second.
                var button = new ColorSelectableButton()
                {
                    Style = FindResource("ScheduleScriptEditVariableButtonStyle") as Style,
                    Width = width,
                    Margin = new Thickness(0, 5, 5, 0),
                    Content = param.ToString()
                };

                button.IsPressedChanged += Button_IsPressedChanged;
                return button;
            };
            // With no start time, dt stays at DateTime's default of midnight, so the 0 button in
            // each grid starts selected.
            DateTime? dt = new DateTime();
            if (_startTime != null)
            {
                var startTimes = _startTime.Split(':');
                // A part that fails to parse leaves the field at 0; for example "7:5:30" gives 7,
                // 5 and 30, while "7:x:30" gives 7, 0 and 30.
                int.TryParse(startTimes[0], out _hour);
                int.TryParse(startTimes[1], out _min);
                int.TryParse(startTimes[2], out _sec);
                // The DateTime constructor throws if a part is out of range, such as an hour of
                // 24.
                dt = new DateTime(1, 1, 1, _hour, _min, _sec);
            }


            // Four columns by six rows; for example hour 13 goes to column 1, row 3.
            Enumerable.Range(0, 24).ToList().ForEach((hour) =>
            {
                var button = createButton(40, hour);
                _buttons_hour.Add(button);
                Grid.SetColumn(button, hour % 4);
                Grid.SetRow(button, hour / 4);
                m_hour.Children.Add(button);

                if (dt.HasValue)
                {
                    if (hour == dt.Value.Hour)
                    {
                        button.IsSelected = true;
                    }
                }
            });

            // Ten columns by six rows; for example minute 37 goes to column 7, row 3.
            Enumerable.Range(0, 60).ToList().ForEach((minute) =>
            {
                var button = createButton(40, minute);
                _buttons_min.Add(button);
                Grid.SetColumn(button, minute % 10);
                Grid.SetRow(button, minute / 10);
                m_minute.Children.Add(button);
                if (dt.HasValue)
                {
                    if (minute == dt.Value.Minute)
                    {
                        button.IsSelected = true;
                    }
                }
            });

            // Same layout as the minutes, but with wider buttons.
            Enumerable.Range(0, 60).ToList().ForEach((sec) =>
            {
                var button = createButton(50, sec);
                _buttons_sec.Add(button);
                Grid.SetColumn(button, sec % 10);
                Grid.SetRow(button, sec / 10);
                m_sec.Children.Add(button);
                if (dt.HasValue)
                {
                    if (sec == dt.Value.Second)
                    {
                        button.IsSelected = true;
                    }
                }
            });
        }

        /// <summary>
        /// Finds the button's grid by checking which list holds it, which keeps at most one button
        /// selected per grid.
        /// </summary>
        private void Button_IsPressedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var target = sender as ColorSelectableButton;

            int timeValue = 0;

            if (_buttons_hour.Contains(target))
            {
                _buttons_hour.Where(button => button != target).ToList().ForEach(button => button.IsSelected = false);
                if (int.TryParse((string)target.Content, out timeValue))
                {
                    _hour = timeValue;
                }
            }
            else if (_buttons_min.Contains(target))
            {
                _buttons_min.Where(button => button != target).ToList().ForEach(button=> button.IsSelected = false);
                if (int.TryParse((string)target.Content, out timeValue))
                {
                    _min = timeValue;
                }
            }
            else if (_buttons_sec.Contains(target))
            {
                _buttons_sec.Where(button => button != target).ToList().ForEach(button => button.IsSelected = false);
                if (int.TryParse((string)target.Content, out timeValue))
                {
                    _sec = timeValue;

                }
            }
            // Values are not zero-padded, so 7:05:30 is sent as "7:5:30", the same form the
            // constructor parses.
            _callback(_hour + ":" + _min + ":" + _sec);
        }
    }
}
