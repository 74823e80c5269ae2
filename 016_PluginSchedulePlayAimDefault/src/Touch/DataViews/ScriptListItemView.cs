/*
 * Describes one script entry in a list by package, key and title; only setting the title raises
 * PropertyChanged, while the package and key are stored silently.
 */
using System.ComponentModel;

namespace Plugin.SchedulePlay.AimDefault.Touch.DataViews
{
    internal class ScriptListItemView : INotifyPropertyChanged
    {
        private ScriptPackage _scriptPlayList;
        private string scriptKey;
        private string scriptTitle;

        public event PropertyChangedEventHandler PropertyChanged;
        public ScriptListItemView() { }
        public ScriptPackage ScriptPlayList
        {
            get => _scriptPlayList;
            set
            {
                _scriptPlayList = value;
            }
        }
        public string ScriptKey
        {
            get => scriptKey;
            set
            {
                scriptKey = value;
            }
        }
        /// <summary>
        /// Stores the value and raises the event on every call, even when the value is unchanged;
        /// the empty property name tells bound controls that any property of the object may have
        /// changed.
        /// </summary>
        private void setProperty<T>(ref T fields, T value)
        {
            fields = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
        }
        public string ScriptTitle
        {
            get => scriptTitle;
            set
            {
                setProperty(ref scriptTitle, value);
            }
        }
    }
}
