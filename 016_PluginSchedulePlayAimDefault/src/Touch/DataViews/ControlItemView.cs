/*
 * Holds one keyed, labelled entry for a bound list, in which only the enabled state tells
 * listeners when it changes; Key and Text raise no event.
 */
using System.ComponentModel;

namespace Plugin.SchedulePlay.AimDefault.Touch.DataViews
{
    internal class ControlItemView : INotifyPropertyChanged
    {
        private bool _isEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; set; }

        public string Text { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Assigning the current value again raises nothing, so setting true on a new item,
                // which starts enabled, stays silent.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));
                }
            }
        }

        public ControlItemView() { }
        public ControlItemView(string key, string text)
        {
            Key = key;
            Text = text;
        }
        /// <summary>
        /// A numeric key is stored as text, so 7 becomes "7".
        /// </summary>
        public ControlItemView(int key, string text)
        {
            Key = key.ToString();
            Text = text;
        }
    }
}
