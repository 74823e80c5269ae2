/*
 * Pairs a VariablePrompt with display text for binding; only a change of Text is announced, while
 * replacing Variable raises no event.
 */
using System.ComponentModel;

using IXTERIX.Scripting;

namespace Plugin.SchedulePlay.AimDefault.Touch.DataViews
{
    internal class PromptItemView : INotifyPropertyChanged
    {
        /// <summary>
        /// One shared event-args instance, whose property name cannot be changed, serves every
        /// instance and every change, so no new object is made per set.
        /// </summary>
        private static readonly PropertyChangedEventArgs TextPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(Text));
        private string _text;
        public event PropertyChangedEventHandler PropertyChanged;
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                {
                    return;
                }

                _text = value;
                PropertyChanged?.Invoke(this, TextPropertyChangedEventArgs);
            }
        }
        public VariablePrompt Variable { get; set; }
    }
}
