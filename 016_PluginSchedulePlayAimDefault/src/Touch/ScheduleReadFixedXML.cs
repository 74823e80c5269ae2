/*
 * Copies one XML schedule element's attributes into string fields and stamps it with today's local
 * date shifted by AddDate days.
 */
using System;
using System.Xml;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// スケジュールを切り替えながら日付計算を行う
    /// </summary>
    public class ScheduleReadFixedXML
    {
        public string XMLDate;
        public string Std;
        public string Etd;
        public string Destination;
        public string DestCode;
        public string Gate;
        public string Naiyou;

        public ScheduleReadFixedXML(XmlElement elem, int AddDate)
        {
            // For example, AddDate 1 gives tomorrow's date in yyyyMMdd form, and a negative value
            // goes back in time.
            XMLDate = DateTime.Today.Date.AddDays(AddDate).ToString("yyyyMMdd");
            // Colons are removed, so "08:30" becomes "0830". A missing attribute yields an empty
            // string.
            Std = elem.GetAttribute("std").Replace(":", "");
            Etd = elem.GetAttribute("etd").Replace(":", "");
            Destination = elem.GetAttribute("destination");
            DestCode = elem.GetAttribute("destcode");
            Gate = elem.GetAttribute("gate");
        }
    }
}
