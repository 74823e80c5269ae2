/*
 * Loads broadcast schedules from schedule.xml files into named groups of ScheduleData, and maps
 * loaded variable values back onto a script's variable keys. All loading happens in the
 * constructor. Initialize picks the first source that yields files: the import paths, then the
 * schedule folder, then its primary subfolder. It hands each file to CreateScheduleData, which
 * appends to _scheduleOffsetList and fills _scheduleOriginalData in file order. Format problems
 * are thrown as FileException inside a try whose handler writes them to the log, so they do not
 * leave the method. ToScriptBusiness is static and reads no loader state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;

using IXTERIX.Broadcasting;
using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Util;

namespace AIM.ScheduleApp
{
    /// <summary>
    /// スケジュールの一括処理を行う
    /// </summary>
    public class AssembleScheduleFile
    {
        /// <summary>
        /// 読み込んだスケジュールファイルの内容
        /// </summary>
        public Dictionary<string, List<ScheduleData>> _scheduleOriginalData;
        /// <summary> スケジュールリスト </summary>
        public List<ScheduleOffsetList> _scheduleOffsetList;

        /// <summary>
        /// Paths given to the first constructor; null with the second, so loading falls through to
        /// the schedule folders.
        /// </summary>
        string[] _importFiles;

        /// <summary>
        /// Language keys whose enumeration order sets the ranking used by SortLanguage and its
        /// fallback list.
        /// </summary>
        Dictionary<string, string> _langlist;
        /// <summary>
        /// Read from Settings when the instance is created; used as the offset of any group whose
        /// offset attribute is missing or unparsable.
        /// </summary>
        private string _offsetFromSetting = Settings.Offset;

        /// <summary>
        /// Initialize sets this to "Schedule" for import files or the schedule folder and to
        /// "primary" for the primary subfolder; it stays "Schedule" when nothing loads.
        /// </summary>
        public string LoadSource = "Schedule";

        /// <summary>
        /// The whole load runs here, so the collections are filled, or left null, by the time the
        /// constructor returns.
        /// </summary>
        public AssembleScheduleFile(string[] importFiles, Dictionary<string, string> langlist)
        {
            this._importFiles = importFiles;
            this._langlist = langlist;
            Initialize();
        }
        /// <summary>
        /// Same as above without import files, so only the schedule folders are searched.
        /// </summary>
        public AssembleScheduleFile(Dictionary<string, string> langlist)
        {
            this._langlist = langlist;
            Initialize();
        }

        /// <summary>
        /// スケジュールを解析する
        /// </summary>
        private void Initialize()
        {
            // If the schedule folder is missing, nothing is loaded, both public collections stay
            // null, and even import files are ignored.
            if (Directory.Exists(Constz.Folder.Schedule))
            {
                _scheduleOriginalData = new Dictionary<string, List<ScheduleData>>();
                _scheduleOffsetList = new List<ScheduleOffsetList>();

                //インポートファイル、現場スケジュール、標準スケジュールを順に開いてみて
                //最初に見つけたスケジュールの内容を採用する
                Func<Func<string[]>, string, string, bool> tryload = (getfiles, source, messageform) =>
                {
                    // A null or empty list skips this source so the caller tries the next one; any
                    // non-empty list counts as success even if its files fail to parse.
                    var files = getfiles();
                    if (files != null && files.Length > 0)
                    {
                        LoadSource = source;
                        foreach (var schedulefile in files)
                        {
                            Log.WriteEntry("CreateScheduleData", string.Format(messageform, schedulefile));
                            CreateScheduleData(schedulefile);
                        }
                        return true;
                    }
                    return false;
                };
                // Builds a deferred lookup so a folder is only probed when its turn comes;
                // GetFiles with a plain file name searches only that folder and yields at most the
                // one schedule.xml.
                Func<string, Func<string[]>> gettryfiles = (folder) =>
                {
                    return () =>
                    {
                        if (Directory.Exists(folder))
                        {
                            return Directory.GetFiles(folder, "schedule.xml");
                        }
                        return null;
                    };
                };
                // Example: with no import files and no schedule.xml in the schedule folder but one
                // in primary, only primary is loaded and LoadSource becomes "primary".
                if (!tryload(() => { return _importFiles; },
                    "Schedule", "スケジュール「{0}」のインポートを開始しました。"))
                {

                    if (!tryload(gettryfiles(Constz.Folder.Schedule),
                        "Schedule", "スケジュール「{0}」のロードを開始しました。"))
                    {
                        tryload(gettryfiles(
                            Path.Combine(Constz.Folder.Schedule, "primary")),
                            "primary", "スケジュール「{0}」のロードを開始しました。"
                            );
                    }
                }
            }
        }

        /// <summary>
        /// スケジュールファイルを読み込む
        /// </summary>
        /// <param name="schedulefile">スケジュールファイル</param>
        private void CreateScheduleData(string schedulefile)
        {
            // A path that does not exist is skipped without a log entry.
            if (File.Exists(schedulefile))
            {
                try
                {
                    var xmldoc = new XmlDocument();
                    xmldoc.Load(schedulefile);
                    // Each /aim/schedules element is one named group; a file with none is reported
                    // as a format error in the else branch.
                    var list = xmldoc.SelectNodes("/aim/schedules");
                    if (list.Count > 0)
                    {
                        foreach (XmlElement parent in list)
                        {
                            // A missing name attribute yields an empty string, which is still used
                            // as the group key.
                            var name = parent.GetAttribute("name");

                            var attr_offset = parent.GetAttribute("offset");
                            DateTime offsetTime;
                            // A missing or unparsable offset falls back to the configured offset.
                            // A parsed offset is normalised to "H:mm", which readers split at ':'.
                            if (DateTime.TryParse(attr_offset, out offsetTime))
                            {
                                // For example, an offset of "07:30" is stored as "7:30"; a full
                                // date-time string keeps only its hour and minutes.
                                attr_offset = offsetTime.ToString("H:mm", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                attr_offset = _offsetFromSetting;
                            }

                            // The offset record is added before the group's entries are parsed, so
                            // a group that later fails still has one; names are not deduplicated
                            // in this list.
                            _scheduleOffsetList.Add(new ScheduleOffsetList(name, attr_offset));
                            var listSchedule = new List<ScheduleData>();

                            //RepeatとIntervalがなかった場合は、デフォルト値を設定する
                            Int32 repeat = 1;
                            Int32 interval = 0;
                            // A failure anywhere in the group stops parsing it, but entries
                            // already parsed are still stored under the group's name after the
                            // catch.
                            try
                            {
                                foreach (XmlElement cldnode in parent)
                                {
                                    var attr_time = cldnode.GetAttribute("time");
                                    DateTime dt;
                                    // Entries whose time does not parse are skipped silently.
                                    // Parsed times are stored as "H:mm:ss", which readers split at ':'.
                                    if (DateTime.TryParse(attr_time, out dt))
                                    {
                                        // For example, "07:05" becomes "7:05:00".
                                        attr_time = dt.ToString("H:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                        var attr_scriptkey = cldnode.GetAttribute("scriptkey");
                                        var attr_title = cldnode.GetAttribute("title");
                                        // A missing langs attribute splits into one empty string,
                                        // which SortLanguage treats as no known language and
                                        // replaces with every configured language.
                                        var lang = cldnode.GetAttribute("langs").Split('/');
                                        lang = SortLanguage(lang);
                                        // repeat must parse and be a key of Settings.Repeats,
                                        // otherwise it is 1; e.g. "3" when 3 is not in Repeats
                                        // becomes 1.
                                        if (!Int32.TryParse(cldnode.GetAttribute("repeat"), out repeat))
                                        {
                                            repeat = 1;
                                        }
                                        else
                                        {
                                            if (!Settings.Repeats.ContainsKey(repeat))
                                            {
                                                repeat = 1;
                                            }
                                        }
                                        // interval likewise falls back to 0 unless it parses and
                                        // is a key of Settings.Intervals.
                                        if (!Int32.TryParse(cldnode.GetAttribute("interval"), out interval))
                                        {
                                            interval = 0;
                                        }
                                        else
                                        {
                                            if (!Settings.Intervals.ContainsKey(interval))
                                            {
                                                interval = 0;
                                            }
                                        }
                                        //Business data create
                                        var businessData = new IXTERIX.Broadcasting.Business();
                                        // Each entry gets its own Business keyed "Traffic"; the
                                        // entry's child elements become its Data entries.
                                        businessData.Key = "Traffic";
                                        var businessNodes = cldnode.ChildNodes;
                                        if (businessNodes.Count > 0)
                                        {
                                            foreach (XmlElement businessNode in businessNodes)
                                            {
                                                var elemKey = businessNode.GetAttribute("key");
                                                // dynamic lets the same Data map hold a string or,
                                                // for time keys, a DateTime.
                                                dynamic elemValue = businessNode.InnerText;
                                                // Time values are "H:M", e.g. "7:05" becomes
                                                // 07:05:00 on 0001-01-01, kept as a DateTime. A
                                                // value without ':' or with non-numeric parts throws
                                                // and aborts the group.
                                                if (elemKey.IndexOf("時刻") >= 0)
                                                {
                                                    //If key contains TIME, convert DateTime
                                                    string[] timeValue = elemValue.Split(':');
                                                    var time = new DateTime(1, 1, 1, Int32.Parse(timeValue[0]),
                                                        Int32.Parse(timeValue[1]), 0);
                                                    elemValue = time;
                                                }
                                                // Numeric keys get their digit count appended: key
                                                // "数値#1" with digit "5" (outside 1–4) becomes
                                                // "数値#1_3", and an empty value is stored as "0".
                                                if (elemKey.IndexOf("数値") >= 0)
                                                {
                                                    Int32 digit;
                                                    Int32.TryParse(businessNode.GetAttribute("digit"), out digit);
                                                    //Init digit
                                                    if (digit <= 0 || digit > 4)
                                                    {
                                                        digit = 3;
                                                    }
                                                    elemKey = elemKey + "_" + digit;

                                                    if (string.IsNullOrEmpty(elemValue))
                                                    {
                                                        elemValue = "0";
                                                    }
                                                }
                                                // Elements without a key attribute are dropped; a
                                                // repeated key keeps the last value.
                                                if (!string.IsNullOrEmpty(elemKey))
                                                {
                                                    businessData.Data[elemKey] = elemValue;
                                                }
                                            }
                                        }
                                        listSchedule.Add(new ScheduleData(attr_time,
                                            attr_scriptkey, attr_title, lang, repeat, interval, businessData, attr_offset));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The dialog appears once per failing group, then the error is
                                // wrapped with the group name and the underlying exception for the
                                // log.
                                try
                                {
                                    MessageBox.Show("スケジュールファイルが不正です\r\n(※全角スペースがあるか確認してください)", "ロード失敗", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    throw new FileException(
                                        LogLevel.Error,
                                        (int)Error.AppCommon2.BUSINESS_FORMAT_IS_INVALID,
                                        string.Format("マスタースケジュール「{0}」のフォーマットが不正です。", name),
                                        schedulefile,
                                        ex
                                        );
                                }
                                catch (BaseException baseEx)
                                {
                                    Log.WriteException(baseEx);
                                }
                            }
                            //同じキーの要素が既にあったら置換する
                            _scheduleOriginalData[name] = listSchedule;
                        }
                    }
                    else
                    {
                        // No schedules element was found: the file name is reported and nothing is
                        // added for this file.
                        try
                        {
                            throw new FileException(
                                LogLevel.Error,
                                (int)Error.AppCommon2.BUSINESS_FORMAT_IS_INVALID,
                                string.Format("マスタースケジュール「{0}」のフォーマットが不正です。", Path.GetFileName(schedulefile)),
                                schedulefile
                                );
                        }
                        catch (BaseException baseEx)
                        {
                            Log.WriteException(baseEx);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches load failures such as unreadable or malformed XML; groups stored
                    // before the failure remain.
                    try
                    {
                        throw new FileException(
                            LogLevel.Error,
                            (int)Error.AppCommon2.BUSINESS_FORMAT_IS_INVALID,
                            string.Format("マスタースケジュール「{0}」の読み込みに失敗しました。", Path.GetFileName(schedulefile)),
                            schedulefile,
                            ex
                            );
                    }
                    catch (BaseException baseEx)
                    {
                        Log.WriteException(baseEx);
                    }
                }
            }
        }

        /// <summary>
        /// スケジュール（記載順）に基づいて言語の並びに変更する。
        /// </summary>
        /// <param name="list">キーが重複する配列</param>
        /// <returns>_langlist.Keyととマッチする配列</returns>
        private string[] SortLanguage(string[] list)
        {
            string[] newOrderStrings = null;
            var useLang = new Dictionary<string, int>();
            int i = 0;
            // Ranks each _langlist key by enumeration position, e.g. keys ja, en, zh get 0, 1, 2;
            // i is captured and advanced as ToDictionary walks the pairs.
            Dictionary<string, int> langOrder = _langlist.Select(item => item).ToDictionary(x => x.Key, x => i++);
            if (list != null)
            {
                // Unknown names are dropped and duplicates collapse; with the ranking above,
                // "zh/fr/ja/zh" yields ja then zh.
                foreach (var l in list)
                {
                    if (langOrder.ContainsKey(l))
                    {
                        useLang[l] = langOrder[l];
                    }
                }
            }
            if (useLang != null && useLang.Count > 0)
            {
                var useLangList = new List<KeyValuePair<string, int>>(useLang);
                useLangList.Sort(Compare);
                newOrderStrings = useLangList.Select(item => item.Key).ToArray();
            }
            else
            {
                // With no recognised language, including an empty langs attribute, every
                // configured language is returned in ranking order.
                newOrderStrings = langOrder.Keys.ToArray();
            }
            return newOrderStrings;
        }
        /// <summary>
        /// Orders by rank ascending, so earlier _langlist entries come first.
        /// </summary>
        private int Compare(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            return x.Value.CompareTo(y.Value);
        }

        /// <summary>
        /// ファイルのキー（時刻#n、数値#n_N、&lt;lang&gt;_k）で読んだ値を、スクリプトの可変部のキーで引き直す。
        /// マスタースケジュール保存時のキーの付け方の逆で、値の無い可変部は既定値のままにする。
        /// </summary>
        public static IXTERIX.Broadcasting.Business ToScriptBusiness(IXTERIX.Scripting.Script script, string lang, IXTERIX.Broadcasting.Business loaded)
        {
            // A fresh Business is built on each call; only keys that resolve to a loaded value are
            // set.
            var business = new IXTERIX.Broadcasting.Business { Key = "Traffic" };
            // Distinct keeps one lookup per key even when the same variable appears several times
            // in the script.
            foreach (var key in script.EnumDescendants().OfType<IXTERIX.Scripting.VariablePrompt>().Where(vp => vp.Key != null).Select(vp => vp.Key).Distinct())
            {
                // The counter is everything from the first '#', e.g. "time.hm#2" gives "#2"; a key
                // without '#' gives an empty counter.
                string counter = key.IndexOf("#") >= 0 ? key.Substring(key.IndexOf("#")) : "";
                string found;
                if (key.IndexOf("time.") >= 0)
                {
                    // Time keys map directly to the key CreateScheduleData stored, e.g. counter
                    // "#2" gives "時刻#2".
                    found = "時刻" + counter;
                }
                else if (key.IndexOf("numeric") >= 0)
                {
                    // Numeric keys must match whatever digit suffix was appended on load, e.g.
                    // "数値#2_3"; the pattern also accepts no suffix, and the first match in Data
                    // order wins.
                    found = loaded.Data.Keys.FirstOrDefault(k => Regex.IsMatch(k, "^" + Regex.Escape("数値" + counter) + "(_[0-9]+)?$"));
                }
                else
                {
                    // Other keys prefer a language-prefixed entry, e.g. "en_place" for lang "en",
                    // and otherwise use the bare key.
                    found = loaded.Data.ContainsKey(lang + "_" + key) ? lang + "_" + key : key;
                }
                // FirstOrDefault yields null when no numeric key matches, and that case is skipped
                // here.
                if (found != null && loaded.Data.ContainsKey(found))
                {
                    business.Data[key] = loaded.Data[found];
                }
            }
            return business;
        }

        /// <summary>
        /// スケジュールファイルから読み込んだデータ
        /// </summary>
        public class ScheduleData
        {
            /// <summary>
            /// _time is "H:mm:ss" and _offset is "H:mm", both normalised in CreateScheduleData;
            /// _lang is already filtered and ranked by SortLanguage.
            /// </summary>
            public string _time;
            public string _scriptkey;
            public string _title;
            public string[] _lang;
            public Int32 _repeat;
            public Int32 _interval;
            public IXTERIX.Broadcasting.Business _business;
            public string _offset;
            public ScheduleData(string time, string scriptkey,
                string title, string[] lang, Int32 repeat, Int32 interval, IXTERIX.Broadcasting.Business business, string offset)
            {
                _time = time;
                _scriptkey = scriptkey;
                _title = title;
                _lang = lang;
                _repeat = repeat;
                _interval = interval;
                _business = business;
                _offset = offset;
            }
        }

        /// <summary>
        /// One entry per schedules group read, in read order, pairing the group name with its
        /// "H:mm" offset; a name appears again if a later group reuses it.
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
