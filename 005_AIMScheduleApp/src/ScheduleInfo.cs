/*
 * Models one broadcast schedule entry as bindable properties. Several values come in pairs, an
 * original and an Alt override, and the Real properties return the override when it is present.
 * CompareTo uses those properties to order entries by start, then gate, then end time. The main
 * constructor parses clock texts into a start DateTime on today's date and into seconds since
 * midnight, normalizes repeat and interval into a display label, and converts language codes
 * between two-letter and kanji forms. ScheduleCopy moves values from another instance without
 * raising events, and ToBusiness packs the base values into a Broadcasting.Business.
 */
using System;
using System.ComponentModel;

namespace AIM.ScheduleApp
{
    using Broadcasting = IXTERIX.Broadcasting;
    using Scripting = IXTERIX.Scripting;

    /// <summary>
    /// スケジュール情報
    /// </summary>
    [Serializable]
    public class ScheduleInfo : INotifyPropertyChanged, IComparable<ScheduleInfo>
    {
        /// <summary>
        /// このオブジェクト毎に個別に生成されたGuid。
        /// </summary>
        private Guid _scheduleId;
        /// <summary>
        /// 放送開始時刻
        /// </summary>
        private DateTime _startDate;
        /// <summary>
        /// 放送開始時刻を変更するのに使う代用項目。放送開始時刻を変更したら非NULLになる。
        /// </summary>
        private DateTime? _startDateAlt;
        /// <summary>
        /// 放送終了予定時刻
        /// </summary>
        private DateTime _endDate = DateTime.MinValue;
        /// <summary>
        /// 放送終了予定時刻を変更するのに使う代用項目。放送終了予定時刻を変更したら非NULLになる。
        /// </summary>
        private DateTime? _endDateAlt;
        /// <summary>
        /// 搭乗口
        /// </summary>
        private string _boardingGate;
        /// <summary>
        /// 搭乗口を変更するのに使う代用項目。搭乗口を変更したら非NULLになる。
        /// </summary>
        private string _boardingGateAlt;
        /// <summary>
        /// 行き先
        /// </summary>
        private string _destination;
        /// <summary>
        /// 行き先を変更するのに使う代用項目。行き先を変更したら非NULLになる。
        /// </summary>
        private string _destinationAlt;
        /// <summary>
        /// 行き先コード
        /// </summary>
        private string _destCode;
        /// <summary>
        /// 行き先コードを変更するのに使う代用項目。行き先コードを変更したら非NULLになる。
        /// </summary>
        private string _destCodeAlt;
        /// <summary>
        /// 遅延時間
        /// </summary>
        private int _delay;
        /// <summary>
        /// 遅延理由
        /// </summary>
        private string _reason;
        /// <summary>
        /// 放送文の中身
        /// </summary>
        private string _sentence;
        /// <summary>
        /// The parameterless constructor sets this to true; otherwise it changes only through
        /// IsNearest.
        /// </summary>
        private bool _isNearest;
        /// <summary>
        /// このオブジェクトと紐付ける放送ID。
        /// </summary>
        private Guid _playGuid;
        /// <summary>
        /// 使える言語リスト(日英中韓の組み合わせ)
        /// </summary>
        private string _guidableLangs;
        /// <summary>
        /// このオブジェクトの状態を表すフラグ。
        /// </summary>
        private ScheduleStatus _status;
        /// <summary>
        /// 放送間隔
        /// </summary>
        private string _interval;
        /// <summary>
        /// 放送実施時刻(秒に変換された数値)
        /// </summary>
        private int _targetTime;
        /// <summary>
        /// メッセージボックス
        /// </summary>
        private string _notify;
        /// <summary>
        /// イベント取消かどうか
        /// </summary>
        private bool _isEventCancel;
        /// <summary>
        /// スクリプトの種類
        /// </summary>
        private string _key;

        /// <summary>
        /// BU内部で使用する項目
        /// </summary>
        private Broadcasting.Business _business;

        /// <summary>
        /// スクリプト
        /// DB取得不可時は、この項目がNULLになっていて、放送が始まる前にメッセージボックスに
        /// エラーが表示される。
        /// </summary>
        private Scripting.Script _script;

