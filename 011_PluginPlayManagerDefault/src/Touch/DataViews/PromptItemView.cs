/*
 * Pairs the display text of a prompt with the scripting library's VariablePrompt it belongs to;
 * only Text notifies bindings of changes.
 */
using System.ComponentModel;
using IXTERIX.Scripting;

namespace Plugin.PlayManager.Default.Touch.DataViews
{
    public class PromptItemView : INotifyPropertyChanged
    {
        private string _text;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One cached args instance is reused for every Text notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs TextPropertyChangedEventArgs =
            new PropertyChangedEventArgs("Text");

        public string Text
        {
            get { return _text; }
            set
            {
                // An equal string, compared by value with ==, returns early, so no notification is
                // raised.
                if (_text == value)
                {
                    return;
                }
                _text = value;
                PropertyChanged?.Invoke(this, TextPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Changing Variable raises no notification.
        /// </summary>
        public VariablePrompt Variable { get; set; }

        public PromptItemView()
        {
        }

    }
}
