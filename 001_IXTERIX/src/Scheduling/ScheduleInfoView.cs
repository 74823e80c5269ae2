/*
 * Wraps one schedule entry (a ScheduleInfo) as a bindable view whose setters raise
 * PropertyChanged, and converts it to and from a keyed Business record. The ScheduleInfo
 * constructor copies every field straight into the backing fields without raising events and keeps
 * a reference to the source, which ToScheduleInfo later writes the cancel flag, notice and content
 * back into. Many values come in pairs, a base value and an Alt override, and the Real* properties
 * choose between them. ToBusiness and FromBusiness move most fields through string keys in
 * Business.Data. Setting IsEventCancel also rewrites Notify and raises a second, dedicated event.
 */
using System;
using System.ComponentModel;
using IXTERIX.Broadcasting;
using IXTERIX.Common;
using IXTERIX.Scripting;

namespace IXTERIX.Scheduling
{
    /// <summary>
    /// 案内情報
    /// </summary>
    [Serializable]
    public class ScheduleInfoView : INotifyPropertyChanged
    {
        /// <summary>
        /// Used only as the Key of every Business made by ToBusiness; being static and not
        /// readonly, assigning it changes the key for all later conversions from every instance.
        /// </summary>
        private static string BUSINESSES_NAME = "Schedule";

        /// <summary>
        /// 案内Id（読み込み専用）
        /// </summary>
        private Guid _scheduleId;
        /// <summary>
        /// Has no setter; only the ScheduleInfo constructor assigns the backing field, so a view
        /// made with the parameterless constructor keeps the default Guid.
        /// </summary>
        public Guid ScheduleId { get { return this._scheduleId; } }