        /// <summary>
        /// 放送開始時刻を過ぎたかどうか。
        /// 放送時刻を過ぎたらTrueにする。
        /// </summary>
        private bool _passTheTime;

        /// <summary>
        /// 放送文の言語リスト(echo用)
        /// </summary>
        private string[] _langlist;

        /// <summary>
        /// 放送回数spanTime差
        /// </summary>
        private int _timespan;

        /// <summary>
        /// AnalysisTimeの遅延成分
        /// </summary>
        private int _analysisTime;

        /// <summary>
        /// BaseTime
        /// </summary>
        private int _baseTime;

        /// <summary>
        /// 遅れ、変更前の放送開始時刻。
        /// 自動決定スケジュールの並びの調整に使用する。
        /// </summary>
        private DateTime _realStartDate;

        /// <summary>
        /// 削除フラグ
        /// </summary>
        private bool _delete;

        /// <summary>
        /// 言語リストエンコードへの受け渡し
        /// </summary>
        private string _lang;

        /// <summary>
        /// 未使用
        /// </summary>
        private Broadcasting.Business _fixedBusiness;

        /// <summary>
        /// 相対表記の格納に使用
        /// </summary>
        private String _offset;

        /// <summary>
        /// 繰返し回数
        /// </summary>
        private int _repeat = 1;

        /// <summary>
        /// The events are marked NonSerialized so subscribers are not serialized with the object;
        /// after deserialization both events are null until listeners attach again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The IsEventCancel setter raises this event instead of PropertyChanged, so a listener on
        /// PropertyChanged alone never sees cancel-flag changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler IsEventCancelPropertyChanged;

        /// <summary>
        /// スケジュール情報を作成するコンストラクタ
        /// </summary>
        /// <param name="offset">今日からの経過日数</param>
        /// <param name="sd">放送時刻(HHmm)</param>
        /// <param name="bg">2重化用搭乗口</param>
        /// <param name="dest">2重化用行先</param>
        public ScheduleInfo(int offset, string sd, string bg, string dest)
        {
            // Every constructor except the parameterless one assigns a fresh id, and ScheduleCopy
            // does not overwrite it, so copied entries keep their own identity.
            this._scheduleId = Guid.NewGuid();

            // sd must begin with four digits in HHmm form; for example, offset 1 and "0930" give
            // tomorrow at 09:30. A shorter or non-numeric sd makes Substring or int.Parse throw.
            int iHour = int.Parse(sd.Substring(0, 2));
            int iMinute = int.Parse(sd.Substring(2, 2));

            // Building from midnight of the offset day means hours past 23 roll into the following
            // day.
            this._startDate = DateTime.Today.AddDays(offset).AddHours(iHour).AddMinutes(iMinute);
            this._boardingGate = bg;
            this._destination = dest;
        }
        /// <summary>
        /// Takes ready-made dates; when ed is null, _endDate keeps its initial DateTime.MinValue.
        /// </summary>
        public ScheduleInfo(DateTime st, DateTime? ed, string bg, string dest, string destCode)
        {
            this._scheduleId = Guid.NewGuid();

            this._startDate = st;
            if (ed.HasValue) this._endDate = ed.Value;
            this._boardingGate = bg;
            this._destination = dest;
            this._destCode = destCode;
        }

