/*
 * Holds one scheduled announcement entry for a scheduling screen, with its times, gate and
 * destination values, and raises change notifications for its bound properties. Three constructors
 * fill it from different inputs: an "HHMM" time plus a day offset, explicit start and end dates,
 * or the extended-scheduler inputs that also parse repeat, interval and language settings. Each
 * base value has an Alt counterpart, and the Real* properties return the Alt value when one is
 * set. CompareTo orders entries by those Real values, and ToBusiness packs the base fields into a
 * keyed Business record.
 */
namespace IXTERIX.Scheduling
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using Broadcasting;
    using Scripting;

    [Serializable]
    public class ScheduleInfo : INotifyPropertyChanged , IComparable<ScheduleInfo>
    {
        /// <summary>
        /// Key given to every Business built by ToBusiness.
        /// </summary>
        private static string BUSINESSES_KEY = "Traffic";
        private Guid _scheduleId;
        private DateTime _startDate;
        /// <summary>
        /// The Alt fields hold override values; while they are null or empty, the Real* properties
        /// fall back to the base fields.
        /// </summary>
        private DateTime? _startDateAlt=null;
        private DateTime? _endDateAlt=null;
        private string _boardingGate;
        private string _boardingGateAlt;
        private string _destination;
        private string _destinationAlt;
        private string _destCode;
        private string _destCodeAlt;
        private int _delay;
        private string _reason;
        private string _sentence;
        private bool _isNearest;
        private Guid _playGuid;
        private string _guidableLangs;
        private ScheduleStatus _status;
        /// <summary>
        /// Starts at DateTime.MinValue and stays there when no end date is supplied.
        /// </summary>
        private DateTime _endDate = DateTime.MinValue;
        private string _interval;
        /// <summary>
        /// Seconds since midnight of the start time, set only when the extended constructor parses
        /// a time.
        /// </summary>
        private int _targetTime;
        private string _notify;
        private bool _isEventCancel;
        private string _key;
        private Business _business;
        private Script _script;
        private bool _passTheTime;
        private string[] _langlist;
        /// <summary>
        /// Stays 1 unless the extended constructor stores a normalized repeat count, where -1
        /// stands for the "∞" label.
        /// </summary>
        private int _repeat = 1;
        private int _timespan = 0;
        private int _analysisTime = 0;
        /// <summary>
        /// Seconds since midnight of the offset time; AnalysisTime measures the target time from
        /// this base.
        /// </summary>
        private int _baseTime = 0;
        /// <summary>
        /// Snapshot of the start date, assigned only by the extended constructor; with the other
        /// constructors it stays DateTime.MinValue.
        /// </summary>
        private DateTime _realStartDate;
        private bool _delete;
        private string _lang;
        private Business _fixedBusiness = null;
        private string _offset;
        private bool _scheduleON;
        private string _categorytitle;

        /// <summary>
        /// sd must hold at least four digit characters, HHMM, or Substring or int.Parse throws. For
        /// example, offset 1 with sd "0930" gives tomorrow at 09:30.
        /// </summary>
        public ScheduleInfo(int offset, string sd, string bg, string dest)
        {
            this._scheduleId = Guid.NewGuid();

            var hh = int.Parse(sd.Substring(0, 2));
            var mm = int.Parse(sd.Substring(2, 2));
            this._startDate = DateTime.Today.AddDays(offset).AddHours(hh).AddMinutes(mm);

            this._boardingGate = bg;
            this._destination = dest;
        }

        /// <summary>
        /// A null ed leaves the end date at DateTime.MinValue.
        /// </summary>
        public ScheduleInfo(DateTime st, DateTime? ed, string bg, string dest, string destCode)
        {
            this._scheduleId = Guid.NewGuid();

            this._startDate = st;

            if (ed.HasValue)
                this._endDate = ed.Value;

            this._boardingGate = bg;
            this._destination = dest;
            this._destCode = destCode;
        }

        /// <summary>
        /// 拡張スケジューラ用
        /// </summary>
        public ScheduleInfo(string offset,string sd, Script script, string[] langs, string key, Business business, bool isEventCancel, int repeat, int interval , Business fixedBusiness)
        {
            this._scheduleId = Guid.NewGuid();

            this._key = key;
            // A null key marks the entry as having no announcement content. The script branch
            // below runs later, so when a script is given, its text replaces the "-" placeholder.
            if (key == null)
            {
                _sentence = "-";
                _notify = "放送内容取得不可";
            }
            else
                _notify = "";
            _business = business;
            if (business != null)
                _business.Data["ScheduleId"] = this._scheduleId;
            this._script = script;
            if (script != null) this._sentence = this._script.SubItems[0].ToString();
            this._isEventCancel = isEventCancel;

            //繰り返し回数設定
            string rText = "なし";
            string tText = "なし";

            //回数設定に関して
            if (repeat == -1)
            {
                rText = "∞";
            }
            else if(repeat != -1 && repeat < 0) {
                repeat = 1;
            }
            else if (0 < repeat && repeat <= 10 && repeat != 1)
            {
                rText = repeat + "回";
            }
            else
            {
                repeat = 1;
            }

            //時間設定に関して
            if (interval <= 0)
            {
                interval = 0;
            }
            else if (0 < interval  && interval <= 300)
            {
                tText = interval + "秒";
            }
            else
            {
                interval = 0;
            }

            // Combined label, for example repeat 3 with interval 30 gives "3回/30秒".
            this._interval = rText + "/" + tText;

            //放送開始時刻
            DateTime now = DateTime.Now;

            // sd is "HH:MM" or "HH:MM:SS" and is applied to today's date. For example, "07:15:30"
            // gives a target time of 7*3600+15*60+30 = 26130 seconds. When sd is null, the start
            // date stays at its default and the target time stays 0.
            if (sd != null)
            {
                string[] b = sd.Split(':');
                var hh = int.Parse(b[0]);
                var mm = int.Parse(b[1]);
                var ss = 0;
                if (b.Length >= 3)
                {
                    ss = int.Parse(b[2]);
                }
                this._startDate = new DateTime(now.Year, now.Month, now.Day, hh, mm, ss);
                _targetTime = hh * 3600 + mm * 60 + ss;
            }
            // offset is read as "HH:MM". Any seconds part is ignored, so "01:30" gives a base time
            // of 5400.
            if (offset != null)
            {
                string[] a = offset.Split(':');
                var hh = int.Parse(a[0]);
                var mm = int.Parse(a[1]);
                _baseTime = hh * 3600 + mm * 60;
            }
            _realStartDate = this._startDate;

            //対応言語
            this._guidableLangs = CreateLangSet(langs);
            if (_guidableLangs != null)
            {
                // Converts the display symbols back into codes, so "日/英" becomes "ja/en".
                _lang = _guidableLangs;
                _lang = _lang.Replace("日", "ja");
                _lang = _lang.Replace("英", "en");
                _lang = _lang.Replace("中", "zh");
                _lang = _lang.Replace("韓", "ko");

                string[] lang1 = this._guidableLangs.Split('/');
                _langlist = new string[lang1.Length];
                int listcount = 0;
                // listcount advances even for unrecognized entries, so each LangList slot lines up
                // with its position in the set, and an unknown code leaves a null slot.
                foreach (var t in lang1)
                {
                    switch (t)
                    {
                        case "日":
                            _langlist[listcount] = "ja";
                            break;
                        case "英":
                            _langlist[listcount] = "en";
                            break;
                        case "中":
                            _langlist[listcount] = "zh";
                            break;
                        case "韓":
                            _langlist[listcount] = "ko";
                            break;
                    }
                    listcount++;
                }
            }
            _repeat = repeat;
            _timespan = interval;
            _passTheTime = false;
            _fixedBusiness = fixedBusiness;
            _offset = offset;
        }

        /// <summary>
        /// Joins the language codes with "/" and swaps each known code for its display symbol, so
        /// ["ja","en"] gives "日/英". These are plain substring replacements, so codes that are not
        /// listed pass through unchanged.
        /// </summary>
        private string CreateLangSet(string[] langs)
        {
            string langset = "";
            if (langs != null)
            {
                langset = string.Join("/", langs);
                langset = langset.Replace("ja", "日");
                langset = langset.Replace("en", "英");
                langset = langset.Replace("zh", "中");
                langset = langset.Replace("ko", "韓");
            }
            return langset;
        }

        /// <summary>
        /// デザイン時用
        /// </summary>
        public ScheduleInfo()
        {
            // Fills sample text and languages for previewing; the schedule id stays Guid.Empty
            // here.
            this._sentence = "本日は晴天なり 東京特許許可局 新春シャンソンショー 生麦生米生卵";
            this._guidableLangs = "日/英/中/韓";
            this._isNearest = true;

            int n;
            // The boarding gate is still null here, so TryParse yields 0 and n % 3 picks
            // ScheduleStatus.None.
            int.TryParse(this._boardingGate, out n);

            switch (n % 3)
            {
                case 0:
                    this._status = ScheduleStatus.None;
                    break;

                case 1:
                    this._status = ScheduleStatus.Modified;
                    break;

                case 2:
                    this._status = ScheduleStatus.OnAir;
                    break;
            }
        }

        #region Properties

        public Guid ScheduleId
        {
            get { return this._scheduleId; }
        }

        /// <summary>
        /// Each setter in this region returns early when the value is unchanged, so a
        /// PropertyChanged event fires only for an actual change.
        /// </summary>
        public DateTime StartDate
        {
            get { return this._startDate; }
            set
            {
                if (this._startDate == value) return;

                this._startDate = value;
                this.OnPropertyChanged("StartDate");
            }
        }

        public DateTime? StartDateAlt
        {
            get { return this._startDateAlt; }
            set
            {
                if (this._startDateAlt == value) return;

                this._startDateAlt = value;
                this.OnPropertyChanged("StartDateAlt");
            }
        }

        /// <summary>
        /// Read-only snapshot taken at construction; later StartDate changes do not update it, and
        /// CompareTo orders by this value.
        /// </summary>
        public DateTime RealStartDate
        {
            get { return this._realStartDate; }
        }

        public DateTime EndDate
        {
            get { return this._endDate; }
            set
            {
                if (this._endDate == value) return;

                this._endDate = value;
                this.OnPropertyChanged("EndDate");
            }
        }

        public DateTime? EndDateAlt
        {
            get { return this._endDateAlt; }
            set
            {
                if (this._endDateAlt == value) return;

                this._endDateAlt = value;
                this.OnPropertyChanged("EndDateAlt");
            }
        }

        /// <summary>
        /// Uses the Alt end date whenever it has a value, even when that value is earlier than the
        /// base date.
        /// </summary>
        public DateTime RealEndDate
        {
            get{ return _endDateAlt ?? _endDate; }
        }

        public string BoardingGate
        {
            get { return this._boardingGate; }
            set
            {
                if (this._boardingGate == value) return;

                this._boardingGate = value;
                this.OnPropertyChanged("BoardingGate");
            }
        }

        public string BoardingGateAlt
        {
            get { return this._boardingGateAlt; }
            set
            {
                if (this._boardingGateAlt == value) return;

                this._boardingGateAlt = value;
                this.OnPropertyChanged("BoardingGateAlt");
            }
        }

        /// <summary>
        /// An empty Alt string counts as unset, the same as null, and the base gate is returned.
        /// </summary>
        public string RealBoardingGate
        {
            get
            {
                if (!String.IsNullOrEmpty(_boardingGateAlt)) return _boardingGateAlt;
                return _boardingGate;
            }
        }

        public string Destination
        {
            get { return this._destination; }
            set
            {
                if (this._destination == value) return;

                this._destination = value;
                this.OnPropertyChanged("Destination");
            }
        }

        public string DestinationAlt
        {
            get { return this._destinationAlt; }
            set
            {
                if (this._destinationAlt == value) return;

                this._destinationAlt = value;
                this.OnPropertyChanged("DestinationAlt");
            }
        }

        public string RealDestination
        {
            get
            {
                if (!String.IsNullOrEmpty(_destinationAlt)) return _destinationAlt;
                return _destination;
            }
        }

        /// <summary>
        /// Unlike most setters here, DestCode and DestCodeAlt raise no change notification.
        /// </summary>
        public string DestCode
        {
            get { return this._destCode; }
            set
            {
                if (this._destCode == value) return;

                this._destCode = value;
            }
        }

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
            get
            {
                if (!String.IsNullOrEmpty(_destCodeAlt)) return _destCodeAlt;
                return _destCode;
            }
        }

        public int Delay
        {
            get { return this._delay; }
            set
            {
                if (this._delay == value) return;

                this._delay = value;
                this.OnPropertyChanged("Delay");
            }
        }

        public string Reason
        {
            get { return this._reason; }
            set
            {
                if (this._reason == value) return;

                this._reason = value;
                this.OnPropertyChanged("Reason");
            }
        }

        /// <summary>
        /// Backed by the announcement sentence that the extended constructor takes from the
        /// script's first sub-item.
        /// </summary>
        public string Naiyou
        {
            get { return this._sentence; }
            set
            {
                if (this._sentence == value) return;

                this._sentence = value;
                this.OnPropertyChanged("Naiyou");
            }
        }

        public bool IsNearest
        {
            get { return this._isNearest; }
            set
            {
                if (this._isNearest == value) return;

                this._isNearest = value;
                this.OnPropertyChanged("IsNearest");
            }
        }

        //放送ID
        public Guid PlayGuid
        {
            get { return this._playGuid; }
            set
            {
                if (this._playGuid == value) return;

                this._playGuid = value;
                this.OnPropertyChanged("PlayGuid");
            }
        }

        //対応言語
        public string GuidableLangs
        {
            get { return this._guidableLangs; }
            set
            {
                if (this._guidableLangs == value) return;

                this._guidableLangs = value;
                this.OnPropertyChanged("GuidableLangs");
            }
        }

        //繰り返し間隔
        public string Interval
        {
            get { return this._interval; }
            set
            {
                if (this._interval == value) return;

                this._interval = value;
                this.OnPropertyChanged("Interval");
            }
        }

        public ScheduleStatus Status
        {
            get { return this._status; }
            set
            {
                if (this._status == value) return;

                this._status = value;
                this.OnPropertyChanged("Status");
            }
        }

        //実時刻(秒数)
        public int TargetTime
        {
            get { return _targetTime; }
            set
            {
                if (this._targetTime == value) return;

                this._targetTime = value;
                this.OnPropertyChanged("TargetTime");
            }

        }

        //状態
        public string Notify
        {
            get { return this._notify; }
            set
            {
                if (this._notify == value) return;

                this._notify = value;
                this.OnPropertyChanged("Notify");
            }
        }

        //設定値
        public bool IsEventCancel
        {
            get { return this._isEventCancel; }
            // Raises the separate IsEventCancelPropertyChanged event instead of PropertyChanged,
            // so listeners bound through PropertyChanged are not told about this change.
            set
            {
                if (this._isEventCancel == value) return;

                this._isEventCancel = value;
                if (this.IsEventCancelPropertyChanged != null)
                    this.IsEventCancelPropertyChanged(this, new PropertyChangedEventArgs("IsEventCancel"));
            }
        }

        //キー
        public string Key
        {
            get { return this._key; }
            set
            {
                if (this._key == value) return;

                this._key = value;
                this.OnPropertyChanged("Key");
            }
        }

        //スケジューリング秒数
        public int AnalysisTime
        {
            // Wraps around midnight and caches the result in _analysisTime. For example, a target
            // of 3600 (01:00) against a base of 82800 (23:00) gives (3600-82800+86400)%86400 =
            // 7200.
            get { return _analysisTime = (this.TargetTime - this._baseTime + 86400) % 86400; }
        }

        //Business
        public Business BusinessData
        {
            get { return _business; }
            set
            {
                if (_business == value) return;
                _business = value;
                OnPropertyChanged("BusinessData");
            }
        }

        //ScriptData
        public Script ScriptData
        {
            get { return _script; }
            // Has no equality check, so it always raises ScriptData. Setting a script does not
            // update the Naiyou sentence.
            set
            {
                _script = value;
                if (_script != null)
                {
                    // The category title is the second "_"-separated part of the script key plus
                    // the title. For example, a key "A_Guide_01" with title "X" gives "Guide | X".
                    // A key without "_", or a null script, leaves the previous title in place.
                    string[] scriptKeyType = _script.Key.Split('_');//スクリプトキーを分解
                    if (scriptKeyType.Count() > 1)
                    {
                        _categorytitle = scriptKeyType[1] + " | " + _script.Title;
                    }
                }
                    
                OnPropertyChanged("ScriptData");
            }
        }

        //放送時間外フラグ
        public bool PassTheTime
        {
            get { return this._passTheTime; }
            set
            {
                if (this._passTheTime == value) return;

                this._passTheTime = value;
                this.OnPropertyChanged("PassTheTime");
            }
        }

        //対応言語
        public string[] LangList
        {
            get { return _langlist; }
            set
            {
                if (_langlist == value) return;
                _langlist = value;
                OnPropertyChanged("LangList");
            }
        }

        //選択言語
        public string Lang
        {
            get { return this._lang; }
            set
            {
                if (this._lang == value) return;

                this._lang = value;
                this.OnPropertyChanged("Lang");
            }
        }

        //繰り返し回数
        public int Repeat
        {
            get { return this._repeat; }
            set
            {
                if (this._repeat == value) return;

                this._repeat = value;
                this.OnPropertyChanged("Repeat");
            }
        }

        //繰り返し時間
        public int TimeSpan
        {
            get { return this._timespan; }
            set
            {
                if (this._timespan == value) return;

                this._timespan = value;
                this.OnPropertyChanged("TimeSpan");
            }
        }

        //基準時刻
        public int BaseTime
        {
            get { return this._baseTime; }
        }

        /// <summary>
        /// 削除フラグ
        /// </summary>
        public bool Delete
        {
            get { return _delete; }
            set
            {
                if (this._delete == value) return;

                this._delete = value;
                this.OnPropertyChanged("Delete");
            }
        }

        public Business FixedBusiness
        {
            get { return _fixedBusiness; }
            set
            {
                if (_fixedBusiness == value) return;
                _fixedBusiness = value;
                OnPropertyChanged("FixedBusiness");
            }
        }

        //カテゴリー毎への基準時刻
        public string Offset
        {
            get { return _offset; }
            set
            {
                if (_offset == value ) return;

                _offset = value;
                OnPropertyChanged("Offset");
            }
        }

        //スケジュールオンフラグ
        public bool ScheduleON
        {
            get { return _scheduleON; }
            set
            {
                if (_scheduleON == value) return;
                _scheduleON = value;
                OnPropertyChanged("ScheduleON");
            }
        }

        //カテゴリータイトル
        public string CategoryTitle
        {
            get
            {
                return _categorytitle;
            }
            set
            {
                if (_categorytitle == value) return;
                _categorytitle =  value;
                OnPropertyChanged("CategoryTitle");
            }
        }
        #endregion


        /// <summary>
        /// Copies field values directly, so no change notifications are raised. The id, key, notify
        /// text, status, interval label, language string, event-cancel flag, base time, real start
        /// date, schedule-on flag and category title are not copied. The business, script and
        /// language array are shared by reference with si. _analysisTime is computed from si's base
        /// time, while this instance's AnalysisTime getter later recomputes it from its own base
        /// time.
        /// </summary>
        public void ScheduleCopy(ScheduleInfo si)
        {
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
            this._targetTime = si.TargetTime;
            this._business = si.BusinessData;
            this._script = si.ScriptData;
            this._passTheTime = si.PassTheTime;
            this._langlist = si.LangList;
            this._repeat = si.Repeat;
            this._timespan = si.TimeSpan;
            this._analysisTime = si.AnalysisTime;
            this._delete = si.Delete;
            this._lang = si.Lang;
            this._fixedBusiness = si.FixedBusiness;
            this._offset = si.Offset;
        }

        /// <summary>
        /// The nested Data initializer writes through the indexer of the Data object that Business
        /// already holds, so Data must be non-null after construction. Only base values are stored,
        /// not the Real* values. The start date goes under both "time.24h" and "StartDate", and the
        /// destination under both "destination" and "Destination".
        /// </summary>
        public Business ToBusiness()
        {
            return new Business
            {
                Key = BUSINESSES_KEY,
                Data =
                {
                    ["time.24h"] = _startDate,
                    ["destination"] = _destination,
                    ["ScheduleId"] = _scheduleId,
                    ["StartDate"] = _startDate,
                    ["StartDateAlt"] = _startDateAlt,
                    ["EndDate"] = _endDate,
                    ["EndDateAlt"] = _endDateAlt,
                    ["BoardingGate"] = _boardingGate,
                    ["BoardingGateAlt"] = _boardingGateAlt,
                    ["Destination"] = _destination,
                    ["DestinationAlt"] = _destinationAlt,
                    ["DestCode"] = _destCode,
                    ["DestCodeAlt"] = _destCodeAlt,
                    ["Delay"] = _delay,
                    ["Reason"] = _reason,
                    ["Naiyou"] = _sentence,
                    ["PlayGuid"] = _playGuid,
                }
            };
        }

        public bool IsStartDateChanged
        {
            get
            {
                return _startDateAlt.HasValue;
            }
        }

        public bool IsEndDateChanged
        {
            get
            {
                return _endDateAlt.HasValue;
            }
        }

        /// <summary>
        /// A null other returns -1, so non-null entries sort before null ones.
        /// </summary>
        public int CompareTo(ScheduleInfo other)
        {
            if (other == null) return -1;

            // Ties on start time are broken by gate. An entry with a null gate sorts after one
            // with a gate, and when both gates are null, the end dates decide.
            if (RealStartDate == other.RealStartDate)
            {
                if (RealBoardingGate == null)
                {
                    if (other.RealBoardingGate == null) return RealEndDate.CompareTo(other.RealEndDate);
                    return 1;
                }

                if (other.RealBoardingGate == null) return -1;

                var lh = 0;
                var rh = 0;
                // Numeric comparison runs only when both gates parse as integers, so "9" sorts
                // before "10". Mixed or non-numeric gates fall back to string comparison.
                if (Int32.TryParse(RealBoardingGate, out lh) && Int32.TryParse(other.RealBoardingGate, out rh))
                {
                    return lh.CompareTo(rh);
                }

                return RealBoardingGate.CompareTo(other.RealBoardingGate);
            }

            return RealStartDate.CompareTo(other.RealStartDate);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call covers the case where no handler is attached, including
            // after deserialization.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Handlers are excluded from serialization, so a deserialized instance starts with no
        /// subscribers on either event.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized]
        public event PropertyChangedEventHandler IsEventCancelPropertyChanged;
    }
}
