/*
 * Holds the plugin's settings as static HistoryValue fields, filled by the static constructor
 * through Load and re-read whenever Load is called again. Load opens the configuration with
 * GetConfig and either copies its values, with defaults for absent entries, or applies built-in
 * defaults. In both paths the comma-separated Repeats and Intervals strings are filtered to
 * allowed ranges and turned into RepeatsList and IntervalsList, which map each number to its
 * display label. Change detection and saving go through one shared SettingHelper, and SaveSetting
 * reopens the configuration before handing it over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using IXTERIX.Settings;
using IXTERIX.Settings.Base;
using IXTERIX.Logs;
using IXTERIX.Exceptions;

namespace Plugin.SchedulePlay.AimDefault
{
    internal class Settings
    {
        #region プロパティ

        /// <summary>
        /// Maps a language code to a one-character label; both load paths fall back to the same
        /// four entries for ja, en, zh and ko.
        /// </summary>
        public static readonly HistoryValue<Dictionary<string, string>> Languages = new HistoryValue<Dictionary<string, string>>();
        /// <summary>
        /// スケジュール表示範囲設定の「初期値」を取得する。
        /// </summary>
        public static readonly HistoryValue<int> ViewRange = new HistoryValue<int>();
        /// <summary>
        /// 参照先のスケジュール名を設定する。
        /// </summary>
        public static readonly HistoryValue<string> OperationScheduleName = new HistoryValue<string>();
        /// <summary>
        /// Offset text such as "0:00"; LoadSetting resets it to "0:00" if DateTime.TryParse rejects
        /// the configured value.
        /// </summary>
        public static readonly HistoryValue<string> Offset = new HistoryValue<string>();
        public static readonly HistoryValue<string> TestOperation = new HistoryValue<string>();
        /// <summary>
        /// Raw comma-separated repeat counts from which RepeatsList is derived.
        /// </summary>
        public static readonly HistoryValue<string> Repeats = new HistoryValue<string>();
        /// <summary>
        /// These inline labels stay in effect when every Repeats token is rejected, since the list
        /// is rebuilt only if at least one token survives; -1 carries the "∞" label and 1 the "なし"
        /// label.
        /// </summary>
        public static Dictionary<int, string> RepeatsList = new Dictionary<int, string>
        {
            { 1, "なし" },
            { 2, "2回" },
            { -1, "∞" }
        };
        /// <summary>
        /// Raw comma-separated interval seconds from which IntervalsList is derived.
        /// </summary>
        public static readonly HistoryValue<string> Intervals = new HistoryValue<string>();
        /// <summary>
        /// Kept as is when no Intervals token lies within 0 to 300, because the list is replaced
        /// only when one survives.
        /// </summary>
        public static Dictionary<int, string> IntervalsList = new Dictionary<int, string>
        {
            { 0, "なし" },
            { 10, "10秒" },
            { 30, "30秒" },
            { 60, "60秒" }
        };
        /// <summary>
        /// フェードアウトを実行しない場合は「-2」、終了時刻まで実行する場合は「-1」、何秒間実行する場合は「正の整数」、を設定する。
        /// </summary>
        public static readonly double AutoFadeOutTime = -2;
        public static readonly HistoryValue<string> DebugFlag = new HistoryValue<string>();
        /// <summary>
        /// Defaults to "OFF" when read through LoadSetting but to an empty string in
        /// InitializeSetting.
        /// </summary>
        public static readonly HistoryValue<string> ScheduleOperation = new HistoryValue<string>();

        /// <summary>
        /// One helper instance shared by ExistChanged, ExistChangedFromInitial and SaveSetting.
        /// </summary>
        static SettingHelper _helper = new SettingHelper();

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Runs after the static field initializers on first use of the class, so the inline
        /// RepeatsList and IntervalsList exist before Load may replace them.
        /// </summary>
        static Settings()
        {
            Load();
        }

        #endregion

        #region メソッド

        public static void Load()
        {
            var config = GetConfig();
            if (config != null)
            {
                LoadSetting(config);
            }
            else
            {
                // Built-in defaults are applied only when GetConfig yields null.
                InitializeSetting();
            }
        }

        /// <summary>
        /// 初期値
        /// </summary>
        private static void InitializeSetting()
        {
            var languages = new Dictionary<string, string>
            {
                { "ja", "日" },
                { "en", "英" },
                { "zh", "中" },
                { "ko", "韓" }
            };
            Languages.Initilize(languages);
            ViewRange.Initilize(1);
            OperationScheduleName.Initilize("");
            Offset.Initilize("0:00");
            TestOperation.Initilize("");
            Repeats.Initilize("1,2,-1");
            DebugFlag.Initilize("");
            ScheduleOperation.Initilize("");
            // Tokens that are not integers, lie outside -1 to 10, or equal 0 are dropped; e.g.
            // "1,2,0,11,x,-1" keeps 1, 2 and -1.
            string[] array = Repeats.Value.Split(new[] { ',' });
            var repeats = array.ToList();
            if (array.Length >= 1)
            {
                foreach (var s in array)
                {
                    int r;
                    if (!int.TryParse(s, out r))
                    {
                        repeats.Remove(s);
                    }
                    else
                    {
                        if (r < -1 || r > 10 || r == 0)
                        {
                            repeats.Remove(s);
                        }
                    }
                }
                if (repeats.Count > 0)
                {
                    // A fresh dictionary replaces the old one, so labels from an earlier load do
                    // not linger; a duplicated token just sets the same key again.
                    RepeatsList = new Dictionary<int, string>();
                    foreach (var r in repeats)
                    {
                        if (r == "-1")
                        {
                            RepeatsList[-1] = "∞";
                        }
                        else if (r == "1")
                        {
                            RepeatsList[1] = "なし";
                        }
                        else
                        {
                            int num = int.Parse(r);
                            // Counts from 2 to 10 are labeled with the number followed by "回",
                            // e.g. "3" becomes 3 → "3回".
                            RepeatsList[num] = r + "回";
                        }
                    }
                }
            }
            Intervals.Initilize("0,10,30,60");
            // Interval tokens must parse as integers from 0 to 300 seconds; e.g. "0,15,500" keeps
            // 0 and 15.
            string[] array2 = Intervals.Value.Split(new[] { ',' });
            var intervals = array2.ToList();
            if (array2.Length >= 1)
            {
                foreach (var s in array2)
                {
                    int r;
                    if (!int.TryParse(s, out r))
                    {
                        intervals.Remove(s);
                    }
                    else
                    {
                        if (r < 0 || r > 300)
                        {
                            intervals.Remove(s);
                        }
                    }
                }
                if (intervals.Count > 0)
                {
                    IntervalsList = new Dictionary<int, string>();
                    foreach (var r in intervals)
                    {
                        if (r == "0")
                        {
                            IntervalsList[0] = "なし";
                        }
                        else
                        {
                            int num = int.Parse(r);
                            // Positive intervals are labeled with the number followed by "秒",
                            // while 0 gets "なし".
                            IntervalsList[num] = r + "秒";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取得
        /// </summary>
        private static void LoadSetting(TimeStampSetting config)
        {
            var languages = new Dictionary<string, string>
            {
                { "ja", "日" },
                { "en", "英" },
                { "zh", "中" },
                { "ko", "韓" }
            };
            // A missing Languages dictionary falls back to the same four defaults as
            // InitializeSetting.
            Languages.Initilize(config.GetDictionary<string, string>("Languages") ?? languages);
            ViewRange.Initilize(config.GetValueOrDefault("ViewRange", 1));
            OperationScheduleName.Initilize(config.GetValueOrDefault("OperationScheduleName", ""));
            Offset.Initilize(config.GetValueOrDefault("Offset", "0:00"));
            DateTime d;
            // The offset is only validated here: an unparsable value such as "abc" is reset to
            // "0:00", while a parsable one is kept as its original text.
            if (!DateTime.TryParse(Offset.Value, out d))
            {
                Offset.Initilize("0:00");
            }
            TestOperation.Initilize(config.GetValueOrDefault("TestOperation", ""));
            Repeats.Initilize(config.GetValueOrDefault("Repeats", "1,2,-1"));
            DebugFlag.Initilize(config.GetValueOrDefault("DebugFlag", ""));
            ScheduleOperation.Initilize(config.GetValueOrDefault("ScheduleOperation", "OFF"));
            // Same filtering and labeling as in InitializeSetting, applied to the configured
            // Repeats string.
            string[] array = Repeats.Value.Split(new[] { ',' });
            var repeats = array.ToList();
            if (array.Length >= 1)
            {
                foreach (var s in array)
                {
                    int r;
                    if (!int.TryParse(s, out r))
                    {
                        repeats.Remove(s);
                    }
                    else
                    {
                        if (r < -1 || r > 10 || r == 0)
                        {
                            repeats.Remove(s);
                        }
                    }
                }
                if (repeats.Count > 0)
                {
                    RepeatsList = new Dictionary<int, string>();
                    foreach (var r in repeats)
                    {
                        if (r == "-1")
                        {
                            RepeatsList[-1] = "∞";
                        }
                        else if (r == "1")
                        {
                            RepeatsList[1] = "なし";
                        }
                        else
                        {
                            int num = int.Parse(r);
                            RepeatsList[num] = r + "回";
                        }
                    }
                }
            }
            // Configured intervals go through the same 0 to 300 filter, e.g. "0,45" gives 0 → "なし"
            // and 45 → "45秒".
            Intervals.Initilize(config.GetValueOrDefault("Intervals", "0,10,30,60"));
            string[] array2 = Intervals.Value.Split(new[] { ',' });
            var intervals = array2.ToList();
            if (array2.Length >= 1)
            {
                foreach (var s in array2)
                {
                    int r;
                    if (!int.TryParse(s, out r))
                    {
                        intervals.Remove(s);
                    }
                    else
                    {
                        if (r < 0 || r > 300)
                        {
                            intervals.Remove(s);
                        }
                    }
                }
                if (intervals.Count > 0)
                {
                    IntervalsList = new Dictionary<int, string>();
                    foreach (var r in intervals)
                    {
                        if (r == "0")
                        {
                            IntervalsList[0] = "なし";
                        }
                        else
                        {
                            int num = int.Parse(r);
                            IntervalsList[num] = r + "秒";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ファイルを開く。ファイルが存在しない場合は、ファイルを新規作成する。
        /// </summary>
        /// <returns></returns>
        private static TimeStampSetting GetConfig()
        {
            // 設定ファイルのフルパス
            var configFilePath = SettingsBase.GetConfigPath(System.Reflection.Assembly.GetExecutingAssembly());
            // A missing file is reported by throwing a FileException with code 500100 at Minor
            // level, which is logged by the catch blocks before falling through to the fallback
            // instance.
            try
            {
                // ファイルの存在をチェック
                if (!File.Exists(configFilePath))
                {
                    // ファイルがない場合には、警告のみ
                    throw new FileException(
                        LogLevel.Minor,
                        500100,
                        string.Format("設定ファイル「{0}」がありません。ファイルを展開してください。既定値を使用する項目もありますが、一部の設定は使用できません。", Path.GetFileName(configFilePath)),
                        configFilePath);
                }
                // An existing file is opened with false as the second argument; the fallback after
                // the catch blocks passes true instead.
                return new TimeStampSetting(configFilePath, false);
            }
            catch (BaseException ex)
            {
                Log.WriteException(ex);
            }
            catch (Exception ex)
            {
                // Other failures are wrapped in a FileException with code 500101 that keeps the
                // original exception, then thrown and caught at once so that Log.WriteException
                // records it.
                try
                {
                    // 設定ファイルのチェック
                    throw new FileException(
                        LogLevel.Minor,
                        500101,
                        string.Format("設定ファイル「{0}」の読み込みに失敗しました。既定値を使用する項目もありますが、一部の設定が反映されません。", Path.GetFileName(configFilePath)),
                        configFilePath,
                        ex);
                }
                catch (BaseException bex)
                {
                    Log.WriteException(bex);
                }
            }

            // 例外発生時には新しいインスタンスを生成
            return new TimeStampSetting(configFilePath, true);
        }

        /// <summary>
        /// 変更有無チェック
        /// </summary>
        public static bool ExistChanged()
        {
            return _helper.ExistChanged();
        }

        /// <summary>
        /// 読み込んだ設定と変更後の設定との間に差異があるかどうかチェックする。
        /// </summary>
        public static bool ExistChangedFromInitial()
        {
            return _helper.ExistChangedFromInitial();
        }

        public static void SaveSetting()
        {
            // GetConfig runs again here, so a missing or unreadable file is logged once more and
            // the helper receives the fallback instance.
            _helper.SaveSetting(GetConfig());
        }

        #endregion
    }
}
