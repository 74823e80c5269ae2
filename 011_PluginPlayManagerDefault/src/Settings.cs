/*
 * Reads this plugin's settings file into static HistoryValue fields on first use of the class,
 * replacing missing or rejected entries with Constz defaults and logging each rejection instead of
 * throwing. GetConfig locates and opens the file, and Load validates each section in an order that
 * matters. MaxScriptInterval must be settled first, because ScriptInterval and the pitch keys are
 * checked against it, and the pitch list must be final before LastScriptIntervalPitch is matched
 * to one of its keys. Six last-used values are then registered with a shared SettingHelper, which
 * answers the change queries and writes them back through SaveSetting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Settings;
using IXTERIX.Settings.Base;

namespace Plugin.PlayManager.Default
{
    /// <summary>
    /// 設定ファイルを管理するクラス
    /// </summary>
    internal class Settings
    {

        #region 共通
        public static readonly int ServiceType = 2;

        /// <summary>
        /// 言語選択肢のリスト<string, string>
        /// </summary>
        public static readonly HistoryValue<Dictionary<string, string>> Languages = new HistoryValue<Dictionary<string, string>>();
        /// <summary>
        /// 回数選択肢のリスト<int, string>
        /// </summary>
        public static readonly HistoryValue<Dictionary<int, string>> Repeats = new HistoryValue<Dictionary<int, string>>();
        /// <summary>
        /// 間隔選択肢のリスト<int, string>
        /// </summary>
        public static readonly HistoryValue<Dictionary<int, string>> Intervals = new HistoryValue<Dictionary<int, string>>();
        /// <summary>
        /// 停止動作選択肢のリスト<int, string>
        /// </summary>
        public static readonly HistoryValue<Dictionary<int, string>> StopBehaviors = new HistoryValue<Dictionary<int, string>>();
        /// <summary>
        /// スクリプト編集のインターバル設定変更送り値の一覧<int, string>
        /// </summary>
        public static readonly HistoryValue<Dictionary<int, string>> ScriptIntervalPitch = new HistoryValue<Dictionary<int, string>>();

        /// <summary>
        /// 最終言語選択肢
        /// </summary>
        public static readonly HistoryValue<List<string>> LastLanguages = new HistoryValue<List<string>>();
        /// <summary>
        /// 最終回数選択肢
        /// </summary>
        public static readonly HistoryValue<int> LastRepeat = new HistoryValue<int>();
        /// <summary>
        /// 最終間隔選択肢
        /// </summary>
        public static readonly HistoryValue<int> LastInterval = new HistoryValue<int>();
        /// <summary>
        /// 最終停止動作選択肢
        /// </summary>
        public static readonly HistoryValue<int> LastStopBehavior = new HistoryValue<int>();
        /// <summary>
        /// くり返し設定
        /// </summary>
        public static readonly HistoryValue<bool> CanRepeat = new HistoryValue<bool>();
        /// <summary>
        /// スクリプト編集のインターバル設定上限
        /// </summary>
        public static readonly HistoryValue<int> MaxScriptInterval = new HistoryValue<int>();
        /// <summary>
        /// スクリプト編集のインターバル設定
        /// </summary>
        public static readonly HistoryValue<int> ScriptInterval = new HistoryValue<int>();
        /// <summary>
        /// スクリプト編集の最終インターバル設定変更送り値
        /// </summary>
        public static readonly HistoryValue<int> LastScriptIntervalPitch = new HistoryValue<int>();
        /// <summary>
        /// テキストエディタ既定
        /// </summary>
        public static readonly HistoryValue<int> TextEditorDefault = new HistoryValue<int>();
        /// <summary>
        /// テキストエディタ設定
        /// </summary>
        public static readonly HistoryValue<Dictionary<string, string>> TextEditor = new HistoryValue<Dictionary<string, string>>();
        /// <summary>
        /// スクリプトインサート文言
        /// </summary>
        public static readonly HistoryValue<Dictionary<string, string>> ScriptText = new HistoryValue<Dictionary<string, string>>();
        /// <summary>
        /// スクリプトエディタ可視範囲追加文言
        /// </summary>
        public static readonly HistoryValue<List<string>> ScriptTextAddTarget = new HistoryValue<List<string>>();
        /// <summary>
        /// スクリプトエディタ可視範囲削除文言
        /// </summary>
        public static readonly HistoryValue<List<string>> ScriptTextRemoveTarget = new HistoryValue<List<string>>();


        /// <summary>
        /// 設定値バッキング用
        /// </summary>
        private static SettingHelper _helper = new SettingHelper();

        /// <summary>
        /// 静的イニシャライズ
        /// </summary>
        static Settings()
        {
            // Field initializers run in declaration order before this body, so every HistoryValue
            // and _helper already exist when Load fills and registers them; Load therefore runs
            // before any static member is first used.
            Load();
        }
        #endregion

        #region 共通処理

        /// <summary>
        /// 設定ファイルの取得
        /// </summary>
        /// <returns>設定ファイルから読み取った内容(TimeSatmaptSetting)を返す</returns>
        private static TimeStampSetting GetConfig()
        {

            // 設定ファイル名
            string configPath = SettingsBase.GetConfigPath(Assembly.GetExecutingAssembly());

            // A missing file and a failed open both end in a logged FileException rather than a
            // propagated one, so execution continues to the fallback construction below.
            try
            {
                // 設定ファイルの存在チェック
                if (!File.Exists(configPath))
                {
                    // Raising 500100 routes the missing-file case into the BaseException handler
                    // below, which logs it and leads on to the fallback.
                    throw new FileException(LogLevel.Error, 500100,
                        string.Format("設定ファイル「{0}」がありません。ファイルを展開してください。既定値を使用する項目もありますが、一部の設定は使用できません。", Path.GetFileName(configPath)),
                        configPath);
                }

                // Normal path: the file exists and is opened with false as the second argument,
                // while the fallback below passes true.
                return new TimeStampSetting(configPath, false);
            }
            catch (BaseException exception)
            {
                Log.WriteException(exception);
            }
            catch (Exception exception)
            {
                // Any other failure, such as one from the TimeStampSetting constructor, is wrapped
                // as FileException 500101 with the original as the inner exception, then thrown
                // and caught at once so it is logged in the same form as the missing-file case.
                try
                {
                    throw new FileException(LogLevel.Error, 500101,
                          string.Format("設定ファイル「{0}」の読み込みに失敗しました。既定値を使用する項目もありますが、一部の設定が反映されません。", Path.GetFileName(configPath)),
                          configPath, exception);
                }
                catch (BaseException exp)
                {
                    Log.WriteException(exp);
                }
            }

            // Reached only after a logged failure; it builds a TimeStampSetting for the same path
            // with true as the second argument, and Load reads every section from it just as it
            // would from the normal result.
            return new TimeStampSetting(configPath, true);
        }

        /// <summary>
        /// 設定ファイル読み込み
        /// </summary>
        public static void Load()
        {
            // Every section below reads from this one object, and sections that come back null or
            // empty fall back to Constz defaults.
            TimeStampSetting config = GetConfig();

            #region 言語選択肢のリストの取得処理

            // 言語選択肢リストの取得[Languages]
            Dictionary<string, string> languages = config.GetDictionary<string, string>("Languages");
            // A null or empty section yields the four defaults ja, en, zh and ko; a non-empty one
            // is used as read, with no check on its keys or labels.
            if (languages == null || languages.Count == 0)
            {
                languages = new Dictionary<string, string>();
                languages.Add(Constz.LANGUAGES_DEF_KEY_NO1, Constz.LANGUAGES_DEF_VAL_NO1);
                languages.Add(Constz.LANGUAGES_DEF_KEY_NO2, Constz.LANGUAGES_DEF_VAL_NO2);
                languages.Add(Constz.LANGUAGES_DEF_KEY_NO3, Constz.LANGUAGES_DEF_VAL_NO3);
                languages.Add(Constz.LANGUAGES_DEF_KEY_NO4, Constz.LANGUAGES_DEF_VAL_NO4);

                Log.WriteEntry("Load", "言語選択肢にデフォルトを設定しました。", LogLevel.Debug);
            }

            Languages.Initilize(languages);

            #endregion

            #region 繰り返す回数選択のリストの取得処理

            // 繰り返す回数リストの取得[Repeats]
            Dictionary<int, string> repeats = new Dictionary<int, string>(); //1回、2回、∞

            // If GetDictionary returns null, the foreach throws, the outer catch logs 500120, and
            // repeats is still empty, so the defaults below apply.
            try
            {
                foreach (KeyValuePair<string, string> kvp in config.GetDictionary<string, string>("Repeats"))
                {
                    try
                    {
                        int key;
                        if (Int32.TryParse(kvp.Key, out key))
                        {
                            // Each key must parse as an int and be either -1 or within 1 to
                            // MAX_REPEAT (10): "-1" and "10" are kept, "0" and "11" raise 500110,
                            // "x" raises 500111, and the handler below logs each rejected entry so
                            // the loop moves on.
                            if (key == -1 || (key > 0 && key <= Constz.MAX_REPEAT))
                            {
                                // A second key that parses to the same number, such as "1" and
                                // "01", makes Add throw ArgumentException, which the BaseException
                                // handler does not take; the outer catch then logs 500120, the
                                // remaining entries are skipped, and repeats keeps what was added
                                // before.
                                repeats.Add(key, kvp.Value);
                            }
                            else
                            {
                                throw new ParamException(LogLevel.Error, 500110,
                                      "くり返し設定値(Repeats)に不正なエントリーが存在します。", "key", kvp.Key);
                            }
                        }
                        else
                        {
                            throw new ParamException(LogLevel.Error, 500111,
                                "くり返し設定値(Repeats)に不正なエントリーが存在します。", "key", kvp.Key);
                        }

                    }
                    catch (BaseException exception)
                    {
                        Log.WriteException(exception);
                    }

                    // Runs after every entry, accepted or not, passing the same dictionary each
                    // time; if the section has no entries it never runs here, and the default
                    // branch below initializes Repeats.
                    Repeats.Initilize(repeats);
                }
            }
            catch (Exception)
            {
                Log.WriteException(new ParamException(LogLevel.Error, 500120,
                    "繰り返し回数選択肢(Repeats)が取得できませんでした。", null, null));
            }

            // Also covers a section whose entries were all rejected, or one where enumeration
            // failed before anything was added; the three defaults are keys 1, 2 and -1.
            if (repeats.Count == 0)
            {
                repeats.Add(Constz.REPEATS_DEF_NO1_KEY, Constz.REPEATS_DEF_NO1_VAL); //1回
                repeats.Add(Constz.REPEATS_DEF_NO2_KEY, Constz.REPEATS_DEF_NO2_VAL); //2回
                repeats.Add(Constz.REPEATS_DEF_NO3_KEY, Constz.REPEATS_DEF_NO3_VAL); //∞
                Repeats.Initilize(repeats);

                Log.WriteEntry("Load", "繰り返し回数選択肢にデフォルトを設定しました。", LogLevel.Debug);
            }

            #endregion

            #region 繰り返す間隔のリストの取得処理

            // 繰り返す間隔リストの取得[Intervals]
            Dictionary<int, string> intervals = new Dictionary<int, string>(); //なし10秒30秒、60秒

            try
            {
                // Keys must parse and lie within 0 to MAX_INTERVAL (900): "0" and "900" are kept,
                // "-5" or "901" raise 500112, and a non-number raises 500113.
                foreach (KeyValuePair<string, string> kvp in config.GetDictionary<string, string>("Intervals"))
                {
                    try
                    {
                        int key;
                        if (Int32.TryParse(kvp.Key, out key))
                        {
                            if (key >= 0 && key <= Constz.MAX_INTERVAL)
                            {
                                intervals.Add(key, kvp.Value);
                            }
                            else
                            {
                                throw new ParamException(LogLevel.Error, 500112,
                                    "くり返し間隔設定値(Intervals)に不正なエントリーが存在します。", "key", kvp.Key);
                            }
                        }
                        else
                        {
                            throw new ParamException(LogLevel.Error, 500113,
                                "くり返し間隔設定値(Intervals)に不正なエントリーが存在します。", "key", kvp.Key);
                        }
                    }
                    catch (BaseException exception)
                    {
                        Log.WriteException(exception);
                    }
                }

                Intervals.Initilize(intervals);
            }
            catch (Exception)
            {
                // As with Repeats, the entries read before the failure are kept.
                Intervals.Initilize(intervals);
                Log.WriteException(new ParamException(LogLevel.Error, 500121,
                    "繰り返し間隔選択肢(Intervals)が取得できませんでした。", null, null));
            }


            // An absent section, or one with no accepted entries, gets the four defaults with keys
            // 0, 10, 30 and 60, and Intervals is initialized again with them.
            if (config.GetDictionary<string, string>("Intervals") == null || intervals.Count == 0)
            {
                intervals.Add(Constz.INTERVAL_DEF_NO1_KEY, Constz.INTERVAL_DEF_NO1_VAL); //なし
                intervals.Add(Constz.INTERVAL_DEF_NO2_KEY, Constz.INTERVAL_DEF_NO2_VAL); //10
                intervals.Add(Constz.INTERVAL_DEF_NO3_KEY, Constz.INTERVAL_DEF_NO3_VAL); //30
                intervals.Add(Constz.INTERVAL_DEF_NO4_KEY, Constz.INTERVAL_DEF_NO4_VAL); //60
                Intervals.Initilize(intervals);

                Log.WriteEntry("Load", "繰り返し間隔選択肢にデフォルトを設定しました。", LogLevel.Debug);
            }

            #endregion

            #region 停止動作のリストの取得処理

            // 停止動作リストの取得[StopBehaviors]
            Dictionary<int, string> stopBehaviors = config.GetDictionary<int, string>("StopBehaviors");
            // This section is read directly with int keys, unlike Repeats and Intervals, so no
            // range check applies; null or empty gives keys 0 and 1.
            if (stopBehaviors == null || stopBehaviors.Count == 0)
            {
                stopBehaviors = new Dictionary<int, string>();
                stopBehaviors.Add(Constz.STOP_BEHAVIORS_DEF_NO1_KEY, Constz.STOP_BEHAVIORS_DEF_NO1_VAL);
                stopBehaviors.Add(Constz.STOP_BEHAVIORS_DEF_NO2_KEY, Constz.STOP_BEHAVIORS_DEF_NO2_VAL);

                Log.WriteEntry("Load", "停止動作にデフォルトを設定しました。", LogLevel.Debug);
            }
            
            StopBehaviors.Initilize(stopBehaviors);

            #endregion

            // 最終選択情報
			List<string> lastLanguages = config.GetList<string>("LastLanguages");
            // Only null triggers the defaults, which are ja, en and zh but not ko; an empty list
            // from the file is kept as an empty selection.
            if (lastLanguages == null)
            {
                lastLanguages = new List<string>();
                lastLanguages.Add(Constz.LAST_LANGUAGES_DEF_NO1);
                lastLanguages.Add(Constz.LAST_LANGUAGES_DEF_NO2);
                lastLanguages.Add(Constz.LAST_LANGUAGES_DEF_NO3);
                Log.WriteEntry("Load", "最終言語選択情報にデフォルトを設定しました。", LogLevel.Debug);
            }
            LastLanguages.Initilize(lastLanguages);
            // 最終回数
            LastRepeat.Initilize(config.GetValueOrDefault<int>("LastRepeat", Constz.LAST_REPEAT_DEF));
            // 最終間隔
            LastInterval.Initilize(config.GetValueOrDefault<int>("LastInterval", Constz.LAST_INTERVAL_DEF));
            // 最停止動作
            LastStopBehavior.Initilize(config.GetValueOrDefault<int>("LastStopBehavior", Constz.LAST_STOP_BEHAVIOR_DEF));
            // くり返し
            CanRepeat.Initilize(config.GetValueOrDefault<bool>("CanRepeat", Constz.CAN_REPEAT_DEF));
            // インターバル設定上限
            MaxScriptInterval.Initilize(config.GetValueOrDefault<int>("MaxScriptInterval", Constz.MAX_SCRIPT_INTERVAL_DEF));
            //スクリプト編集の既定時間
            if (Constz.MAX_SCRIPT_INTERVAL_MIN > MaxScriptInterval.Value ||
                Constz.MAX_SCRIPT_INTERVAL_MAX < MaxScriptInterval.Value)
            {//600以上36000以下以外であれば、既定値
                // Out-of-range values are reset to the default rather than clamped, so 500 and
                // 50000 both become 600.
                MaxScriptInterval.Initilize(Constz.MAX_SCRIPT_INTERVAL_DEF);
            }
            // インターバル設定
            ScriptInterval.Initilize(config.GetValueOrDefault<int>("ScriptInterval", Constz.SCRIPT_INTERVAL_DEF));
            // This check uses the already validated MaxScriptInterval, so with a maximum of 600 a
            // stored 700 falls back to 10, and so does a negative value.
            if (0 > ScriptInterval.Value || MaxScriptInterval.Value < ScriptInterval.Value)
            {//0以上上限以下以外であれば、既定値
                ScriptInterval.Initilize(Constz.SCRIPT_INTERVAL_DEF);
            }
            // インターバル設定変更送り値の一覧
            try
            {
                // ScriptIntervalPitch is initialized with an empty dictionary before reading, so a
                // failure inside the loop still leaves it initialized for the Count check below.
                Dictionary<int, string> scriptIntervalPitch = new Dictionary<int, string>();
                scriptIntervalPitch.Clear();
                ScriptIntervalPitch.Initilize(scriptIntervalPitch);
                foreach (KeyValuePair<string, string> kvp in config.GetDictionary<string, string>("ScriptIntervalPitch"))
                {
                    try
                    {
                        int key;
                        if (int.TryParse(kvp.Key, out key))
                        {
                            // Keys run from SCRIPT_INTERVAL_PITCH_MIN (1) up to the validated
                            // MaxScriptInterval, so with the 600 default a key of 601 is rejected
                            // with 500114, and an unparsable key gets 500115.
                            if (key >= Constz.SCRIPT_INTERVAL_PITCH_MIN && key <= MaxScriptInterval.Value)
                            {
                                // The label must be non-empty and at most 8 bytes in Shift-JIS,
                                // where ASCII takes one byte and kanji such as 秒 take two: "10.0秒"
                                // is 6 bytes and passes, while a longer label raises 500116.
                                if (!string.IsNullOrEmpty(kvp.Value) 
								   && Constz.SCRIPT_INTERVAL_PITCH_STR_LENGTH_MAX >= 
								   System.Text.Encoding.GetEncoding("Shift-JIS").GetByteCount(kvp.Value))
                                {//設定時間以下かつ、値が空白でなく、指定値以下であれば設定
                                    scriptIntervalPitch.Add(key, kvp.Value);
                                }
                                else
                                {
                                    throw new ParamException(LogLevel.Error, 500116,
                                      "インターバル設定変更送り文字(ScriptIntervalPitch)に不正なエントリーが存在します。", "text", kvp.Value);
                                }
                            }
                            else
                            {
                                throw new ParamException(LogLevel.Error, 500114,
                                    "インターバル設定変更送り値(ScriptIntervalPitch)に不正なエントリーが存在します。", "key", kvp.Key);
                            }
                        }
                        else
                        {
                            throw new ParamException(LogLevel.Error, 500115,
                                "インターバル設定変更送り値(ScriptIntervalPitch)に不正なエントリーが存在します。", "key", kvp.Key);
                        }
                    }
                    catch (BaseException exception)
                    {
                        Log.WriteException(exception);
                    }
                }
                // Reached only when the whole loop completes; if an exception escapes the inner
                // catch, the last Initilize is the one before the loop, and the outer catch logs
                // 500117.
                ScriptIntervalPitch.Initilize(scriptIntervalPitch);
            }
            catch (Exception)
            {
                Log.WriteException(new ParamException(LogLevel.Error, 500117,
                    "インターバル設定変更送り値の選択肢(ScriptIntervalPitch)が取得できませんでした。", null, null));
            }
            // If nothing valid was read, the four defaults are keys 1, 10, 50 and 100, labelled
            // 0.1秒 to 10.0秒.
            if (ScriptIntervalPitch.Value.Count == 0)
            {
                Dictionary<int, string> scriptIntervalPitch = new Dictionary<int, string>();
                scriptIntervalPitch.Add(Constz.SCRIPT_INTERVAL_PITCH_DEF_NO1_KEY, Constz.SCRIPT_INTERVAL_PITCH_DEF_NO1_VAL);
                scriptIntervalPitch.Add(Constz.SCRIPT_INTERVAL_PITCH_DEF_NO2_KEY, Constz.SCRIPT_INTERVAL_PITCH_DEF_NO2_VAL);
                scriptIntervalPitch.Add(Constz.SCRIPT_INTERVAL_PITCH_DEF_NO3_KEY, Constz.SCRIPT_INTERVAL_PITCH_DEF_NO3_VAL);
                scriptIntervalPitch.Add(Constz.SCRIPT_INTERVAL_PITCH_DEF_NO4_KEY, Constz.SCRIPT_INTERVAL_PITCH_DEF_NO4_VAL);
                ScriptIntervalPitch.Initilize(scriptIntervalPitch);
            }
            // スクリプト編集の最終インターバル設定変更送り値
            int key_lastScriptIntervalPitch = config.GetValue<int>("LastScriptIntervalPitch");
            
            // Zero works as a not-found marker because no pitch key can be 0: keys from the file
            // start at 1, and so do the defaults.
            LastScriptIntervalPitch.Initilize(0);
            if (ScriptIntervalPitch.Value.Count != 0)
            {
                foreach (int key in ScriptIntervalPitch.Value.Keys)
                {
                    // The saved value is used only if it equals one of the current pitch keys; for
                    // example, a saved 50 is kept when 50 is in the list.
                    if (key_lastScriptIntervalPitch == key)
                    {
                        LastScriptIntervalPitch.Initilize(key);
                        break;
                    }
                }
                if (LastScriptIntervalPitch.Value == 0)
                {
                    // With no match, such as a saved 20 against the default keys, the first key in
                    // the dictionary's Keys order is used instead.
                    List<int> keys = new List<int>(ScriptIntervalPitch.Value.Keys);
                    LastScriptIntervalPitch.Initilize(keys[0]);
                }
            }

            #region HistoryValueの初期化

            // Only these six last-used values go to _helper, which ExistChanged,
            // ExistChangedFromInitial and SaveSetting consult; the choice lists, CanRepeat,
            // MaxScriptInterval and the editor settings are not registered here.
            _helper.RegisterParam("LastLanguages", LastLanguages);
            _helper.RegisterParam("LastRepeat", LastRepeat);
            _helper.RegisterParam("LastInterval", LastInterval);
            _helper.RegisterParam("LastStopBehavior", LastStopBehavior);
            _helper.RegisterParam("ScriptInterval", ScriptInterval);
            _helper.RegisterParam("LastScriptIntervalPitch", LastScriptIntervalPitch);

            #endregion

            #region テキストエディタ使用時

            // Failures here are swallowed with nothing logged; TextEditor is initialized only when
            // its section has entries, and otherwise it stays as constructed.
            try{
                // テキストエディタ
                TextEditorDefault.Initilize(config.GetValueOrDefault<int>("TextEditorDefault", 0));
                Dictionary<string, string> textEditor = config.GetDictionary<string, string>("TextEditor");
                if (textEditor != null && textEditor.Count > 0)
                {
                    TextEditor.Initilize(textEditor);
                }
            }catch(Exception){}

            #endregion

            #region スクリプト文言挿入時

            // Each of the three parts is initialized only when non-null and non-empty; an
            // exception in any part silently skips the rest, so a failure reading ScriptText also
            // leaves both target lists unset.
            try
            {
                // スクリプト定型文言
                Dictionary<string, string> scriptText = config.GetDictionary<string, string>("ScriptText");
                if (scriptText != null && scriptText.Count > 0)
                {
                    ScriptText.Initilize(scriptText);
                }
                // スクリプト追加可視文言
                List<string> scriptTextAddTarget = config.GetList<string>("ScriptTextAddTarget");
                if (scriptTextAddTarget != null && scriptTextAddTarget.Count > 0)
                {
                    ScriptTextAddTarget.Initilize(scriptTextAddTarget);
                }
                // スクリプト削除可視文言
                List<string> scriptTextRemoveTarget = config.GetList<string>("ScriptTextRemoveTarget");
                if (scriptTextRemoveTarget != null && scriptTextRemoveTarget.Count > 0)
                {
                    ScriptTextRemoveTarget.Initilize(scriptTextRemoveTarget);
                }
            }
            catch (Exception) { }

            #endregion
        }
        /// <summary>
        /// 設定に変更があるかの取得
        /// </summary>
        /// <returns>設定に変更がある場合はtrueを返す</returns>
        public static bool ExistChanged()
        {
            // Delegates to _helper, so only the six registered values take part in the comparison.
            return _helper.ExistChanged();
        }
        /// <summary>
        /// イニシャライズ値から設定に変更があるかの取得
        /// </summary>
        /// <returns>イニシャライズ値から設定に変更がある場合はtrueを返す</returns>
        public static bool ExistChangedFromInitial()
        {
            return _helper.ExistChangedFromInitial();
        }
        /// <summary>
        /// 設定ファイルへの保存
        /// </summary>
        public static void SaveSetting()
        {
            // GetConfig runs again here, so the file is located and opened afresh at save time; if
            // it is missing, 500100 is logged and the helper receives the fallback
            // TimeStampSetting.
            _helper.SaveSetting(GetConfig());
        }
        #endregion
    }
}
