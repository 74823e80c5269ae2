/*
 * Holds one scheduled play entry: start and end time, boarding gate, destination and destination
 * code, each with an optional override, plus delay, reason, text and play identifiers. Each Real*
 * property returns the override when it is set and otherwise the base value. CompareTo orders
 * entries by those resolved values, so a sorted list follows effective start time, then gate. Most
 * setters raise PropertyChanged only when the value actually changes, while the constructors and
 * ScheduleCopy write fields directly without notifying. ToBusiness packs the base fields into a
 * Business record keyed by Constz.BUSINESSES_NAME.
 */
using System;
using System.ComponentModel;
using IXTERIX.Broadcasting;

namespace Plugin.SchedulePlay.AimDefault
{
    public class ScheduleInfo : INotifyPropertyChanged, IComparable<ScheduleInfo>
    {
        /// <summary>
        /// Created once per instance in every constructor and never reassigned, so ScheduleCopy
        /// keeps each entry's own id.
        /// </summary>
        private Guid _scheduleId;
        private DateTime _startDate;
        /// <summary>
        /// Null means no override; RealStartDate then falls back to _startDate.
        /// </summary>
        private DateTime? _startDateAlt;
        private DateTime? _endDateAlt;
        private string _boardingGate;
        private string _boardingGateAlt;
        private string _destination;
        private string _destinationAlt;
        private string _destCode;
        private string _destCodeAlt;
        private int _delay;
        private string _reason;
        /// <summary>
        /// Exposed through the Naiyou property and written under the "Naiyou" key by ToBusiness.
        /// </summary>
        private string _sentence;
        private bool _isNearest;
        private Guid _playGuid;
        private string _guidableLangs;
        private ScheduleStatus _status;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stays DateTime.MinValue unless a constructor or setter supplies an end, so MinValue
        /// stands for no end time.
        /// </summary>
        private DateTime _endDate = DateTime.MinValue;

        /// <summary>
        /// Builds the start from a day offset and an "HHmm" string: offset 1 with "0930" gives
        /// tomorrow at 09:30. Because AddHours carries over, "2530" lands at 01:30 on the following
        /// day. A string shorter than four characters makes Substring throw, and non-digits make
        /// int.Parse throw.
        /// </summary>
        public ScheduleInfo(int offset, string sd, string bg, string dest)
        {
            _scheduleId = Guid.NewGuid();
            var hh = int.Parse(sd.Substring(0, 2));
            var mm = int.Parse(sd.Substring(2, 2));
            _startDate = DateTime.Today.AddDays(offset).AddHours(hh).AddMinutes(mm);
            _boardingGate = bg;
            _destination = dest;
        }

        /// <summary>
        /// A null end date leaves _endDate at DateTime.MinValue.
        /// </summary>
        public ScheduleInfo(DateTime st, DateTime? ed, string bg, string dest, string destCode)
        {
            _scheduleId = Guid.NewGuid();
            _startDate = st;
            if (ed != null)
            {
                _endDate = ed.Value;
            }
            _boardingGate = bg;
            _destination = dest;
            _destCode = destCode;
        }

