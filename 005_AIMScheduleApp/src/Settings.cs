/*
 * Reads the application setting file into static fields, checks each value against a range, and
 * falls back to built-in defaults for anything that is missing or invalid. Load must run before
 * the fields are read. It reports completion through _callback, which must be assigned first.
 * SaveSetting, through GetConfig, writes back. If the file exists, only the stored schedule name
 * changes. If it is missing, a whole new file is built from the current static values. Repeats and
 * Intervals are stored as comma-separated keys, and Load parses them back into key-to-label
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using IXTERIX;
using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Settings;
using IXTERIX.Settings.Base;

namespace AIM.ScheduleApp
{
    public class Settings
    {
        /// <summary>
        /// 運用スケジュールファイル名
        /// </summary>
        public static string OperationScheduleName = "";
        /// <summary>
        /// (試験向け)日替わり時刻：24時制
        /// </summary>
        public static string Offset = "0:00";
        /// <summary>
        /// 運用日時
        /// </summary>
        public static string TestOperation = "";
        /// <summary>
        /// タッチUI初期化待機時間
        /// </summary>
        public static int WaitForTouchiUiInitialize = 90;

        /// <summary>
        /// 動画再生繰り返し回数
        /// </summary>
        public static Dictionary<int, string> Repeats = new Dictionary<int, string>()
        {
            { 1, "なし" },
            { 2, "2回" },
            {-1, "∞" },
        };

        /// <summary>
        /// 動画再生間隔
        /// </summary>
        public static Dictionary<int, string> Intervals = new Dictionary<int, string>()
        {
            { 0, "なし" },
            { 10, "10秒" },
            { 30, "30秒" },
            { 60, "60秒" },
        };
        /// <summary>
        /// valueが-2(無効値)の時はオートフェードアウトしない。-1は0秒と同じです
        /// </summary>
        public static Double AutoFadeOutTime = -2;
        /// <summary>
        /// Invoked at the end of Load. It is null until a caller assigns it.
        /// </summary>
        public static Action<bool> _callback;
        /// <summary>
        /// Sets which setting elements GetConfig writes when it creates a new file, and in what
        /// order.
        /// </summary>
        private static string[] settingItem = { "OperationScheduleName", "Offset", "TestOperation", "WaitForTouchiUiInitialize", "Repeats", "Intervals" };
        #region 設定ファイルから設定値を取得
        /// <summary>
        /// 設定ファイルから設定値を取得
        /// </summary>
        public static void Load()
        {
            // Stays null if the file is missing or fails to load, which sends control to the
            // fallback below.
            ApplicationSetting settings = null;
            #region try〜catch
            try
            {
                // A missing file is raised as a FileException (code 2010) so the catch below logs
                // it, and Load carries on.
                if (!File.Exists(Constz.File.ApplicationSetting))
                {
                    throw new FileException(LogLevel.Warning, 2010
                        , string.Format("設定ファイル「{0}」がありません。ファイルを展開してください。既定値を使用する項目もありますが、一部の設定は使用できません。", Path.GetFileName(Constz.File.ApplicationSetting)), Constz.File.ApplicationSetting);
                }
                settings = new ApplicationSetting(Constz.File.ApplicationSetting, false);

            }
            catch (BaseException ex)
            {
                Log.WriteException(ex);
            }
            catch (Exception ex)
            {
                // Any other read error is wrapped in a FileException (code 2011) with the original
                // as inner exception, then logged. Load still continues afterwards.
                try
                {
                    throw new FileException(LogLevel.Warning, 2011
                        , string.Format("設定ファイル「{0}」の読み込みに失敗しました。既定値を使用する項目もありますが、一部の設定が反映されません。", Path.GetFileName(Constz.File.ApplicationSetting))
                        , Constz.File.ApplicationSetting, ex);
                }
                catch (BaseException be)
                {
                    Log.WriteException(be);
                }
            }
            #endregion
            if (settings == null)
            {
                // Ensures there is always an object to query, so the lookups below can run even
                // after a failed read.
                settings = new ApplicationSetting(Constz.File.ApplicationSetting, true);
            }

            OperationScheduleName = settings.GetValueOrDefault("OperationScheduleName", "");
            Offset = settings.GetValueOrDefault("Offset", "0:00");
            // Offset is normalised to HH:MM. For example, "7:5" becomes "07:05", "24:30" becomes
            // "00:30" because 24 is out of range, and "7" with no colon becomes "0:00".
            String[] timeVal = Offset.Split(':');
            if (timeVal.Length >= 2)
            {
                int hh;
                // Any hour outside 1..23, or one that does not parse, becomes 0, so the effective
                // range is 0..23.
                if (!int.TryParse(timeVal[0], out hh) || hh <= 0 || hh > 23)
                {
                    hh = 0;
                }
                int mm2;
                // Minutes follow the same rule, giving 0..59.
                if (!int.TryParse(timeVal[1], out mm2) || mm2 <= 0 || mm2 > 59)
                {
                    mm2 = 0;
                }

                Offset = string.Format("{0:D2}", hh) + ":" + string.Format("{0:D2}", mm2);
            }
            else
            {
                Offset = "0:00";
            }
            TestOperation = settings.GetValueOrDefault("TestOperation", "");
            WaitForTouchiUiInitialize = settings.GetValueOrDefault<int>("", 90);
            int waitTouchui = settings.GetValueOrDefault("WaitForTouchiUiInitialize", 90);
            // Waits outside 90..300 are replaced by 90. For example, 45 becomes 90 and 120 stays
            // 120.
            if (waitTouchui < 90 || waitTouchui > 300)
            {
                waitTouchui = 90;
            }
            WaitForTouchiUiInitialize = waitTouchui;
            // 数値リスト
            String[] repeats = settings.GetValueOrDefault("Repeats", "").Split(',');
            // Invalid entries are removed from this copy while the loop walks the original array.
            // Remove drops only the first matching string.
            List<String> repeatQueue = repeats.ToList();
            // Split always returns at least one element. An empty setting therefore becomes one
            // empty entry, which TryParse rejects, and the default Repeats stay in place.
            if (repeats.Length >= 1)
            {
                foreach (String repeat in repeats)
                {
                    int e;
                    // Accepted repeat values are -1 and 1..10. Non-numbers, 0, values below -1 and
                    // values above 10 are dropped.
                    if (!int.TryParse(repeat, out e))
                    {
                        repeatQueue.Remove(repeat);
                    }
                    else if (e < -1 || e > 10 || e == 0)
                    {
                        repeatQueue.Remove(repeat);
                    }
                }
                if (repeatQueue.Count > 0)
                {
                    // The defaults are replaced only when at least one value survived. For
                    // example, "1,3,x,0,-1" yields {1:"なし", 3:"3回", -1:"∞"}. Duplicate keys
                    // overwrite each other and collapse to one entry.
                    Repeats = new Dictionary<int, string>();
                    foreach (String item in repeatQueue)
                    {
                        if (item == "-1")
                        {
                            Repeats[-1] = "∞";
                        }
                        else if (item == "1")
                        {
                            Repeats[1] = "なし";
                        }
                        else
                        {
                            // Parse cannot fail here because each item already passed TryParse.
                            // The label keeps the raw text, so "03" gives key 3 with the label
                            // "03回".
                            int key = int.Parse(item);
                            Repeats[key] = item + "回";
                        }
                    }
                }
            }
            // 数値リスト
            String[] intervals = settings.GetValueOrDefault("Intervals", "").Split(',');
            // Same filtering as Repeats, but valid intervals are 0..300 seconds. For example,
            // "0,15,400,abc" yields {0:"なし", 15:"15秒"}.
            List<String> intervalQueue = intervals.ToList();
            if (intervals.Length >= 1)
            {
                foreach (String inter in intervals)
                {
                    int e;
                    if (!int.TryParse(inter, out e))
                    {
                        intervalQueue.Remove(inter);
                    }
                    else if (e < 0 || e > 300)
                    {
                        intervalQueue.Remove(inter);
                    }
                }
                if (intervalQueue.Count > 0)
                {
                    // Existing defaults are replaced only when at least one interval survived.
                    Intervals = new Dictionary<int, string>();
                    foreach (String item in intervalQueue)
                    {
                        if (item == "0")
                        {
                            Intervals[0] = "なし";
                        }
                        else
                        {
                            int key = int.Parse(item);
                            Intervals[key] = item + "秒";
                        }
                    }
                }
            }
            // Load only ever passes true here, and only after all fields are assigned.
            _callback(true);
            return;
       }
        #endregion

        /// <summary>
        /// ファイルRead(Write用)
        /// </summary>
        /// <param name="name">運用スケジュール名</param>
        private static void GetConfig(String name)
        {
            // An existing file keeps every value except the schedule name. A missing file is
            // rebuilt from the static fields.
            string configXmlFileName = Constz.File.ApplicationSetting;
            XmlDocument configXmlDocument = new XmlDocument();
             try
            {
                if (File.Exists(configXmlFileName))
                {
                    configXmlDocument.Load(Constz.File.ApplicationSetting);
                    // Takes the first setting element whose name attribute is
                    // OperationScheduleName. If none matches, the document is saved back
                    // unchanged.
                    XmlNode scheduleNameNode = configXmlDocument.SelectNodes("//setting").Cast<XmlNode>().Where(node => node.Attributes["name"].Value == "OperationScheduleName").FirstOrDefault();
                    if (scheduleNameNode != null)
                    {
                        // A null or empty name leaves the stored name as it is.
                        if (!string.IsNullOrEmpty(name))
                        {
                            scheduleNameNode.InnerText = name;
                        }
                    }
                    configXmlDocument.Save(configXmlFileName);
                }
                else
                {
                    // The new file has an aim root holding a common header (format, version),
                    // followed by a settings element with one commented setting entry per item.
                    XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", null), new object[0]);
                    XElement el = new XElement("aim");
                    // ヘッダを作る
                    XElement eh = new XElement("common", null);
                    eh.SetAttributeValue("format", "SettingData");
                    eh.SetAttributeValue("version", "1.0.0");
                    el.AddFirst(eh);
                    // ボディを作る
                    XElement ele = new XElement("settings", "");
                    el.Add(ele);

                    // Looping over settingItem fixes the element order in the written file.
                    foreach (String str in settingItem)
                    {
                        XElement setting;
                        switch (str)
                        {
                            case "OperationScheduleName":
                                if (String.IsNullOrEmpty(OperationScheduleName))
                                {
                                    // A null content produces an empty setting element.
                                    setting = new XElement("setting", String.IsNullOrEmpty(name) ? null : name);
                                }
                                else
                                {
                                    // The new name is written whenever it differs from the loaded
                                    // one. When the loaded name is empty, the argument is written,
                                    // or an empty element if the argument is empty too.
                                    if (OperationScheduleName != name)
                                    {
                                        setting = new XElement("setting", name);
                                    }
                                    else
                                    {
                                        setting = new XElement("setting", OperationScheduleName);
                                    }
                                }
                                setting.SetAttributeValue("name", "OperationScheduleName");
                                ele.Add(new XComment("前回選択した運用スケジュール"));
                                ele.Add(setting);
                                break;
                            case "Offset":
                                setting = new XElement("setting", Offset);
                                setting.SetAttributeValue("name", "Offset");
                                ele.Add(new XComment("日替わり時刻 ※通常0:00"));
                                ele.Add(setting);
                                break;
                            case "TestOperation":
                                if (String.IsNullOrEmpty(TestOperation))
                                {
                                    setting = new XElement("setting", null);
                                }
                                else
                                {
                                    setting = new XElement("setting", TestOperation);
                                }
                                setting.SetAttributeValue("name", "TestOperation");
                                ele.Add(new XComment("運用時刻機能 ※通常なし"));
                                ele.Add(setting);
                                break;
                            case "WaitForTouchiUiInitialize":
                                setting = new XElement("setting", WaitForTouchiUiInitialize);
                                setting.SetAttributeValue("name", "WaitForTouchiUiInitialize");
                                ele.Add(new XComment("タッチUIが完全に起動するまでの待機時間"));
                                ele.Add(setting);
                                break;
                            case "Repeats":
                                // Writes the dictionary keys in the comma format that Load parses.
                                // For example, keys 1, 2 and -1 become "1,2,-1".
                                String repeat = JoinString(Repeats.Select(n => n.Key.ToString()).ToArray());
                                setting = new XElement("setting", repeat);
                                setting.SetAttributeValue("name", "Repeats");
                                ele.Add(new XComment("繰り返し回数"));
                                ele.Add(setting);
                                break;
                            case "Intervals":
                                String inters = JoinString(Intervals.Select(n => n.Key.ToString()).ToArray());
                                setting = new XElement("setting", inters);
                                setting.SetAttributeValue("name", "Intervals");
                                ele.Add(new XComment("繰り返し間隔"));
                                ele.Add(setting);
                                break;
                        }
                    }
                    // 作ったボディを追加する。
                    doc.Add(el);
                    // A failed save shows a warning dialog instead of propagating the error.
                    try
                    {
                        doc.Save(configXmlFileName);
                    }
                    catch (Exception e)
                    {
                        System.Windows.MessageBox.Show(e.Message, "設定ファイル保存失敗", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from reading, editing or building the file are only written to the
                // console, so SaveSetting does not receive them.
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Joins with commas between elements but none after the last: {"1","2"} gives "1,2", and
        /// an empty array gives "".
        /// </summary>
        private static string JoinString(string[] array)
        {
            StringBuilder sb = new StringBuilder();
            int l = array.Count();
            int i = 0;
            foreach (string item in array)
            {
                i++;
                // On the final element no trailing comma is appended.
                if (i == l)
                {
                    sb.Append(item);
                    break;
                }
                sb.Append(item).Append(",");
            }
            return sb.ToString();
        }

        /// <summary>
        /// ユーザー設定ファイル出力
        /// </summary>
        /// <param name="name">運用スケジュール名</param>
        public static void SaveSetting(String name)
        {
            // All write logic lives in GetConfig. The name passed here becomes the stored schedule
            // name.
            GetConfig(name);
        }
    }
}