        /// <summary>
        /// 出発日時
        /// </summary>
        private DateTime _startDate;
        private DateTime? _startDateAlt;
        /// <summary>
        /// Copied once from ScheduleInfo.RealStartDate in the constructor and never recomputed, so
        /// later changes to StartDate or StartDateAlt do not change this value, unlike RealEndDate.
        /// </summary>
        private DateTime _realStartDate;
        public DateTime RealStartDate { get { return this._realStartDate; } }
        /// <summary>
        /// 終了日時
        /// </summary>
        private DateTime _endDate = DateTime.MinValue;
        public DateTime EndDate
        {
            get { return this._endDate; }
            set
            {
                // Each setter in this class returns early on an equal value, so assigning the
                // current value raises no event and listeners only see real changes.
                if (this._endDate == value) return;
                this._endDate = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("EndDate"));
            }
        }
        private DateTime? _endDateAlt;
        public DateTime? EndDateAlt
        {
            get { return this._endDateAlt; }
            set
            {
                if (this._endDateAlt == value) return;
                this._endDateAlt = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("EndDateAlt"));
            }
        }
        /// <summary>
        /// The Alt value wins whenever it is non-null, even if it equals EndDate; with EndDate
        /// 10:00 and EndDateAlt null this gives 10:00, with EndDateAlt 10:20 it gives 10:20. No
        /// change notice is raised under this name when either source changes.
        /// </summary>
        public DateTime RealEndDate { get { return this._endDateAlt ?? this._endDate; } }
        /// <summary>
        /// 時刻
        /// </summary>
        public DateTime StartDate
        {
            get { return this._startDate; }
            set
            {
                if (this._startDate == value) return;
                this._startDate = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("StartDate"));
            }
        }
        public DateTime? StartDateAlt
        {
            get { return this._startDateAlt; }
            set
            {
                if (this._startDateAlt == value) return;
                this._startDateAlt = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("StartDateAlt"));
            }
        }

        /// <summary>
        /// 搭乗口
        /// </summary>
        private string _boardingGate;
        public string BoardingGate
        {
            get { return this._boardingGate; }
            set
            {
                if (this._boardingGate == value) return;
                this._boardingGate = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("BoardingGate"));
            }
        }
        private string _boardingGateAlt;
        public string BoardingGateAlt
        {
            get { return this._boardingGateAlt; }
            set
            {
                if (this._boardingGateAlt == value) return;
                this._boardingGateAlt = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("BoardingGateAlt"));
            }
        }
        public string RealBoardingGate
        {
            // An empty Alt counts as absent, not only null: Gate "5" with Alt "" gives "5", with
            // Alt "7" gives "7".
            get { return (string.IsNullOrEmpty(this._boardingGateAlt)) ? this._boardingGate : this._boardingGateAlt; }
        }

        /// <summary>
        /// 行き先
        /// </summary>
        private string _destination;
        public string Destination
        {
            get { return this._destination; }
            set
            {
                if (this._destination == value) return;
                this._destination = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Destination"));
            }
        }
        private string _destinationAlt;
        public string DestinationAlt
        {
            get { return this._destinationAlt; }
            set
            {
                if (this._destinationAlt == value) return;
                this._destinationAlt = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("DestinationAlt"));
            }
        }
        public string RealDestination
        {
            // Same rule as RealBoardingGate: a null or empty DestinationAlt falls back to
            // Destination.
            get { return (string.IsNullOrEmpty(this._destinationAlt)) ? this._destination : this._destinationAlt; }
        }

        /// <summary>
        /// 行き先コード
        /// </summary>
        private string _destCode;
        public string DestCode
        {
            get { return this._destCode; }
            set
            {
                // Unlike most setters here, neither DestCode nor DestCodeAlt raises
                // PropertyChanged, so a bound control does not see these changes until it reads
                // the property again.
                if (this._destCode == value) return;
                this._destCode = value;
            }
        }
        private string _destCodeAlt;
        public string DestCodeAlt
        {
            get { return this._destCodeAlt; }
            set
            {
                if (this._destCodeAlt == value) return;
                this._destCodeAlt = value;
            }
        }
        public string RealDestCode
        {
            // Same fallback as the other Real* properties: a null or empty DestCodeAlt yields
            // DestCode.
            get { return (string.IsNullOrEmpty(this._destCodeAlt)) ? this._destCode : this._destCodeAlt; }
        }

        private int _delay;
        public int Delay
        {
            get { return this._delay; }
            set
            {
                if (this._delay == value) return;
                this._delay = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Delay"));
            }
        }
        private string _reason;
        public string Reason
        {
            get { return this._reason; }
            set
            {
                if (this._reason == value) return;
                this._reason = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Reason"));
            }
        }

        /// <summary>
        /// 案内内容
        /// </summary>
        private string _sentence;
        /// <summary>
        /// Exposes the _sentence field; the event carries the name "Naiyou", and FromBusiness reads
        /// the same key.
        /// </summary>
        public string Naiyou
        {
            get { return this._sentence; }
            set
            {
                if (this._sentence == value) return;
                this._sentence = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Naiyou"));
            }
        }

        private bool _isNearest;
        public bool IsNearest
        {
            get { return this._isNearest; }
            set
            {
                if (this._isNearest == value) return;
                this._isNearest = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("IsNearest"));
            }
        }

        private Guid _playGuid;
        public Guid PlayGuid
        {
            get { return this._playGuid; }
            set
            {
                if (this._playGuid == value) return;
                this._playGuid = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("PlayGuid"));
            }
        }

        private string _guidableLangs;
        public string GuidableLangs
        {
            get { return this._guidableLangs; }
            set
            {
                if (this._guidableLangs == value) return;
                this._guidableLangs = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("GuidableLangs"));
            }
        }

        private string _interval;
        public string Interval
        {
            get { return this._interval; }
            set
            {
                if (this._interval == value) return;
                this._interval = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Interval"));
            }
        }

        private bool _isModified;
        public bool IsModified
        {
            get { return this._isModified; }
            set
            {
                if (this._isModified == value) return;
                this._isModified = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("IsModified"));
            }
        }

        private ScheduleStatus _status;
        public ScheduleStatus Status
        {
            get { return this._status; }
            set
            {
                if (this._status == value) return;
                this._status = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Status"));
            }
        }
        private int _targetTime;
        public int TargetTime
        {
            get { return this._targetTime; }
            set
            {
                if (this._targetTime == value) return;
                this._targetTime = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("TargetTime"));
            }
        }

        /// <summary>
        /// メッセージなど
        /// </summary>
        private string _notify;
        public string Notify
        {
            get { return this._notify; }
            set
            {
                if (this._notify == value) return;
                this._notify = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Notify"));
            }
        }

        /// <summary>
        /// 予定取りやめ情報
        /// </summary>
        private bool _isEventCancel;
        public bool IsEventCancel
        {
            get { return this._isEventCancel; }
            set
            {
                if (this._isEventCancel == value) return;
                this._isEventCancel = value;
                // Turning cancellation on writes a fixed notice to Notify, except when Notify
                // already holds one of the two notices tested here, which are left in place so
                // that earlier text is not overwritten.
                if (this._isEventCancel == true && this._notify != "時刻重複" && this._notify != "放送内容取得不可")
                {
                    this.Notify = "除外イベント";
                }
                else if (this._isEventCancel == false)
                {
                    // Turning cancellation off always clears Notify to an empty string, whatever
                    // text it held, including the two kept notices.
                    this.Notify = "";
                }
                // Because Notify is set through its property above, any Notify change event fires
                // before the IsEventCancel events.
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("IsEventCancel"));
                // Raised after PropertyChanged with the same argument, so handlers that only care
                // about cancellation can subscribe here without filtering every property change.
                if (this.IsEventCancelPropertyChanged != null)
                    this.IsEventCancelPropertyChanged(this, new PropertyChangedEventArgs("IsEventCancel"));
            }
        }

        private int _index;

        /// <summary>
        /// 起案時間
        /// </summary>
        private int _analysisTime;
        public int AnalysisTime { get { return this._analysisTime; } }

        private string _key;
        public string Key
        {
            get { return this._key; }
            set
            {
                if (this._key == value) return;
                this._key = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Key"));
            }
        }

        /// <summary>
        /// 案内枠
        /// </summary>
        private ScheduleInfo _schedule;
        /// <summary>
        /// 案内枠（読み取り専用）
        /// </summary>
        public ScheduleInfo Schedule
        {
            // Null for a view built with the parameterless constructor; ToScheduleInfo depends on
            // it being set.
            get { return this._schedule; }
        }

        private Business _business;
        public Business BusinessData
        {
            get { return this._business; }
            set
            {
                if (this._business == value) return;
                this._business = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("BusinessData"));
            }
        }
        private Script _script;
        public Script ScriptData
        {
            get { return this._script; }
            set
            {
                if (this._script == value) return;
                this._script = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("ScriptData"));
            }
        }
        private bool _passTheTime;
        public bool PassTheTime
        {
            get { return this._passTheTime; }
            set
            {
                if (this._passTheTime == value) return;
                this._passTheTime = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("PassTheTime"));
            }
        }

        private string[] _langlist;
        public string[] LangList
        {
            get { return this._langlist; }
            set
            {
                // Arrays compare by reference here, so assigning a new array with the same
                // contents still counts as a change and raises the event.
                if (this._langlist == value) return;
                this._langlist = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("LangList"));
            }
        }

        private int _repeat;
        public int Repeat
        {
            get { return this._repeat; }
            set
            {
                if (this._repeat == value) return;
                this._repeat = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Repeat"));
            }
        }
        private int _timespan;
        public int TimeSpan
        {
            get { return this._timespan; }
            set
            {
                if (this._timespan == value) return;
                this._timespan = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("TimeSpan"));
            }
        }

        private bool _delete;
        public bool Delete
        {
            get { return this._delete; }
            set
            {
                if (this._delete == value) return;
                this._delete = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Delete"));
            }
        }

        private string _lang;
        public string Lang
        {
            get { return this._lang; }
            set
            {
                if (this._lang == value) return;
                this._lang = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Lang"));
            }
        }
        private Business _fixedBusiness;
        public Business FixedBusiness
        {
            get { return this._fixedBusiness; }
            set
            {
                if (this._fixedBusiness == value) return;
                this._fixedBusiness = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("FixedBusiness"));
            }
        }

        private string _offset;
        public string Offset
        {
            get { return this._offset; }
            set
            {
                if (this._offset == value) return;
                this._offset = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("Offset"));
            }
        }

        private bool _scheduleON;
        public bool ScheduleON
        {
            get { return this._scheduleON; }
            set
            {
                if (this._scheduleON == value) return;
                this._scheduleON = value;
                if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs("ScheduleON"));
            }
        }

        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated delegate field, so
        /// PropertyChanged subscribers are dropped when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This event has no NonSerialized marker, so under binary serialization its delegate and
        /// handler targets are serialized along with the view.
        /// </summary>
        public event PropertyChangedEventHandler IsEventCancelPropertyChanged;

        /// <summary>
        /// Creates a detached view with fixed text for content, languages and interval, IsNearest
        /// on, and no Schedule, ScheduleId or dates set.
        /// </summary>
        public ScheduleInfoView()
        {
            this._sentence = "本日は晴天なり 東京特許許可局 新春シャンソンショー 生麦生米生卵";
            this._guidableLangs = "日/英/中/韓";
            this._interval = "5回/10分";
            this._isNearest = true;
            int i;
            int.TryParse(this._boardingGate, out i);
            switch (i % 3)
            {
                case 0: this._status = ScheduleStatus.None; break;
                case 1: this._status = ScheduleStatus.Modified; break;
                case 2: this._status = ScheduleStatus.OnAir; break;
            }
        }
        /// <summary>
        /// Fills each backing field directly rather than through the setters, so building a view
        /// raises no events; Status and IsModified are not taken from si and keep their defaults.
        /// </summary>
        public ScheduleInfoView(ScheduleInfo si)
        {
            // A null si throws NullReferenceException here, before any field is assigned.
            this._scheduleId = si.ScheduleId;
            this._startDate = si.StartDate;
            this._startDateAlt = si.StartDateAlt;
            this._endDate = si.EndDate;
            this._endDateAlt = si.EndDateAlt;
            this._boardingGate = si.BoardingGate;
            this._boardingGateAlt = si.BoardingGateAlt;
            this._destination = si.Destination;
            this._destinationAlt = si.DestinationAlt;
            this._destCode = si.DestCode;
            this._destCodeAlt = si.DestCodeAlt;
            this._delay = si.Delay;
            this._reason = si.Reason;
            this._sentence = si.Naiyou;
            this._isNearest = si.IsNearest;
            this._playGuid = si.PlayGuid;
            this._guidableLangs = si.GuidableLangs;
            this._interval = si.Interval;
            // Holds the same ScheduleInfo instance, not a copy of its fields, so ToScheduleInfo
            // later writes into the object the caller passed in.
            this._schedule = si;
            this._targetTime = si.TargetTime;
            this._notify = si.Notify;
            this._isEventCancel = si.IsEventCancel;
            this._key = si.Key;
            this._index = si.AnalysisTime;
            this._business = si.BusinessData;
            this._script = si.ScriptData;
            this._passTheTime = si.PassTheTime;
            this._langlist = si.LangList;
            this._repeat = si.Repeat;
            this._timespan = si.TimeSpan;
            this._analysisTime = si.AnalysisTime;
            this._realStartDate = si.RealStartDate;
            this._delete = si.Delete;
            this._lang = si.Lang;
            this._fixedBusiness = si.FixedBusiness;
            this._offset = si.Offset;
            this._scheduleON = si.ScheduleON;
        }
        /// <summary>
        /// Builds a Business keyed by BUSINESSES_NAME from the raw base and Alt fields rather than
        /// the Real* values; content, status, cancel flag, notice and ScheduleId-independent extras
        /// such as LangList are not included.
        /// </summary>
        public Business ToBusiness()
        {
            // The start time is stored under both "time" and "StartDate" and the destination under
            // both "destination" and "Destination", so readers of either key name find it;
            // nullable Alt dates go in as null when unset.
            Business biz = new Business
            {
                Key = BUSINESSES_NAME,
                Data =
                {
                    ["time"] = this._startDate,
                    ["destination"] = this._destination,
                    ["ScheduleId"] = this._scheduleId,
                    ["StartDate"] = this._startDate,
                    ["StartDateAlt"] = this._startDateAlt,
                    ["EndDate"] = this._endDate,
                    ["EndDateAlt"] = this._endDateAlt,
                    ["BoardingGate"] = this._boardingGate,
                    ["BoardingGateAlt"] = this._boardingGateAlt,
                    ["Destination"] = this._destination,
                    ["DestinationAlt"] = this._destinationAlt,
                    ["DestCode"] = this._destCode,
                    ["DestCodeAlt"] = this._destCodeAlt,
                    ["Delay"] = this._delay,
                    ["Reason"] = this._reason,
                    ["GuidableLangs"] = this._guidableLangs,
                    ["Interval"] = this._interval,
                    ["PlayGuid"] = this._playGuid
                }
            };
            return biz;
        }
        /// <summary>
        /// The ScheduleInfo this view was made from, given back the view's cancel flag, notice and
        /// content, which the overlap check and the cancel screen change on the view.
        /// </summary>
        public ScheduleInfo ToScheduleInfo(ScheduleInfoView view)
        {
            // Reads the Schedule of the given view, not of this instance; if that view has no
            // Schedule, si is null and the next line throws NullReferenceException.
            ScheduleInfo si = view.Schedule;
            // These assignments change the shared ScheduleInfo in place, so every holder of that
            // instance sees the new flag, notice and content, and the returned object is the same
            // one.
            si.IsEventCancel = view.IsEventCancel;
            si.Notify = view.Notify;
            si.Naiyou = view.Naiyou;
            return si;
        }

        /// <summary>
        /// Fills the view from a Business shaped like ToBusiness output; fields are written
        /// directly, so no PropertyChanged events fire and bindings do not refresh on their own.
        /// </summary>
        public void FromBusiness(Business biz)
        {
            // The lookups other than "Naiyou" are not guarded by ContainsKey, so each of these
            // keys is expected in Data.
            this._startDate = biz.Data["StartDate"];
            this._startDateAlt = biz.Data["StartDateAlt"];
            this._endDate = biz.Data["EndDate"];
            this._endDateAlt = biz.Data["EndDateAlt"];
            this._boardingGate = biz.Data["BoardingGate"];
            this._boardingGateAlt = biz.Data["BoardingGateAlt"];
            this._destination = biz.Data["Destination"];
            this._destinationAlt = biz.Data["DestinationAlt"];
            this._destCode = biz.Data["DestCode"];
            this._destCodeAlt = biz.Data["DestCodeAlt"];
            // Delay is the only value cast explicitly; the other values are assigned from Data as
            // they are.
            this._delay = (int)biz.Data["Delay"];
            this._reason = biz.Data["Reason"];
            // ToBusiness writes no "Naiyou" key, so a view rebuilt from its output gets an empty
            // content string through this branch.
            this._sentence = biz.Data.ContainsKey("Naiyou") ? biz.Data["Naiyou"] : string.Empty;
            // PlayGuid goes through SharedFunction.GetGuid rather than a direct assignment, so the
            // stored value is turned into a Guid before it reaches the field.
            this._playGuid = SharedFunction.GetGuid(biz.Data["PlayGuid"]);
            this._guidableLangs = biz.Data["GuidableLangs"];
            this._interval = biz.Data["Interval"];
            // These two run last and overwrite the values read from "StartDate" and "Destination"
            // above, so when the key pairs differ, the lowercase "time" and "destination" entries
            // win.
            this._startDate = biz.Data["time"];
            this._destination = biz.Data["destination"];
        }
    }
}