        /// <summary>
        /// 新しいスケジュール情報を作成するのに使用するコンストラクタ
        /// </summary>
        /// <param name="offset">基準時刻(hh:mm)</param>
        /// <param name="sd">放送開始時刻</param>
        /// <param name="bg">2重化用搭乗口</param>
        /// <param name="dest">2重化用行先</param>
        /// <param name="script">スクリプトオブジェクト</param>
        /// <param name="langs">言語リスト(日英中韓)</param>
        /// <param name="key">スクリプトの種類</param>
        /// <param name="business">BU内部で使用する</param>
        /// <param name="isEventCancel">イベント取消かどうか</param>
        /// <param name="repeat">リピートの回数</param>
        /// <param name="interval">リピート間隔の秒数</param>
        /// <param name="fixedBusiness">未使用のため、NULLのままNewすること</param>
        public ScheduleInfo(String offset, string sd, string bg, string dest, Scripting.Script script, string[] langs, string key, Broadcasting.Business business, bool isEventCancel, int repeat, int interval, Broadcasting.Business fixedBusiness)
        {
            // Both labels stay "なし" unless the matching value passes its range check below.
            string strRepeat = "なし";
            string strInterval = "なし";

            this._scheduleId = Guid.NewGuid();
            this._key = key;

            if (script != null)
            {
                // Only the script's first sub-item becomes the displayed sentence.
                this._sentence = script.SubItems[0].ToString();
                this._notify = string.Empty;// 放送エラー詳細ウィンドウを消しなさい
            }
            else
            {
                // 放送内容を取得できない時は、放送文の言語は不明。
                this._sentence = "-";
                // 放送エラー詳細ウィンドウを有効化しない
                this._notify = "放送内容取得不可";
            }
            this._business = business;
            this._script = script;
            this._isEventCancel = isEventCancel;

            // repeatとinterval調整
            if (repeat == -1)
            {
                // -1 is kept unchanged and shown as the infinity sign.
                strRepeat = "∞";
            }
            else if (repeat > 0 && repeat <= 10 && repeat != 1)
            {
                // Only 2 to 10 get a count label, so 3 gives "3回". The values 1 and 0, anything
                // below -1 and anything above 10 all reach the else branch, become 1 and keep the
                // label "なし".
                strRepeat = repeat.ToString() + "回";
            }
            else
            {
                repeat = 1;
            }
            // Zero or negative intervals become 0. From 1 to 300 seconds the value is kept and
            // labelled, so 60 gives "60秒". Anything above 300 is also reset to 0 and shown as
            // "なし".
            if (interval <= 0)
            {
                interval = 0;
            }
            else if (interval > 0 && interval <= 300)
            {
                strInterval = interval.ToString() + "秒";
            }
            else
            {
                interval = 0;
            }
            // Repeat 3 with interval 60 gives "3回/60秒"; repeat 1 with interval 500 gives "なし/なし".
            this._interval = strRepeat + "/" + strInterval;

            // Only the date part of the current moment is used, so the start always falls on
            // today.
            DateTime t = DateTime.Now;
                    
            if(sd != null)
            {
                // sd is "HH:mm" with an optional ":ss". Fewer than two parts makes array[1] throw,
                // and non-numeric parts make int.Parse throw.
                string[] array = sd.Split(':');
                int i = int.Parse(array[0]);
                int j = int.Parse(array[1]);
                int k = 0;
                if (array.Length >= 3)
                {
                    k = int.Parse(array[2]);
                }
                // The DateTime constructor throws for an hour, minute or second out of range, so
                // "24:00" is rejected.
                this._startDate = new DateTime(t.Year, t.Month, t.Day, i, j, k);
                // Gives seconds since midnight, so "08:30" yields 8*3600+30*60 = 30600, and
                // AnalysisTime measures from BaseTime. When sd is null, _startDate stays
                // DateTime.MinValue and this stays 0.
                this._targetTime = i * 3600 + j * 60 + k;
            }
            if (offset != null)
            {
                // offset is read as "hh:mm" and any seconds part is ignored; "07:45" gives
                // BaseTime 27900. When offset is null, BaseTime stays 0.
                string[] array_sd = offset.Split(':');
                int h = int.Parse(array_sd[0]);
                int m = int.Parse(array_sd[1]);

                this._baseTime = h * 3600 + m * 60;
            }
            // Records the start as computed here. Later changes to StartDate or StartDateAlt do
            // not update it, so RealStartDate keeps this value.
            this._realStartDate = this._startDate;
            this._boardingGate = bg;
            this._destination = dest;

            // CreateLangSet returns an empty string, not null, when langs is null, so this block
            // runs every time. An empty set splits into one empty entry, which leaves _langlist
            // with a single null slot.
            this._guidableLangs = CreateLangSet(langs);
            if (this._guidableLangs != null)
            {
                this._lang = this._guidableLangs; 
                // Turns the kanji set back into codes and keeps the slashes, so "日/英" becomes
                // "ja/en".
                this._lang = this._lang.Replace("日", "ja");
                this._lang = this._lang.Replace("英", "en");
                this._lang = this._lang.Replace("中", "zh");
                this._lang = this._lang.Replace("韓", "ko");

                // 言語リストjaXXの形にする
                string[] wja = this._guidableLangs.Split('/');
                // There is one slot per entry. An entry matching no case leaves its slot null,
                // because count still advances.
                this._langlist = new string[wja.Length];
                int count = 0;
                foreach (string s in wja)
                {
                    switch (s)
                    {
                        case "日":
                            this._langlist[count] = "ja";
                            break;
                        case "英":
                            this._langlist[count] = "en";
                            break;
                        case "中":
                            this._langlist[count] = "zh";
                            break;
                        case "韓":
                            this._langlist[count] = "ko";
                            break;
                    }
                    count++;
                }
            }

            // Stores the normalized repeat and interval, not the raw arguments.
            this._repeat = repeat;
            this._timespan = interval;
            this._passTheTime = false;
            this._fixedBusiness = fixedBusiness;
            this._offset = offset;
        }

