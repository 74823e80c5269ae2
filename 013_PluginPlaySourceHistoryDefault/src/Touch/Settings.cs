/*
 * Loads the touch screen's map from language code to display label, once, in the static
 * constructor, from the config file of the executing assembly. A missing or unreadable file is
 * opened with the true flag, and a missing "Languages" entry falls back to four built-in labels.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IXTERIX.Settings;
using IXTERIX.Settings.Base;

namespace Plugin.PlaySource.History.Default.Touch
{
    /// <summary>
    /// タッチパネル画面用の設定クラス。言語コードと表示文字の対応（011・016 の Languages と同じ）。
    /// </summary>
    class Settings
    {
        /// <summary>
        /// Filled once by the static constructor with the configured dictionary or the default one.
        /// </summary>
        public static readonly HistoryValue<Dictionary<string, string>> Languages = new HistoryValue<Dictionary<string, string>>();

        static Settings()
        {
            string path = SettingsBase.GetConfigPath(Assembly.GetExecutingAssembly());
            TimeStampSetting config;
            try
            {
                // The flag is true only when the file does not exist, the same value the catch
                // passes for an unreadable file.
                config = new TimeStampSetting(path, !File.Exists(path));
            }
            catch (System.Exception)
            {
                // 読めない設定ファイルは他の設定と同じく既定値で作り直す
                config = new TimeStampSetting(path, true);
            }
            // 設定が無ければ既定の4言語
            Languages.Initilize(config.GetDictionary<string, string>("Languages") ?? new Dictionary<string, string>
            {
                { "ja", "日" },
                { "en", "英" },
                { "zh", "中" },
                { "ko", "韓" }
            });
        }
    }
}
