/*
 * Wraps a ScheduleInfo record as a bindable view model. Most setters raise PropertyChanged when
 * the value changes, and each value paired with an Alt override has a Real property that prefers
 * the override. One constructor copies every field from a ScheduleInfo and keeps that object for
 * Schedule, while the parameterless one fills in fixed text and languages. ToBusiness flattens the
 * fields into a Business keyed by Constz.BUSINESSES_NAME. FromBusiness reads them back by writing
 * the fields directly, so no change events fire during a restore.
 */
using System;
using System.ComponentModel;
using IXTERIX.Broadcasting;

namespace Plugin.SchedulePlay.AimDefault.Touch.DataViews
{
    class ScheduleInfoView: INotifyPropertyChanged
    {
        public ScheduleInfoView()
        {
            _sentence = "本日は晴天なり 東京特許許可局 新春シャンソンショー 生麦生米生卵";
            _guidableLangs = "日/英/中/韓";
            _isNearest = true;
            var _boardingGateNum = 0;
            // _boardingGate has not been assigned yet, so it is null here; int.TryParse returns
            // false and sets _boardingGateNum to 0, so the switch below takes case 0 and Status
            // starts as None.
            int.TryParse(_boardingGate, out _boardingGateNum);
            // The remainder maps a gate number to a status: 0 gives None, 1 Modified, 2 OnAir,
            // e.g. 7 % 3 = 1. A negative number gives a negative remainder, matches no case, and
            // leaves the default None.
            switch (_boardingGateNum % 3)
            {
                case 0:
                    _status = ScheduleStatus.None;
                    break;
                case 1:
                    _status = ScheduleStatus.Modified;
                    break;
                case 2:
                    _status = ScheduleStatus.OnAir;
                    break;
            }
        }

        /// <summary>
        /// Copies each schedule value into its backing field directly, so no PropertyChanged events
        /// are raised during construction. Status and IsModified are not taken from si and start as
        /// None and false. A null si throws NullReferenceException on the first member access.
        /// </summary>
        public ScheduleInfoView(ScheduleInfo si)
        {
            _scheduleId = si.ScheduleId;
            _startDate = si.StartDate;
            _startDateAlt = si.StartDateAlt;
            _endDate = si.EndDate;
            _endDateAlt = si.EndDateAlt;
            _boardingGate = si.BoardingGate;
            _boardingGateAlt = si.BoardingGateAlt;
            _destination = si.Destination;
            _destinationAlt = si.DestinationAlt;
            _destCode = si.DestCode;
            _destCodeAlt = si.DestCodeAlt;
            _delay = si.Delay;
            _reason = si.Reason;
            // The Naiyou value is stored in _sentence, which backs the Naiyou property.
            _sentence = si.Naiyou;
            _isNearest = si.IsNearest;
            _playGuid = si.PlayGuid;
            _guidableLangs = si.GuidableLangs;

            // The source object is kept so Schedule returns the exact instance this view was built
            // from; the setters below assign only this view's fields, not si.
            _schedule = si;
        }

        #region IPropertyChanged

        /// <summary>
        /// Raised by every setter except DestCode and DestCodeAlt, and only when the new value
        /// differs from the stored one. The Real properties never raise it, so a binding on
        /// RealStartDate is not told when StartDateAlt changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Members

        private Guid _scheduleId;
        /// <summary>
        /// Read-only: set only by the ScheduleInfo constructor and not restored by FromBusiness.
        /// </summary>
        public Guid ScheduleId
        {
            get { return _scheduleId; }
        }

