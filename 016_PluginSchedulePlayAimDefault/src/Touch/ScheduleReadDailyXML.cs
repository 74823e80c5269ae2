/*
 * Turns one XML schedule element into a start date and time, an optional end date, and
 * destination, destination code and gate strings. Dates come from joining the date and time
 * attributes and parsing them exactly as "yyyy/MM/dd HH:mm" with the invariant culture. Input in
 * any other form makes ParseExact throw FormatException.
 */
using System;
using System.Xml;
using System.Globalization;
namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// スケジュールを切り替えながら日付計算を行う
    /// </summary>
    public class ScheduleReadDailyXML
    {
        public DateTime StartDate;
        public DateTime? EndDate;
        public string Dest;
        public string DestCode;
        public string Gate;
        private string fmt = "yyyy/MM/dd HH:mm";

        public ScheduleReadDailyXML(XmlElement elem)
        {
            var s = string.Format("{0} {1}", elem.GetAttribute("symd"), elem.GetAttribute("std"));
            StartDate = DateTime.ParseExact(s, fmt, CultureInfo.InvariantCulture);
            // EndDate is set only when eymd is non-empty, and it reuses the std time, so its clock
            // time matches StartDate.
            if (!string.IsNullOrEmpty(elem.GetAttribute("eymd")))
            {
                s = string.Format("{0} {1}", elem.GetAttribute("eymd"), elem.GetAttribute("std"));
                EndDate = DateTime.ParseExact(s, fmt, CultureInfo.InvariantCulture);
            }
            // GetAttribute returns an empty string for a missing attribute, so these fields are
            // empty rather than null.
            Dest = elem.GetAttribute("destination");
            DestCode = elem.GetAttribute("destcode");
            Gate = elem.GetAttribute("gate");
        }
    }

}
