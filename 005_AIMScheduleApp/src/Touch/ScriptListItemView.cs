/*
 * A script list entry holding a script package, a key and a title. Only setting the title raises
 * PropertyChanged. The other two are plain properties, so bindings are not told when they change.
 */
using AIM.ScheduleApp.Touch;
using System.ComponentModel;
using System.Windows;

namespace AIM.ScheduleApp.Touch {
    class ScriptListItemView : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        public ScriptListItemView() {
        }

        private ScheduleEventEditUserControl.ScriptPackage _scriptPlayList;
        public ScheduleEventEditUserControl.ScriptPackage ScriptPlayList {
            get {
                return _scriptPlayList;
            }
            set {
                _scriptPlayList = value;
            }
        }

        private string scriptKey;
        public string ScriptKey {
            get {
                return this.scriptKey;
            }
            set {
                this.scriptKey = value;
            }
        }

        /// <summary>
        /// Assigns the field, then raises PropertyChanged with an empty name, which tells bindings
        /// that every property may have changed.
        /// </summary>
        private void setProperty<T>(ref T fields, T value) {
            fields = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));
        }

        private string scriptTitle;
        public string ScriptTitle {
            get {
                return scriptTitle;
            }
            set {
                setProperty(ref scriptTitle, value);
            }
        }
    }
}
