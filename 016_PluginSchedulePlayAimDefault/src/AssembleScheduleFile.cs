/*
 * Loads broadcast schedules from schedule.xml files into memory. Each /aim/schedules element
 * becomes a named list of ScheduleData and one ScheduleOffsetList entry holding its offset.
 * Initialize tries its sources in a fixed order: the import files passed in, then schedule.xml in
 * the Schedule folder, then schedule.xml in its primary subfolder. It stops at the first source
 * that yields files and feeds each of them to CreateScheduleData. Each event is normalized on the
 * way: its time is reformatted, repeat and interval are limited to the values the settings allow,
 * its languages are ordered by SortLanguage, and its items are copied into two Business objects
 * that differ only in key naming. Errors while reading a file are logged, and a warning dialog is
 * shown when events fail to parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using IXTERIX.Broadcasting;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using System.IO;

namespace Plugin.SchedulePlay.AimDefault
{
    public class AssembleScheduleFile
    {
        /// <summary>
        /// Schedule lists keyed by the name attribute of each schedules element; a later element
        /// with the same name replaces the earlier list. Stays null when Initialize never runs or
        /// the Schedule folder is missing.
        /// </summary>
        public Dictionary<string, List<ScheduleData>> _scheduleOriginalData;
        /// <summary>
        /// One entry per schedules element read, in file order, including duplicate names and
        /// schedules whose events failed to parse.
        /// </summary>
        public List<ScheduleOffsetList> _scheduleOffsetList;

        private string[] _importFiles;
        /// <summary>
        /// Stays "Schedule" unless the import files and Schedule\schedule.xml both come up empty
        /// and Schedule\primary supplies the file, in which case it becomes "primary".
        /// </summary>
        public string LoadSource = "Schedule";
        private Dictionary<string, string> _langlist;
        private string _offsetFromSetting = Settings.Offset.Value;
        /// <summary>
        /// Settings are read once, when the instance is built, and are later compared as exact
        /// strings. A setting of "1, 2" holds " 2", so a repeat of 2 would not match.
        /// </summary>
        private string[] _repeatArray = Settings.Repeats.Value.Split(',');
        private string[] _intervalArray = Settings.Intervals.Value.Split(',');

        /// <summary>
        /// With importFiles null nothing is loaded and both public collections stay null. With any
        /// array, even an empty one, Initialize runs and tries the import files first.
        /// </summary>
        public AssembleScheduleFile(string[] importFiles, Dictionary<string, string> langlist)
        {
            _importFiles = importFiles;
            _langlist = langlist;

            if (_importFiles != null)
                Initialize();
        }
        /// <summary>
        /// Loads from the Schedule folders only. Because _importFiles stays null, no warning is
        /// logged when a folder has no schedule.xml.
        /// </summary>
        public AssembleScheduleFile(Dictionary<string, string> langlist)
        {
            _langlist = langlist;

            Initialize();
        }

        private void Initialize()
        {
            // Without the Schedule folder nothing is loaded, not even the import files, and the
            // collections stay null.
            if (Directory.Exists(Constz.Folder.Schedule))
            {
                _scheduleOriginalData = new Dictionary<string, List<ScheduleData>>();
                _scheduleOffsetList = new List<ScheduleOffsetList>();

                // Returns true after loading every file when getfiles yields at least one path;
                // otherwise it returns false so that the caller tries the next source.
                Func<Func<string[]>, string, string, bool> fnLoadSchedule =
                    (Func<string[]> getfiles, string source, string messageform) =>
                    {
                        var loadfiles = getfiles();
                        if (loadfiles != null && loadfiles.Length > 0)
                        {
                            LoadSource = source;
                            foreach (var file in loadfiles)
                            {
                                Log.WriteEntry("CreateScheduleData", string.Format(messageform, file));
                                CreateScheduleData(file);
                            }
                            return true;
                        }
                        else
                        {
                            try
                            {
                                // The warning is logged only in import mode. It is thrown inside
                                // this try so that the catch hands it to Log.WriteException.
                                if (_importFiles != null)
                                    throw new FileException(LogLevel.WARN, 6011, string.Format("{0}フォルダにschedule.xmlがありません。スケジュールの読み込みに失敗しました。", source), null);
                            }
                            catch (BaseException e)
                            {
                                Log.WriteException(e);
                            }
                            return false;
                        }
                    };
                Func<string, Func<string[]>> fnGetSchedule =
                    (string folder) =>
                    {
                        // A missing folder yields null, which the loader treats like an empty
                        // result.
                        return () => { return Directory.Exists(folder) ? Directory.GetFiles(folder, "schedule.xml") : null; };
                    };

                // Fallback chain: import files, then Schedule\schedule.xml, then
                // Schedule\primary\schedule.xml. A later source is tried only when every earlier
                // one found nothing.
                if (!fnLoadSchedule(() => _importFiles, "Schedule", "スケジュール「{0}」のインポートを開始しました。"))
                    if (!fnLoadSchedule(fnGetSchedule(Constz.Folder.Schedule), "Schedule", "スケジュール「{0}」のロードを開始しました。"))
                        fnLoadSchedule(fnGetSchedule(Path.Combine(Constz.Folder.Schedule, "primary")), "primary", "スケジュール「{0}」のロードを開始しました。");
            }
        }

        private void CreateScheduleData(string schedulefile)
        {
            // A path that does not exist is skipped without any log entry.
            if (File.Exists(schedulefile))
            {
                try
                {
                    XmlDocument scheduleData = new XmlDocument();
                    // With no resolver, DTDs and external entities referenced by the file are not
                    // fetched.
                    scheduleData.XmlResolver = null;
                    scheduleData.Load(schedulefile);

                    // Only schedules elements directly under the root aim element are read. If
                    // there are none, the else branch logs a format warning.
                    XmlNodeList schedules = scheduleData.SelectNodes("/aim/schedules");
                    if (schedules.Count > 0)
                    {
                        foreach (XmlElement schedule in schedules)
                        {
                            string key = schedule.GetAttribute("name");

                            var offset = schedule.GetAttribute("offset");
                            DateTime oft;
                            // An offset that is missing or does not parse falls back to the
                            // setting; a parsed one is turned into "HH:mm" text.
                            if (!DateTime.TryParse(offset, out oft))
                                offset = _offsetFromSetting;
                            else
                                offset = oft.ToString("HH:mm", CultureInfo.InvariantCulture);

                            // The offset entry is added before the events are parsed, so it exists
                            // even if the catch below fires. For example, offset "6:30" is stored
                            // as "06:30".
                            _scheduleOffsetList.Add(new ScheduleOffsetList(key, offset));

                            // repeat and interval are declared outside the loop, but each event
                            // below sets them again.
                            List<ScheduleData> list = new List<ScheduleData>();
                            int repeat = 1;
                            int interval = 0;
                            try
                            {
                                // Every child is cast to XmlElement. A non-element child, such as
                                // an XML comment, throws here and, like any error in this block,
                                // ends parsing of this schedule in the catch below.
                                foreach (XmlElement el in schedule)
                                {
                                    var time = el.GetAttribute("time");
                                    DateTime dt;
                                    // An event whose time attribute does not parse is skipped. A
                                    // parsed time is normalized, so "9:05" becomes "09:05:00".
                                    if (DateTime.TryParse(time, out dt))
                                    {
                                        time = dt.ToString("HH:mm:ss", CultureInfo.InvariantCulture);

                                        var scriptkey = el.GetAttribute("scriptkey");
                                        var title = el.GetAttribute("title");
                                        // A missing langs attribute gives an empty string, which
                                        // splits into one empty entry; SortLanguage then returns
                                        // every configured language.
                                        string[] lang = el.GetAttribute("langs").Split('/');
                                        lang = SortLanguage(lang);

                                        string langlocation = "";
                                        // GetAttribute returns an empty string, not null, for a
                                        // missing attribute, so this always runs. langlocation is
                                        // the text before the first underscore, so "JP_news" gives
                                        // "JP".
                                        if (scriptkey != null)
                                            langlocation = scriptkey.Split('_')[0];

                                        // Repeat falls back to 1 when it does not parse, when the
                                        // Repeats setting is empty, or when its text is not listed
                                        // in that setting. For example, with Repeats "1,2,3",
                                        // repeat="5" becomes 1.
                                        if (!int.TryParse(el.GetAttribute("repeat"), out repeat))
                                            repeat = 1;
                                        else if (string.IsNullOrEmpty(Settings.Repeats.Value))
                                            repeat = 1;

                                        if (!_repeatArray.Contains(repeat.ToString())) // 리액트 시 스케줄 목록엔 수정이 안되므로, 강제로 1로 고정
                                            repeat = 1;

                                        // Interval follows the same rules with a fallback of 0,
                                        // and it is forced to 0 below whenever repeat is 1.
                                        if (!int.TryParse(el.GetAttribute("interval"), out interval))
                                            interval = 0;
                                        else if (string.IsNullOrEmpty(Settings.Intervals.Value))
                                            interval = 0;

                                        if (!_intervalArray.Contains(interval.ToString()))
                                            interval = 0;

                                        if (repeat == 1)
                                            interval = 0;

                                        // Both objects receive the same items. bizdata uses the
                                        // bare item keys, while bizdata2 prefixes keys that are
                                        // neither numeric nor time with langlocation.
                                        Business bizdata = new Business();
                                        bizdata.Key = "Traffic";
                                        Business bizdata2 = new Business();
                                        bizdata2.Key = "Traffic";

                                        XmlNodeList items = el.ChildNodes;
                                        if (items.Count > 0)
                                        {
                                            foreach (XmlElement item in items)
                                            {
                                                string itemKey = item.GetAttribute("key");

                                                // When the key has an underscore, only its second
                                                // underscore-separated segment is kept, so
                                                // "A_title_x" gives "title". A key without an
                                                // underscore is used whole.
                                                string[] itemkey = itemKey.Split('_');
                                                if (itemkey.Length >= 2)
                                                    itemKey = itemkey[1];

                                                string itemValue = item.InnerText;

                                                DateTime? dt_itemValue = null;
                                                // The key part becomes "time" and the value must be
                                                // hour:minute text. A non-number, a missing colon or
                                                // an hour above 23 throws and ends this schedule in
                                                // the catch below. Only the hour and minute are
                                                // kept, on the date 1/1/0001.
                                                if (itemKey.IndexOf("時刻") >= 0)
                                                {
                                                    itemKey = itemKey.Replace("時刻", "time");

                                                    string[] hhmms = itemValue.Split(':');
                                                    dt_itemValue = new DateTime(1, 1, 1, int.Parse(hhmms[0]), int.Parse(hhmms[1]), 0);
                                                }
                                                if (itemKey.IndexOf("数値") >= 0)
                                                {
                                                    int digit;
                                                    // A missing or unparsable digit leaves 0, which
                                                    // falls back to 3. For example, digit="5" also
                                                    // becomes 3, and the key "数値" becomes "numeric_3".
                                                    int.TryParse(item.GetAttribute("digit"), out digit);
                                                    if (digit <= 0 || digit > 4)
                                                        digit = 3;

                                                    itemKey = itemKey.Replace("数値", "numeric");
                                                    itemKey += "_" + digit;
                                                }

                                                // An item with no key attribute ends up with an
                                                // empty key and is dropped.
                                                if (!string.IsNullOrEmpty(itemKey))
                                                {
                                                    if (!dt_itemValue.HasValue)
                                                    {
                                                        bizdata.Data[itemKey] = itemValue;

                                                        // For example, with scriptkey "JP_news", an item
                                                        // keyed "x_title" is stored as "title" in bizdata
                                                        // and as "JP_title" in bizdata2.
                                                        if (itemKey.Contains("numeric"))
                                                            bizdata2.Data[itemKey] = itemValue;
                                                        else
                                                            bizdata2.Data[langlocation + "_" + itemKey] = itemValue;
                                                    }
                                                    else
                                                    {
                                                        // Time values are stored without a language prefix
                                                        // in both objects.
                                                        bizdata.Data[itemKey] = dt_itemValue;
                                                        bizdata2.Data[itemKey] = dt_itemValue;
                                                    }
                                                }
                                            }
                                        }

                                        // Every event of this schedule carries the schedule's
                                        // offset.
                                        list.Add(new ScheduleData(time, scriptkey, title, lang, repeat, interval, bizdata, offset, bizdata2));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                try
                                {
                                    // Any failure among this schedule's events shows a warning
                                    // dialog, and the error is then logged with the schedule name.
                                    // Parsing moves on to the next schedules element.
                                    System.Windows.MessageBox.Show("スケジュールファイルが不正です\r\n(※全角スペースがあるか確認してください)",
                                        "ロード失敗",
                                        System.Windows.MessageBoxButton.OK,
                                        System.Windows.MessageBoxImage.Warning);

                                    throw new FileException(LogLevel.WARN, 6011, string.Format("マスタースケジュール「{0}」のフォーマットが不正です。", key), schedulefile, e);
                                }
                                catch (BaseException be)
                                {
                                    Log.WriteException(be);
                                }
                            }

                            // This also runs after a failure, so the list holds the events parsed
                            // before the error.
                            _scheduleOriginalData[key] = list;
                        }
                    }
                    else
                    {
                        try
                        {
                            // When there is no schedules element, a format error naming the file
                            // is logged and nothing is added.
                            throw new FileException(LogLevel.WARN, 6011, string.Format("マスタースケジュール「{0}」のフォーマットが不正です。", Path.GetFileName(schedulefile)), schedulefile);
                        }
                        catch (BaseException e)
                        {
                            Log.WriteException(e);
                        }
                    }
                }
                catch (Exception e2)
                {
                    try
                    {
                        // Load failures, such as malformed XML, are logged with the file name, and
                        // the rest of that file is skipped.
                        throw new FileException(LogLevel.WARN, 6011, string.Format("マスタースケジュール「{0}」の読み込みに失敗しました。", Path.GetFileName(schedulefile)), schedulefile, e2);
                    }
                    catch (BaseException e)
                    {
                        Log.WriteException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Orders the given language codes by their position in _langlist, dropping codes not found
        /// there and merging duplicates. When none remain, all _langlist keys are returned. For
        /// example, with _langlist keys JP, EN, CN, the input CN/XX/JP gives JP, CN.
        /// </summary>
        private string[] SortLanguage(string[] list)
        {
            string[] _lang = null;
            Dictionary<string, int> _dic = new Dictionary<string, int>();
            int count = 0;

            // Ranks each configured language by its enumeration position: 0, 1, 2 and so on.
            Dictionary<string, int> langlist = _langlist
                .Select(item => item)
                .ToDictionary(x => x.Key, x => count++);

            if (list != null)
            {
                foreach (var l in list)
                {
                    if (langlist.ContainsKey(l))
                        _dic[l] = langlist[l];
                }
            }

            if (_dic != null && _dic.Count > 0)
            {
                List<KeyValuePair<string, int>> orderlist = new List<KeyValuePair<string, int>>(_dic);
                orderlist.Sort(Compare);
                _lang = orderlist.Select(pair => pair.Key).ToArray();
            }
            else
            {
                _lang = langlist.Keys.ToArray();
            }
            return _lang;
        }

        /// <summary>
        /// Sorts in ascending order of rank. The ranks are distinct, so ties do not occur.
        /// </summary>
        private int Compare(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            return x.Value.CompareTo(y.Value);
        }

        /// <summary>
        /// One event of a schedule. _business and _importBiz hold the same items under the two key
        /// styles built in CreateScheduleData.
        /// </summary>
        public class ScheduleData
        {
            public string _time;
            public string _scriptkey;
            public string _title;
            public string[] _lang;
            public int _repeat;
            public int _interval;
            public Business _business;
            public string _offset;
            public Business _importBiz;

            public ScheduleData(string time, string scriptkey, string title, string[] lang, int repeat, int interval, Business business, string offset, Business importBiz)
            {
                _time = time;
                _scriptkey = scriptkey;
                _title = title;
                _lang = lang;
                _repeat = repeat;
                _interval = interval;
                _business = business;

                _offset = offset;
                _importBiz = importBiz;
            }
        }

        /// <summary>
        /// Pairs a schedule name with its "HH:mm" offset, or with the offset text from the setting.
        /// </summary>
        public class ScheduleOffsetList
        {
            public string _name;
            public string _offset;

            public ScheduleOffsetList(string name, string offset)
            {
                _name = name;
                _offset = offset;
            }
        }
    }
}
