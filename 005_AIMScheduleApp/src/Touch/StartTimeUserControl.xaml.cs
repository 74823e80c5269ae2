/*
 * A touch picker for a start time: it lays out 24 hour, 60 minute and 60 second buttons in three
 * grids, preselects the buttons that match the "H:M:S" string it was given, and keeps one
 * selection per group. Each press updates the matching field among _hour, _min and _sec and sends
 * the joined time back through the callback. The constructor must set _startTime before
 * CreateTimeVariableButton runs, because the preselection reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Broadcasting;

namespace AIM.ScheduleApp.Touch
{
    public partial class StartTimeUserControl : UserControl
    {
        /// <summary>
        /// These hold the current selection. The start string seeds them, each press updates them,
        /// and together they form the string passed to the callback.
        /// </summary>
        private int _hour;
        private int _min;
        private int _sec;

        public StartTimeUserControl(System.Action<String> callback, string startTime)
        {
            InitializeComponent();

            // Set before the buttons are built because CreateTimeVariableButton parses it to
            // choose the preselected buttons.
            _startTime = startTime;
            CreateTimeVariableButton();
            _callback = callback;
        }

        private List<IXTERIX.Wpf.Controls.ColorSelectableButton> _buttons_hour = new List<IXTERIX.Wpf.Controls.ColorSelectableButton>();
        private List<IXTERIX.Wpf.Controls.ColorSelectableButton> _buttons_min = new List<IXTERIX.Wpf.Controls.ColorSelectableButton>();
        private List<IXTERIX.Wpf.Controls.ColorSelectableButton> _buttons_sec = new List<IXTERIX.Wpf.Controls.ColorSelectableButton>();
        private string _startTime;
        private Action<String> _callback;

        private void CreateTimeVariableButton()
        {
            // Builds one styled button labelled with its number. Button_IsPressedChanged later
            // parses that label back to an int, so it must stay the plain number.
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

            // With no start string this stays at midnight, so hour 0, minute 0 and second 0 are
            // preselected.
            DateTime? dt = new DateTime();
            if (_startTime != null)
            {
                // Expects at least three colon-separated parts. A part that fails to parse leaves
                // its field at 0, and a value outside a valid hour, minute or second makes the
                // DateTime constructor throw. For example "7:30:x" gives 7, 30 and 0.
                var sendTimes = _startTime.Split(':');
                int.TryParse(sendTimes[0], out _hour);
                int.TryParse(sendTimes[1], out _min);
                int.TryParse(sendTimes[2], out _sec);
                dt = new DateTime(1, 1, 1, _hour, _min, _sec);
            }

            Enumerable.Range(0, 24).ToList().ForEach(
                hour =>
                {
                    var button = createButton(40, hour);

                    _buttons_hour.Add(button);
                    // Four columns by six rows; hour 13 lands in column 1, row 3.
                    Grid.SetColumn(button, hour % 4);
                    Grid.SetRow(button, hour / 4);

                    m_hour.Children.Add(button);

                    if (dt != null)
                    {
                        if (hour == dt.Value.Hour)
                        {
                            button.IsSelected = true;
                        }
                    }
                }
            );

            Enumerable.Range(0, 60).ToList().ForEach(
                minute =>
                {
                    var button = createButton(40, minute);

                    _buttons_min.Add(button);
                    // Ten columns by six rows; minute 37 lands in column 7, row 3.
                    Grid.SetColumn(button, minute % 10);
                    Grid.SetRow(button, minute / 10);

                    m_minute.Children.Add(button);

                    if (dt != null)
                    {
                        if (minute == dt.Value.Minute)
                        {
                            button.IsSelected = true;
                        }
                    }
                }
            );

            Enumerable.Range(0, 60).ToList().ForEach(
                sec =>
                {
                    var button = createButton(50, sec);

                    _buttons_sec.Add(button);
                    // Same ten-by-six layout as the minutes, with wider buttons.
                    Grid.SetColumn(button, sec % 10);
                    Grid.SetRow(button, sec / 10);

                    m_sec.Children.Add(button);

                    if (dt != null)
                    {
                        if (sec == dt.Value.Second)
                        {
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
            int sec = 00;

            if (_buttons_hour.Contains(target))
            {
                // Clearing every other hour button means only the pressed hour button can stay
                // selected, as in a radio group.
                _buttons_hour.Where(button => button != target).ToList().ForEach(button => button.IsSelected = false);

                if (int.TryParse(target.Content as string, out val))
                {
                    hour = val;
                    _hour = val;
                }

                var dt = new DateTime(year, month, day, hour, _min, 0);
            }
            else if (_buttons_min.Contains(target))
            {
                _buttons_min.Where(button => button != target).ToList().ForEach(button => button.IsSelected = false);

                if (int.TryParse(target.Content as string, out val))
                {
                    min = val;
                    _min = val;
                }

                var dt = new DateTime(year, month, day, _hour, min, 0);
            }
            else if (_buttons_sec.Contains(target))
            {
                _buttons_sec.Where(button => button != target).ToList().ForEach(button => button.IsSelected = false);

                if (int.TryParse(target.Content as string, out val))
                {
                    sec = val;
                    _sec = val;
                }

                var dt = new DateTime(year, month, day, _hour, _min, sec);
            }
            // Runs for every press event, whichever group it came from. The parts are not
            // zero-padded, so 9:05:00 is sent as "9:5:0", which the split in
            // CreateTimeVariableButton still reads back.
            _callback(_hour + ":" + _min + ":" + _sec);
        }
    }
}