        private DateTime _startDate;
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                // Returning on an equal value keeps bindings from receiving redundant
                // notifications; each notifying setter below follows this compare, assign, raise
                // order.
                if (_startDate == value)
                    return;
                _startDate = value;
                // The string passed must match the property name exactly, or views bound to
                // StartDate will not refresh.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("StartDate"));
            }
        }
        
        private DateTime? _startDateAlt;
        public DateTime? StartDateAlt
        {
            get { return _startDateAlt; }
            set
            {
                if (_startDateAlt == value)
                    return;
                _startDateAlt = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("StartDateAlt"));
            }
        }

        /// <summary>
        /// The effective start is the override when StartDateAlt has a value, else StartDate. For
        /// example, StartDate 10:00 with StartDateAlt null gives 10:00, and with StartDateAlt 10:30
        /// gives 10:30.
        /// </summary>
        public DateTime RealStartDate
        {
            get { return _startDateAlt ?? _startDate; }
        }
        
        /// <summary>
        /// MinValue is also default(DateTime), so an unset end date reads as MinValue.
        /// </summary>
        private DateTime _endDate = DateTime.MinValue;
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (_endDate == value)
                    return;
                _endDate = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("EndDate"));
            }
        }
        
        private DateTime? _endDateAlt;
        public DateTime? EndDateAlt
        {
            get { return _endDateAlt; }
            set
            {
                if (_endDateAlt == value)
                    return;
                _endDateAlt = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("EndDateAlt"));
            }
        }

        /// <summary>
        /// Same override rule as RealStartDate, applied to the end date.
        /// </summary>
        public DateTime RealEndDate
        {
            get { return _endDateAlt ?? _endDate; }
        }

        private string _boardingGate;
        public string BoardingGate
        {
            get { return _boardingGate; }
            set
            {
                if (_boardingGate == value)
                    return;
                _boardingGate = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("BoardingGate"));
            }
        }

        private string _boardingGateAlt;
        public string BoardingGateAlt
        {
            get { return _boardingGateAlt; }
            set
            {
                if (_boardingGateAlt == value)
                    return;
                _boardingGateAlt = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("BoardingGateAlt"));
            }
        }

        /// <summary>
        /// Unlike the date pair, an empty override also counts as absent: BoardingGateAlt "" with
        /// BoardingGate "12" returns "12".
        /// </summary>
        public string RealBoardingGate
        {
            get
            {
                if (!string.IsNullOrEmpty(_boardingGateAlt))
                    return _boardingGateAlt;
                return _boardingGate;
            }
        }

        private string _destination;
        public string Destination
        {
            get { return _destination; }
            set
            {
                if (_destination == value)
                    return;
                _destination = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Destination"));
            }
        }

        private string _destinationAlt;
        public string DestinationAlt
        {
            get { return _destinationAlt; }
            set
            {
                if (_destinationAlt == value)
                    return;
                _destinationAlt = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DestinationAlt"));
            }
        }

        /// <summary>
        /// Same rule as RealBoardingGate: a null or empty DestinationAlt falls back to Destination.
        /// </summary>
        public string RealDestination
        {
            get
            {
                if (!string.IsNullOrEmpty(_destinationAlt))
                    return _destinationAlt;
                return _destination;
            }
        }

        private string _destCode;
        public string DestCode
        {
            get { return _destCode; }
            // Unlike the other setters, this one raises no PropertyChanged, so bound views see a
            // new DestCode only when they read it again.
            set
            {
                if (_destCode == value)
                    return;
                _destCode = value;
            }
        }

        private string _destCodeAlt;
        public string DestCodeAlt
        {
            get { return _destCodeAlt; }
            // Like DestCode, this setter stores the value without raising PropertyChanged.
            set
            {
                if (_destCodeAlt == value)
                    return;
                _destCodeAlt = value;
            }
        }

        /// <summary>
        /// A null or empty DestCodeAlt falls back to DestCode.
        /// </summary>
        public string RealDestCode
        {
            get
            {
                if (!string.IsNullOrEmpty(_destCodeAlt))
                    return _destCodeAlt;
                return _destCode;
            }
        }

        private int _delay;
        public int Delay
        {
            get { return _delay; }
            set
            {
                if (_delay == value)
                    return;
                _delay = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Delay"));
            }
        }

        private string _reason;
        public string Reason
        {
            get { return _reason; }
            set
            {
                if (_reason == value)
                    return;
                _reason = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Reason"));
            }
        }
        
        private string _sentence;
        /// <summary>
        /// The property is exposed and announced as "Naiyou", though its backing field is
        /// _sentence.
        /// </summary>
        public string Naiyou
        {
            get { return _sentence; }
            set
            {
                if (_sentence == value)
                    return;
                _sentence = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Naiyou"));
            }
        }

        private bool _isNearest;
        public bool IsNearest
        {
            get { return _isNearest; }
            set
            {
                if (_isNearest == value)
                    return;
                _isNearest = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsNearest"));
            }
        }

        private Guid _playGuid;
        public Guid PlayGuid
        {
            get { return _playGuid; }
            set
            {
                if (_playGuid == value)
                    return;
                _playGuid = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PlayGuid"));
            }
        }

        private string _guidableLangs;
        public string GuidableLangs
        {
            get { return _guidableLangs; }
            set
            {
                if (_guidableLangs == value)
                    return;
                _guidableLangs = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GuidableLangs"));
            }
        }

        private bool _isModified;
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified == value)
                    return;
                    
                _isModified = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsModified"));
            }
        }

        /// <summary>
        /// Only the parameterless constructor assigns this field; otherwise it stays None until
        /// Status is set.
        /// </summary>
        private ScheduleStatus _status;

        public ScheduleStatus Status
        {
            get { return _status; }
            set
            {
                if (_status == value)
                    return;
                _status = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Status"));
            }
        }

        #region Sync

        /// <summary>
        /// Null when the view is built by the parameterless constructor; FromBusiness leaves it
        /// unchanged.
        /// </summary>
        private ScheduleInfo _schedule;

        public ScheduleInfo Schedule
        {
            get { return _schedule; }
        }

        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// The Data block is an index initializer on the collection Business already holds, so it
        /// writes into it rather than replacing it. StartDate and Destination appear twice, under
        /// "time"/"destination" and under their own names. Naiyou, IsNearest, IsModified and Status
        /// are not written.
        /// </summary>
        public Business ToBusiness()
        {
            return new Business
            {
                Key = Constz.BUSINESSES_NAME,
                Data =
                {
                    ["time"] = _startDate,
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
                    ["GuidableLangs"] = _guidableLangs,
                    ["PlayGuid"] = _playGuid
                }
            };
        }

        /// <summary>
        /// Restores the fields that ToBusiness writes by assigning the backing fields directly, so
        /// no PropertyChanged events fire and bound views are not notified. ScheduleId and Schedule
        /// keep their current values.
        /// </summary>
        public void FromBusiness(Business biz)
        {
            _startDate = biz.Data["StartDate"];
            _startDateAlt = biz.Data["StartDateAlt"];
            _endDate = biz.Data["EndDate"];
            _endDateAlt = biz.Data["EndDateAlt"];
            _boardingGate = biz.Data["BoardingGate"];
            _boardingGateAlt = biz.Data["BoardingGateAlt"];
            _destination = biz.Data["Destination"];
            _destinationAlt = biz.Data["DestinationAlt"];
            _destCode = biz.Data["DestCode"];
            _destCodeAlt = biz.Data["DestCodeAlt"];
            _delay = (int)biz.Data["Delay"];
            _reason = biz.Data["Reason"];
            // Naiyou is optional: when the key is absent the text becomes string.Empty. A Business
            // from ToBusiness has no such key, so a round trip clears it.
            _sentence = biz.Data.ContainsKey("Naiyou") ? biz.Data["Naiyou"] : string.Empty;
            // The stored value is converted to a Guid through SharedFunction.GetGuid instead of
            // being assigned directly.
            _playGuid = SharedFunction.GetGuid(biz.Data["PlayGuid"]);
            _guidableLangs = biz.Data["GuidableLangs"];

            // These run last, so the "time" and "destination" entries override the "StartDate" and
            // "Destination" values read above; with StartDate 09:00 and time 09:15, _startDate
            // ends as 09:15.
            _startDate = biz.Data["time"];
            _destination = biz.Data["destination"];
        }
        #endregion
    }
}
