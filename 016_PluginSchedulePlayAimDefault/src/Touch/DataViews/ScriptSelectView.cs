/*
 * Holds the selection state of a script picker: a category, the chosen Script, its title and a
 * list of scripts. Each setter stores the value and raises PropertyChanged with its own property
 * name only when the value differs, so reassigning the same value stays silent.
 */
using System.Collections.Generic; /*for List<>*/
using System.ComponentModel;

using IXTERIX.Scripting;

namespace Plugin.SchedulePlay.AimDefault.Touch.DataViews
{
    public class ScriptSelectView : INotifyPropertyChanged
    {
        private string _category;
        private List<Script> _title;

        private Script _script;

        private string _scriptTitle;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Category
        {
            get { return _category; }
            set
            {
                if (_category == value)
                {
                    return;
                }

                _category = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Category)));
            }
        }

        public Script Script
        {
            get { return _script; }
            set
            {
                if (_script == value)
                {
                    return;
                }

                _script = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Script)));
            }
        }

        public string ScriptTitle
        {
            get { return _scriptTitle; }
            set
            {
                if (_scriptTitle == value)
                {
                    return;
                }

                _scriptTitle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ScriptTitle)));
            }
        }

        public List<Script> Title
        {
            get { return _title; }
            set
            {
                // Lists are compared by reference, so adding or removing scripts in the current
                // list announces nothing; only assigning another list does.
                if (_title == value)
                {
                    return;
                }

                _title = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        public ScriptSelectView() { }
        /// <summary>
        /// Copies the title once, so later changes to the script's Title are not shown here, and a
        /// null script throws NullReferenceException. No listener can be attached yet, so neither
        /// assignment raises an event.
        /// </summary>
        public ScriptSelectView(Script script)
        {
            ScriptTitle = script.Title;
            Script = script;
        }
    }
}
