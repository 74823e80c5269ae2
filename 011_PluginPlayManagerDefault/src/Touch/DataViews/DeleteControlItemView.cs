/*
 * Bindable state for the delete view: a select-all flag, an interval value, a selected-count text
 * and an interval-calculation command. Each data setter goes through setProperty, which notifies
 * bindings of a change to every property. The command is stored without notification.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Plugin.PlayManager.Default.Touch.DataViews
{
    internal class DeleteControlItemView : INotifyPropertyChanged
    {
        private bool selectAllStatus;
        private int commonSetting_Interval;
        private string scriptSelectedCount;
        private ICommand command_ScriptInterval_Calc;

        public event PropertyChangedEventHandler PropertyChanged;

        public DeleteControlItemView()
        {

        }

        /// <summary>
        /// Assigns without comparing old and new, then raises PropertyChanged with an empty name,
        /// which WPF reads as "all properties changed". Assigning the same value still refreshes
        /// every binding on this object.
        /// </summary>
        private void setProperty<T>(ref T fields, T value)
        {
            fields = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
        }

        public bool SelectAllStatus
        {
            get { return this.selectAllStatus; }
            set { this.setProperty(ref this.selectAllStatus, value); }
        }
        public int CommonSetting_Interval
        {
            get { return this.commonSetting_Interval; }
            set { this.setProperty(ref this.commonSetting_Interval, value); }
        }
        public string ScriptSelectedCount
        {
            get { return this.scriptSelectedCount; }
            set { this.setProperty(ref this.scriptSelectedCount, value); }
        }
        /// <summary>
        /// Unlike the other properties, this setter raises no PropertyChanged, so a binding only
        /// sees a command assigned before it reads the property.
        /// </summary>
        public ICommand Command_ScriptInterval_Calc
        {
            get { return this.command_ScriptInterval_Calc; }
            set { this.command_ScriptInterval_Calc = value; }
        }
    }
}
