/*
 * Exposes a schedule name for binding, raising PropertyChanged when ScheduleName is set to a
 * different string.
 */
using System.ComponentModel;

namespace Plugin.SchedulePlay.AimDefault.Touch.DataViews
{
    public class ScheduleNameView : INotifyPropertyChanged
    {
        /// <summary>
        /// The field is public, so writing it directly skips the setter and raises no event.
        /// </summary>
        public string _scheduleName;
        public event PropertyChangedEventHandler PropertyChanged;

        public ScheduleNameView()
        {
        }
        public string ScheduleName
        {
            get { return _scheduleName; }
            set
            {
                if (_scheduleName == value)
                {
                    return;
                }

                _scheduleName = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScheduleName)));
            }
        }
        public ScheduleNameView(string scheduleName)
        {
            // A null argument leaves the name at its default of null, and no event fires during
            // construction.
            if (scheduleName != null)
                _scheduleName = scheduleName;
        }
    }
}