        /// <summary>
        /// Fills sample text, language list and nearest flag, then derives Status from the boarding
        /// gate number.
        /// </summary>
        public ScheduleInfo()
        {
            _scheduleId = Guid.NewGuid();
            _sentence = "本日は晴天なり 東京特許許可局 新春シャンソンショー 生麦生米生卵";
            _guidableLangs = "日/英/中/韓";
            _isNearest = true;

            // _boardingGate is still null here, so TryParse returns false with num set to 0, and
            // the switch selects ScheduleStatus.None.
            int num;
            int.TryParse(_boardingGate, out num);

            switch (num % 3)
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

        public Guid ScheduleId => _scheduleId;

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                // Like the other notifying setters, this returns early on an equal value so
                // listeners see only real changes.
                if (_startDate == value) return;
                _startDate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StartDate)));
            }
        }

        public DateTime? StartDateAlt
        {
            get { return _startDateAlt; }
            set
            {
                if (_startDateAlt == value) return;
                _startDateAlt = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StartDateAlt)));
            }
        }

        /// <summary>
        /// The override wins whenever it has a value, even one equal to StartDate.
        /// </summary>
        public DateTime RealStartDate => StartDateAlt ?? StartDate;

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (_endDate == value) return;
                _endDate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EndDate)));
            }
        }

        public DateTime? EndDateAlt
        {
            get { return _endDateAlt; }
            set
            {
                if (_endDateAlt == value) return;
                _endDateAlt = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EndDateAlt)));
            }
        }

        /// <summary>
        /// Falls back to EndDate, which may still be DateTime.MinValue when no end was given.
        /// </summary>
        public DateTime RealEndDate => EndDateAlt ?? EndDate;

        public string BoardingGate
        {
            get { return _boardingGate; }
            set
            {
                if (_boardingGate == value) return;
                _boardingGate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BoardingGate)));
            }
        }

        public string BoardingGateAlt
        {
            get { return _boardingGateAlt; }
            set
            {
                if (_boardingGateAlt == value) return;
                _boardingGateAlt = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BoardingGateAlt)));
            }
        }

        /// <summary>
        /// Unlike the date pairs, an empty override string also falls back: BoardingGateAlt "" with
        /// BoardingGate "3" yields "3".
        /// </summary>
        public string RealBoardingGate
        {
            get
            {
                if (!string.IsNullOrEmpty(_boardingGateAlt)) return _boardingGateAlt;
                return _boardingGate;
            }
        }

        public string Destination
        {
            get { return _destination; }
            set
            {
                if (_destination == value) return;
                _destination = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Destination)));
            }
        }

        public string DestinationAlt
        {
            get { return _destinationAlt; }
            set
            {
                if (_destinationAlt == value) return;
                _destinationAlt = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DestinationAlt)));
            }
        }

        /// <summary>
        /// Uses the same fallback rule: a null or empty DestinationAlt yields Destination.
        /// </summary>
        public string RealDestination
        {
            get
            {
                if (!string.IsNullOrEmpty(_destinationAlt)) return _destinationAlt;
                return _destination;
            }
        }

        public string DestCode
        {
            get { return _destCode; }
            // This setter and DestCodeAlt's store the value without raising PropertyChanged.
            set
            {
                if (_destCode == value) return;
                _destCode = value;
            }
        }

        public string DestCodeAlt
        {
            get { return _destCodeAlt; }
            set
            {
                if (_destCodeAlt == value) return;
                _destCodeAlt = value;
            }
        }

        /// <summary>
        /// Uses the same fallback rule: a null or empty DestCodeAlt yields DestCode.
        /// </summary>
        public string RealDestCode
        {
            get
            {
                if (!string.IsNullOrEmpty(_destCodeAlt)) return _destCodeAlt;
                return _destCode;
            }
        }

        public int Delay
        {
            get { return _delay; }
            set
            {
                if (_delay == value) return;
                _delay = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Delay)));
            }
        }

        public string Reason
        {
            get { return _reason; }
            set
            {
                if (_reason == value) return;
                _reason = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Reason)));
            }
        }

        public string Naiyou
        {
            get { return _sentence; }
            set
            {
                if (_sentence == value) return;
                _sentence = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Naiyou)));
            }
        }

        public bool IsNearest
        {
            get { return _isNearest; }
            set
            {
                if (_isNearest == value) return;
                _isNearest = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNearest)));
            }
        }

        public Guid PlayGuid
        {
            get { return _playGuid; }
            set
            {
                if (_playGuid == value) return;
                _playGuid = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PlayGuid)));
            }
        }

        public string GuidableLangs
        {
            get { return _guidableLangs; }
            set
            {
                if (_guidableLangs == value) return;
                _guidableLangs = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GuidableLangs)));
            }
        }

        public ScheduleStatus Status
        {
            get { return _status; }
            set
            {
                if (_status == value) return;
                _status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        /// <summary>
        /// Copies schedule fields from si by writing the backing fields directly, so no
        /// PropertyChanged events fire. ScheduleId, GuidableLangs and Status keep this instance's
        /// values.
        /// </summary>
        public void ScheduleCopy(ScheduleInfo si)
        {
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
            _sentence = si.Naiyou;
            _isNearest = si.IsNearest;
            _playGuid = si.PlayGuid;
        }

        /// <summary>
        /// Writes the base and override fields separately, not the resolved Real* values. The start
        /// date appears under both "time" and "StartDate", and the destination under both
        /// "destination" and "Destination". GuidableLangs, IsNearest and Status are not included.
        /// Unset nullable dates are stored as null.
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
                    ["Naiyou"] = _sentence,
                    ["PlayGuid"] = _playGuid,
                }
            };
        }

        /// <summary>
        /// True whenever an override exists, even one equal to the base date.
        /// </summary>
        public bool IsStartDateChanged => _startDateAlt.HasValue;
        public bool IsEndDateChanged => _endDateAlt.HasValue;

        /// <summary>
        /// Compares by RealStartDate first. On equal start times the gate breaks the tie: a null
        /// gate sorts after a non-null one, and two null gates fall back to RealEndDate. A null
        /// other returns -1, so this entry sorts before it.
        /// </summary>
        public int CompareTo(ScheduleInfo other)
        {
            if (other == null)
            {
                return -1;
            }

            if (RealStartDate == other.RealStartDate)
            {
                if (RealBoardingGate == null)
                {
                    if (other.RealBoardingGate == null)
                    {
                        return RealEndDate.CompareTo(other.RealEndDate);
                    }

                    return 1;
                }

                if (other.RealBoardingGate == null)
                {
                    return -1;
                }

                int x = 0;
                int y = 0;

                // Numeric gates compare as numbers, so "2" sorts before "10". If either gate fails
                // to parse, the comparison falls through to string ordering.
                if (int.TryParse(RealBoardingGate, out x) && int.TryParse(other.RealBoardingGate, out y))
                {
                    return x.CompareTo(y);
                }

                // Plain string CompareTo is culture-sensitive, so "10" sorts before "2" and before
                // "A1" here.
                return RealBoardingGate.CompareTo(other.RealBoardingGate);
            }

            return RealStartDate.CompareTo(other.RealStartDate);
        }
    }
}