        /// <summary>
        /// Joins the codes with "/" and swaps each known code for its kanji, so {"ja","zh"} gives
        /// "日/中". Unknown codes pass through unchanged, and a null array gives an empty string.
        /// </summary>
        private string CreateLangSet(string[] langs)
        {
            string result = "";
            if (langs != null)
            {
                result = string.Join("/", langs);
                result = result.Replace("ja", "日");
                result = result.Replace("en", "英");
                result = result.Replace("zh", "中");
                result = result.Replace("ko", "韓");
            }
            
            return result;
        }

        /// <summary>
        /// テストデータ用に初期化をしていないコンストラクタ
        /// </summary>
        public ScheduleInfo()
        {
            // Fills the display fields with fixed sample text and all four languages; the id,
            // dates and gate stay at their defaults.
            this._sentence = "本日は晴天なり 東京特許許可局 新春シャンソンショー 生麦生米生卵";
            this._guidableLangs = "日/英/中/韓";
            this._isNearest = true;
            int num;
            // _boardingGate is still null here, so TryParse fails and leaves num at 0, which
            // selects ScheduleStatus.None.
            int.TryParse(this._boardingGate, out num);
            switch (num % 3)
            {
                default:
                    break;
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

        /// <summary>
        /// ScheduleId定義用PUBLIC_PROP
        /// </summary>
        public Guid ScheduleId
        {
            get
            {
                return this._scheduleId;
            }
        }

        /// <summary>
        /// StartDate定義用PUBLIC_PROP
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return this._startDate;
            }

            set
            {
                // DateTime equality compares ticks and ignores Kind.
                if (this._startDate == value) return;
                this._startDate = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("StartDate"));
                }
            }
        }

        /// <summary>
        /// StartDateAlt定義用PUBLIC_PROP
        /// </summary>
        public DateTime? StartDateAlt
        {
            get
            {
                return this._startDateAlt;
            }

            set
            {
                // In nullable comparison null equals null and a value never equals null, so
                // setting or clearing the override raises one notification.
                if (this._startDateAlt == value) return;
                this._startDateAlt = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("StartDateAlt"));
                }
            }
        }

        /// <summary>
        /// 放送予定時刻プロパティ
        /// </summary>
        public DateTime RealStartDate
        {
            // Unlike RealEndDate, this does not consult the Alt value. It returns the start
            // captured by the main constructor, or DateTime.MinValue for the other constructors.
            get
            {
                return this._realStartDate;
            }
        }

        /// <summary>
        /// EndDate定義用PUBLIC_PROP
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                return this._endDate;
            }

            set
            {
                if (this._endDate == value) return;
                this._endDate = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("EndDate"));
                }
            }
        }

        /// <summary>
        /// EndDateAlt定義用PUBLIC_PROP
        /// </summary>
        public DateTime? EndDateAlt
        {
            get
            {
                return this._endDateAlt;
            }

            set
            {
                if (this._endDateAlt == value) return;
                this._endDateAlt = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("EndDateAlt"));
                }
            }
        }

        /// <summary>
        /// 放送終了時刻プロパティ
        /// </summary>
        public DateTime RealEndDate
        {
            get
            {
                // Prefers the override when it has a value; with neither set, the result is
                // DateTime.MinValue.
                return this._endDateAlt ?? this._endDate;
            }
        }

        /// <summary>
        /// BoardingGate定義用PUBLIC_PROP
        /// </summary>
        public string BoardingGate
        {
            get
            {
                return this._boardingGate;
            }

            set
            {
                if (this._boardingGate == value) return;
                this._boardingGate = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("BoardingGate"));
                }
            }
        }

        /// <summary>
        /// BoardingGateAlt定義用PUBLIC_PROP
        /// </summary>
        public string BoardingGateAlt
        {
            get
            {
                return this._boardingGateAlt;
            }

            set
            {
                if (this._boardingGateAlt == value) return;
                this._boardingGateAlt = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("BoardingGateAlt"));
                }
            }
        }

        /// <summary>
        /// 搭乗口プロパティ
        /// </summary>
        public string RealBoardingGate
        {
            get
            {
                // An empty override counts as absent, so setting BoardingGateAlt to "" falls back
                // to the original gate.
                if (!string.IsNullOrEmpty(this._boardingGateAlt))
                    return this._boardingGateAlt;
                else
                    return this._boardingGate;
            }
        }

