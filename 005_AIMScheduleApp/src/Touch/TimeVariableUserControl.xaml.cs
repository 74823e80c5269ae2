/*
 * A touch picker for an hour and minute stored under one key in business.Data: it builds 24 hour
 * and 60 minute buttons, preselects the stored time and keeps one selection per group. Each press
 * records the new time on the pressed button's Tag as a key/text pair. It then hands the event to
 * the caller's handler, which can read that Tag from the sender. Seconds are never offered and are
 * written as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using IXTERIX.Broadcasting;

namespace AIM.ScheduleApp.Touch
{
    /// <summary>
    /// TimeVariableUserControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TimeVariableUserControl : UserControl
    {
        /// <summary>
        /// The caller's handler. It runs after the Tag is set, so it sees the updated value.
        /// </summary>
        private Action<object, DependencyPropertyChangedEventArgs> _callbackButton_IsPressedChanged;
        /// <summary>
        /// Last chosen hour and minute. A press in one group is combined with the stored value of
        /// the other.
        /// </summary>
        private int _hour;
        private int _min;

        public TimeVariableUserControl(
            Action<object, DependencyPropertyChangedEventArgs> button_IsPressedChanged,
            Business business,
            string key)
        {
            InitializeComponent();

            DateTime? dt = new DateTime();
            _variableKey = key;
            // A value that is not a DateTime becomes null through the as cast, and
            // CreateTimeVariableButton then falls back to midnight.
            dt = business.Data.FirstOrDefault(n => n.Key == _variableKey).Value as DateTime?;

            CreateTimeVariableButton(dt);
            _callbackButton_IsPressedChanged = button_IsPressedChanged;
        }

        private List<IXTERIX.Wpf.Controls.ColorSelectableButton> _buttons_hour = new List<IXTERIX.Wpf.Controls.ColorSelectableButton>();
        private List<IXTERIX.Wpf.Controls.ColorSelectableButton> _buttons_min = new List<IXTERIX.Wpf.Controls.ColorSelectableButton>();

        private string _variableKey;

        private void CreateTimeVariableButton(DateTime? dt)
        {
            Func<int, int, IXTERIX.Wpf.Controls.ColorSelectableButton> createButton = (width, param) =>
            {
                var button = new IXTERIX.Wpf.Controls.ColorSelectableButton
                {
                    Style = FindResource("ScriptEditVariableButtonStyle") as Style,
                    Width = width,
                    Margin = new Thickness(0.0, 5.0, 5.0, 0.0),
                    Content = param.ToString()
                };

                button.IsPressedChanged += Button_IsPressedChanged;

                return button;
            };

            // Null falls back to the default DateTime, 00:00, so hour 0 and minute 0 are
            // preselected and the fields stay 0.
            if (dt == null)
            {
                dt = new DateTime();
            }

            Enumerable.Range(0, 24).ToList().ForEach(
                hour =>
                {
                    var button = createButton(50, hour);

                    _buttons_hour.Add(button);
                    Grid.SetColumn(button, hour % 4);
                    Grid.SetRow(button, hour / 4);

                    m_hour.Children.Add(button);

                    if (dt != null)
                    {
                        if (hour == dt.Value.Hour)
                        {
                            // Seeds the field so the first press in the other group combines with
                            // the stored time. For example, a stored 14:25 followed by a press on
                            // minute 40 gives 14:40.
                            _hour = hour;
                            button.IsSelected = true;
                        }
                    }
                }
            );

            Enumerable.Range(0, 60).ToList().ForEach(
                minute =>
                {
                    var button = createButton(50, minute);

                    _buttons_min.Add(button);
                    Grid.SetColumn(button, minute % 10);
                    Grid.SetRow(button, minute / 10);

                    m_minute.Children.Add(button);

                    if (dt != null)
                    {
                        if (minute == dt.Value.Minute)
                        {
                            _min = minute;
                            button.IsSelected = true;
                        }
                    }
                }
            );
        }

        private void Button_IsPressedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var target = sender as IXTERIX.Wpf.Controls.ColorSelectableButton;
            int val = 0;
            int year = 1;
            int month = 1;
            int day = 1;
            int hour = 0;
            int min = 0;

            // Stays at the default DateTime if the sender belongs to neither group.
            DateTime dt = new DateTime();

            if (_buttons_hour.Contains(target))
            {
                _buttons_hour.Where(button => button != target).ToList().ForEach(button => button.IsSelected = false);

                if (int.TryParse(target.Content as string, out val))
                {
                    hour = val;
                    _hour = val;
                }

                // Year, month and day are fixed at 1; only the hour and minute vary.
                dt = new DateTime(year, month, day, hour, _min, 0);
            }
            else if (_buttons_min.Contains(target))
            {
                _buttons_min.Where(button => button != target).ToList().ForEach(button => button.IsSelected = false);

                if (int.TryParse(target.Content as string, out val))
                {
                    min = val;
                    _min = val;
                }

                dt = new DateTime(year, month, day, _hour, min, 0);
            }

            // The text comes from DateTime.ToString in the current culture, so its format depends
            // on the machine's culture settings. Whoever reads the Tag must parse it the same way.
            target.Tag = new KeyValuePair<string, string>(_variableKey, dt.ToString());

            _callbackButton_IsPressedChanged(sender, e);
        }
    }
}
