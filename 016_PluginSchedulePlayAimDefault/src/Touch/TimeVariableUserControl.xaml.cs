/*
 * Lets the user pick a time of day from 24 hour buttons and 60 minute buttons, preselected from
 * the value stored under a key in business.Data. Each group allows only one selection. On every
 * press the chosen hour and minute are combined into a DateTime and written, with the key, into
 * the pressed button's Tag. The press is then forwarded to the callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Broadcasting;
using IXTERIX.Wpf.Controls;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    public partial class TimeVariableUserControl : UserControl
    {
        /// <summary>
        /// Hold the hour and minute buttons in value order, so a press can be matched to its group.
        /// </summary>
        private readonly List<ColorSelectableButton> _buttons_hour = new List<ColorSelectableButton>();
        private readonly List<ColorSelectableButton> _buttons_min = new List<ColorSelectableButton>();
        private Action<object, DependencyPropertyChangedEventArgs> _callbackButton_IsPressedChanged;
        /// <summary>
        /// Store the last chosen hour and minute, so a press in one group can be combined with the
        /// other group's current choice.
        /// </summary>
        private int _hour;
        private int _min;
        private string _variableKey;

        public TimeVariableUserControl(Action<object, DependencyPropertyChangedEventArgs> button_IsPressedChanged, Business business, string key)
        {
            InitializeComponent();

            DateTime? dt = null;

            _variableKey = key;

            // A value that is not a DateTime gives null, and no time is then preselected from the
            // data.
            dt = business.Data.FirstOrDefault(n => n.Key == _variableKey).Value as DateTime?;

            CreateTimeVariableButton(dt);

            _callbackButton_IsPressedChanged = button_IsPressedChanged;
        }

        private void CreateTimeVariableButton(DateTime? dt)
        {
            Func<int, int, ColorSelectableButton> createButton = (width, param) =>
            {
                var button = new ColorSelectableButton
                {
                    Style = FindResource("ScheduleScriptEditVariableButtonStyle") as Style,
                    Width = width,
                    Margin = new Thickness(0, 5, 5, 0),
                    Content = param.ToString()
                };
                button.IsPressedChanged += Button_IsPressedChanged;

                return button;
            };

            // With no stored time, default(DateTime) is used, so 00:00 is preselected.
            if (!dt.HasValue) dt = new DateTime();

            Enumerable.Range(0, 24).ToList().ForEach((hour) =>
            {
                var button = createButton(50, hour);
                _buttons_hour.Add(button);
                // Lays the hours out in 4 columns by 6 rows. For example, hour 13 goes to column
                // 1, row 3.
                Grid.SetColumn(button, hour % 4);
                Grid.SetRow(button, hour / 4);

                m_hour.Children.Add(button);

                if (dt.HasValue)
                    if (hour == dt.Value.Hour)
                    {
                        _hour = hour;
                        button.IsSelected = true;
                    }
            });

            Enumerable.Range(0, 60).ToList().ForEach((minute) =>
            {
                var button = createButton(50, minute);
                _buttons_min.Add(button);

                // Lays the minutes out in 10 columns by 6 rows. For example, minute 37 goes to
                // column 7, row 3.
                Grid.SetColumn(button, minute % 10);
                Grid.SetRow(button, minute / 10);

                m_minute.Children.Add(button);

                if (dt.HasValue)
                    if (minute == dt.Value.Minute)
                    {
                        _min = minute;
                        button.IsSelected = true;
                    }
            });
        }

        private void Button_IsPressedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var target = sender as ColorSelectableButton;
            DateTime dt = new DateTime();
            int param = 0;

            // The date part is fixed at 0001-01-01, so only the hour and minute carry meaning.
            int y = 1, m = 1, d = 1, h = 0, min = 0, s = 0;

            if (_buttons_hour.Contains(target))
            {
                // Deselects every other hour button, so only one hour stays selected.
                _buttons_hour.Where(button => button != target).ToList().ForEach(button => button.IsSelected = false);
                if (Int32.TryParse((string)target.Content, out param))
                {
                    h = param;
                    _hour = param;
                }
                // Combines the new hour with the remembered minute. For example, if _min is 30 and
                // "7" is pressed, the result is 07:30.
                dt = new DateTime(y, m, d, h, _min, s);
            }
            else if (_buttons_min.Contains(target))
            {
                _buttons_min.Where(button => button != target).ToList().ForEach(button => button.IsSelected = false);
                if (Int32.TryParse((string)target.Content, out param))
                {
                    min = param;
                    _min = param;
                }
                // Combines the remembered hour with the new minute.
                dt = new DateTime(y, m, d, _hour, min, s);
            }

            // A sender in neither list leaves dt at 00:00. The time is stored with ToString(), so
            // its format follows the current culture.
            target.Tag = new KeyValuePair<string, string>(_variableKey, dt.ToString());

            // The callback runs after the Tag is set, so it can read the key and the time from the
            // sender.
            _callbackButton_IsPressedChanged(sender, e);
        }
    }
}
