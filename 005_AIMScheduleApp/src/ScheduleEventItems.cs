/*
 * Holds the editable settings of one schedule event as bindable properties: a script, a language
 * list, a start time text, a repeat count and interval, a notification text, a cancel flag and a
 * key. Each setter returns early when the new value equals the stored one. Otherwise it stores the
 * value and raises PropertyChanged with the property's name, so listeners hear of each real change
 * once. No validation or conversion happens here; values are kept exactly as assigned.
 */
using IXTERIX.Scripting;
using System.Collections.Generic;
using System.ComponentModel;

namespace AIM.ScheduleApp
{
    public class ScheduleEventItems : INotifyPropertyChanged
    {
        /// <summary>
        /// Script and Langs start null and return null until a value is assigned.
        /// </summary>
        private Script _script = null;
        private List<string> _langs = null;
        private string _time;
        private int _repeat;
        private int _interval;
        private string _notification;
        private bool _isEventCancel = false;
        private string _key;

        /// <summary>
        /// Raised by every setter after an actual change; each setter checks for null first, so the
        /// call is skipped when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public ScheduleEventItems()
        {
        }

        /// <summary>
        /// スクリプトプロパティ
        /// </summary>
        public Script Script
        {
            get
            {
                return this._script;
            }

            set
            {
                if (this._script == value) return;
                this._script = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Script"));
                }
            }
        }

        /// <summary>
        /// 使用言語リスト
        /// </summary>
        public List<string> Langs
        {
            get
            {
                return this._langs;
            }

            set
            {
                // List equality here is by reference, so adding or removing items in the same list
                // raises no notification; only assigning a different list instance does.
                if (this._langs == value) return;
                this._langs = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Langs"));
                }
            }
        }

        /// <summary>
        /// 開始時刻プロパティ
        /// </summary>
        public string Time
        {
            get
            {
                return this._time;
            }

            set
            {
                // String equality compares the text, so assigning an equal string built elsewhere
                // raises nothing.
                if (this._time == value) return;
                this._time = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Time"));
                }
            }
        }

        /// <summary>
        /// 繰返し回数プロパティ
        /// </summary>
        public int Repeat
        {
            get
            {
                return this._repeat;
            }

            set
            {
                // Any int is accepted, including zero and negatives; no range is enforced in this
                // class.
                if (this._repeat == value) return;
                this._repeat = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Repeat"));
                }
            }
        }

        /// <summary>
        /// 繰返し間隔プロパティ
        /// </summary>
        public int Interval
        {
            get
            {
                return this._interval;
            }

            set
            {
                if (this._interval == value) return;
                this._interval = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Interval"));
                }
            }
        }

        /// <summary>
        /// 通知プロパティ
        /// </summary>
        public string Notification
        {
            get
            {
                return this._notification;
            }

            set
            {
                if (this._notification == value) return;
                this._notification = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Notification"));
                }
            }
        }

        /// <summary>
        /// イベント取消かどうかのプロパティ
        /// </summary>
        public bool IsEventCancel
        {
            get
            {
                return this._isEventCancel;
            }

            set
            {
                // Only a change between true and false notifies; assigning the current flag again
                // is ignored.
                if (this._isEventCancel == value) return;
                this._isEventCancel = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsEventCancel"));
                }
            }
        }

        /// <summary>
        /// Keyプロパティ
        /// </summary>
        public string Key
        {
            get
            {
                return this._key;
            }

            set
            {
                if (this._key == value) return;
                this._key = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Key"));
                }
            }
        }
    }
}
