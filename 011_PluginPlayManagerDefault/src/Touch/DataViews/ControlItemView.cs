/*
 * Holds a key and display text for one control item in the touch UI. Only IsEnabled raises
 * PropertyChanged; Key and Text are plain properties, so bound views don't see later changes to
 * them.
 */
using System.ComponentModel;

namespace Plugin.PlayManager.Default.Touch.DataViews
{
    internal class ControlItemView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string Key { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// The event fires only when the value actually differs. Setting true on a new item, whose
        /// backing field starts at true, raises nothing.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }

            set
            {
                if (this._isEnabled != value)
                {
                    this._isEnabled = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));
                }
            }
        }
        private bool _isEnabled = true;

        public ControlItemView()
        {

        }

        public ControlItemView(string key, string text)
        {
            this.Key = key;
            this.Text = text;
        }

        /// <summary>
        /// The integer key is stored as its string form, for example 5 becomes "5", so both
        /// constructors yield string keys.
        /// </summary>
        public ControlItemView(int key, string text)
        {
            this.Key = key.ToString();
            this.Text = text;
        }
    }
}