/// <summary>
        /// Destination定義用PUBLIC_PROP
        /// </summary>
        public string Destination
        {
            get
            {
                return this._destination;
            }

            set
            {
                if (this._destination == value) return;
                this._destination = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Destination"));
                }
            }
        }

        /// <summary>
        /// DestinationAlt定義用PUBLIC_PROP
        /// </summary>
        public string DestinationAlt
        {
            get
            {
                return this._destinationAlt;
            }

            set
            {
                if (this._destinationAlt == value) return;
                this._destinationAlt = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DestinationAlt"));
                }
            }
        }

        /// <summary>
        /// 行き先プロパティ
        /// </summary>
        public string RealDestination
        {
            get
            {
                // Uses the same fallback rule as RealBoardingGate: null or empty means no
                // override.
                if (!string.IsNullOrEmpty(this._destinationAlt))
                    return this._destinationAlt;
                else
                    return this._destination;
            }
        }

        /// <summary>
        /// DestCode定義用PUBLIC_PROP
        /// </summary>
        public string DestCode
        {
            get
            {
                return this._destCode;
            }

            set
            {
                // Neither this setter nor DestCodeAlt raises PropertyChanged, so bound listeners
                // are not told of code changes.
                if (this._destCode == value) return;
                this._destCode = value;
            }
        }

        /// <summary>
        /// DestCodeAlt定義用PUBLIC_PROP
        /// </summary>
        public string DestCodeAlt
        {
            get
            {
                return this._destCodeAlt;
            }

            set
            {
                if (this._destCodeAlt == value) return;
                this._destCodeAlt = value;
            }
        }

        /// <summary>
        /// 行き先コードプロパティ
        /// </summary>
        public string RealDestCode
        {
            get
            {
                // Follows the same null-or-empty fallback as the gate and destination.
                if (!string.IsNullOrEmpty(this._destCodeAlt))
                    return this._destCodeAlt;
                else
                    return this._destCode;
            }
        }

        /// <summary>
        /// Delay定義用PUBLIC_PROP
        /// </summary>
        public int Delay
        {
            get
            {
                return this._delay;
            }

            set
            {
                if (this._delay == value) return;
                this._delay = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Delay"));
                }
            }
        }

        /// <summary>
        /// Reason定義用PUBLIC_PROP
        /// </summary>
        public string Reason
        {
            get
            {
                return this._reason;
            }

            set
            {
                if (this._reason == value) return;
                this._reason = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Reason"));
                }
            }
        }

        /// <summary>
        /// 内容プロパティ
        /// </summary>
        public string Naiyou
        {
            // Exposes _sentence, which the main constructor fills from the script's first
            // sub-item, or with "-" when there is no script.
            get
            {
                return this._sentence;
            }

            set
            {
                if (this._sentence == value) return;
                this._sentence = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Naiyou"));
                }
            }
        }

        /// <summary>
        /// IsNearest定義用PUBLIC_PROP
        /// </summary>
        public bool IsNearest
        {
            get
            {
                return this._isNearest;
            }

            set
            {
                if (this._isNearest == value) return;
                this._isNearest = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsNearest"));
                }
            }
        }

        /// <summary>
        /// PlayGuid定義用PUBLIC_PROP
        /// </summary>
        public Guid PlayGuid
        {
            get
            {
                return this._playGuid;
            }

            set
            {
                if (this._playGuid == value) return;
                this._playGuid = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("PlayGuid"));
                }
            }
        }

        /// <summary>
        /// GuidableLangs定義用PUBLIC_PROP
        /// </summary>
        public string GuidableLangs
        {
            get
            {
                return this._guidableLangs;
            }

            set
            {
                if (this._guidableLangs == value) return;
                this._guidableLangs = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("GuidableLangs"));
                }
            }
        }

        /// <summary>
        /// Interval定義用PUBLIC_PROP
        /// </summary>
        public string Interval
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
        /// Status定義用PUBLIC_PROP
        /// </summary>
        public ScheduleStatus Status
        {
            get
            {
                return this._status;
            }

            set
            {
                if (this._status == value) return;
                this._status = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Status"));
                }
            }
        }

        /// <summary>
        /// TargetTime定義用PUBLIC_PROP
        /// </summary>
        public int TargetTime
        {
            get
            {
                return this._targetTime;
            }

            set
            {
                if (this._targetTime == value) return;
                this._targetTime = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("TargetTime"));
                }
            }
        }

        /// <summary>
        /// Notify定義用PUBLIC_PROP
        /// </summary>
        public string Notify
        {
            get
            {
                return this._notify;
            }

            set
            {
                if (this._notify == value) return;
                this._notify = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Notify"));
                }
            }
        }

        /// <summary>
        /// IsEventCancel定義用PUBLIC_PROP
        /// </summary>
        public bool IsEventCancel
        {
            get
            {
                return this._isEventCancel;
            }

            set
            {
                if (this._isEventCancel == value) return;
                this._isEventCancel = value;
                if (this.IsEventCancelPropertyChanged != null)
                {
                    this.IsEventCancelPropertyChanged(this, new PropertyChangedEventArgs("IsEventCancel"));
                }
            }
        }

        /// <summary>
        /// Key定義用PUBLIC_PROP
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

        /// <summary>
        /// AnalysisTime定義用PUBLIC_PROP
        /// </summary>
        public int AnalysisTime
        {
            // Wraps the difference into 0..86399, so a target past midnight still comes out
            // positive. Target 3600 (01:00) with base 82800 (23:00) gives (3600-82800+86400)%86400
            // = 7200, and target 30600 with base 27900 gives 2700. The getter also stores the
            // result in _analysisTime.
            get { return this._analysisTime = (this._targetTime - this._baseTime + 86400) % 86400; }
        }

        /// <summary>
        /// BusinessData定義用PUBLIC_PROP
        /// </summary>
        public Broadcasting.Business BusinessData
        {
            get
            {
                return this._business;
            }

            set
            {
                if (this._business == value) return;
                this._business = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("BusinessData"));
                }
            }
        }

        /// <summary>
        /// ScriptData定義用PUBLIC_PROP
        /// </summary>
        public Scripting.Script ScriptData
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
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ScriptData"));
                }
            }
        }

        /// <summary>
        /// PassTheTime定義用PUBLIC_PROP
        /// </summary>
        public bool PassTheTime
        {
            get
            {
                return this._passTheTime;
            }

            set
            {
                if (this._passTheTime == value) return;
                this._passTheTime = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("PassTheTime"));
                }
            }
        }

        /// <summary>
        /// LangList定義用PUBLIC_PROP
        /// </summary>
        public string[] LangList
        {
            get
            {
                return this._langlist;
            }

            set
            {
                // Array comparison is by reference, so changing elements in place raises nothing.
                if (this._langlist == value) return;
                this._langlist = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("LangList"));
                }
            }
        }

        /// <summary>
        /// Holds the slash-separated code form such as "ja/en", built by the main constructor.
        /// Setting it updates neither GuidableLangs nor LangList.
        /// </summary>
        public string Lang {
            get {
                return this._lang;
            }
            set {
                if (this._lang == value) return;
                this._lang = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Lang"));
                }
            }
        }
       
        /// <summary>
        /// Repeat定義用PUBLIC_PROP
        /// </summary>
        public int Repeat
        {
            get
            {
                return this._repeat;
            }

            set
            {
                if (this._repeat == value) return;
                this._repeat = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Repeat"));
                }
            }
        }

        /// <summary>
        /// TimeSpan定義用PUBLIC_PROP
        /// </summary>
        public int TimeSpan
        {
            get
            {
                return this._timespan;
            }

            set
            {
                if (this._timespan == value) return;
                this._timespan = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("TimeSpan"));
                }
            }
        }

        /// <summary>
        /// 基準時刻プロパティ
        /// </summary>
        public int BaseTime
        {
            // Set only from the main constructor's offset text and has no setter.
            get
            {
                return this._baseTime;
            }
        }


        /// <summary>
        /// Delete定義用PUBLIC_PROP
        /// </summary>
        public bool Delete
        {
            get
            {
                return this._delete;
            }

            set
            {
                if (this._delete == value) return;
                this._delete = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Delete"));
                }
            }
        }

        /// <summary>
        /// Fixedビジネスプロパティ
        /// </summary>
        public Broadcasting.Business FixedBusiness
        {
            get
            {
                return this._fixedBusiness;
            }

            set
            {
                if (this._fixedBusiness == value) return;
                this._fixedBusiness = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("FixedBusiness"));
                }
            }
        }

        /// <summary>
        /// Offset定義用PUBLIC_PROP
        /// </summary>
        public String Offset
        {
            get
            {
                return this._offset;
            }

            set
            {
                if (this._offset == value) return;
                this._offset = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Offset"));
                }
            }
        }

        /// <summary>
        /// 値をコピーする
        /// </summary>
        public void ScheduleCopy(ScheduleInfo si)
        {
            // Writes fields directly, so no PropertyChanged is raised for any copied value. The
            // id, GuidableLangs, the Interval label, Status, Notify, IsEventCancel, Key, BaseTime
            // and RealStartDate are not copied and keep this instance's values. Reference values
            // such as the script, the business data and the language array end up shared by both
            // objects.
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
            // Takes the source's AnalysisTime, computed from the source's TargetTime and BaseTime.
            // This instance's getter recomputes from its own BaseTime on the next read.
            this._analysisTime = si.AnalysisTime;
            this._delete = si.Delete;
            this._lang = si.Lang;
            this._fixedBusiness = si.FixedBusiness;
            this._offset = si.Offset;
        }

        public Broadcasting.Business ToBusiness()
        {
            // The nested initializer for Data has no new, so the entries are added through the
            // indexer of the Data object the Business already holds. The entries carry the base
            // and Alt fields separately rather than the Real values. "time" and "destination"
            // repeat the start date and destination under second keys.
            Broadcasting.Business business = new Broadcasting.Business
            {
                Key = Constz.BUSINESSES_NAME,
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
                    ["Naiyou"] = this._sentence,
                    ["PlayGuid"] = this._playGuid,
                }
            };
            return business;
        }

        /// <summary>
        /// 放送開始時刻が変化しているかどうか調べる。
        /// </summary>
        public bool IsStartDateChanged
        {
            // True once an override start is assigned, even if it equals StartDate.
            get { return this._startDateAlt != null; }
        }

        public bool IsEndDateChanged
        {
            get { return this._endDateAlt != null; }
        }

        /// <summary>
        /// 放送開始時刻、搭乗口、放送終了時刻の順で比較する。
        /// </summary>
        public int CompareTo(ScheduleInfo other)
        {
            // A null other sorts after this instance.
            if (other == null) return -1;

            // Orders by RealStartDate, the start captured at construction, not by StartDateAlt.
            if (this.RealStartDate != other.RealStartDate)
            {
                return this.RealStartDate.CompareTo(other.RealStartDate);
            }

            // Entries without a gate sort after those with one; two gateless entries fall back to
            // comparing end times.
            if (this.RealBoardingGate == null)
            {
                if (other.RealBoardingGate == null)
                {
                    return this.RealEndDate.CompareTo(other.RealEndDate);
                }
                return 1;
            }
            if (other.RealBoardingGate == null) return -1;

            int gate = 0;
            int otherGate = 0;
            // When both gates are numeric they compare as numbers, so "9" comes before "10".
            // Otherwise string comparison applies, under which "10" precedes "9". Equal gates
            // return 0 without looking at the end time.
            if (int.TryParse(this.RealBoardingGate, out gate) && int.TryParse(other.RealBoardingGate, out otherGate))
            {
                return gate.CompareTo(otherGate);
            }
            return this.RealBoardingGate.CompareTo(other.RealBoardingGate);
        }
    }
}
