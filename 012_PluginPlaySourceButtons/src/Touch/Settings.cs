/*
 * Touch-panel settings, loaded by the static constructor before the class is first used. GetConfig
 * looks up the config path for the executing assembly. If the file is missing or cannot be read,
 * it logs the error and returns a setting built with true as its second argument. Load then sets
 * SpeakerVisible from that setting. Load is public, so calling it again re-reads the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Settings;

namespace Plugin.PlaySource.Buttons.Touch
{
    /// <summary>
    /// タッチパネル画面用の設定クラス
    /// </summary>
    class Settings
    {
        /// <summary>
        /// スピーカー欄の表示
        /// </summary>
        public static readonly HistoryValue<bool> SpeakerVisible = new HistoryValue<bool>();

        /// <summary>
        /// 静的コンストラクタ。設定を読み込む。
        /// </summary>
        static Settings()
        {
            // Runs once, before the first access to any static member, so SpeakerVisible is set
            // before any caller reads it.
            Load();
        }

        /// <summary>
        /// コンフィグ取得。設定されていなければ例外。
        /// </summary>
        /// <returns></returns>
        private static TimeStampSetting GetConfig()
        {
            string path = IXTERIX.Settings.Base.SettingsBase.GetConfigPath(Assembly.GetExecutingAssembly());
            try
            {
                // The missing-file error is thrown only to be caught and logged below; execution
                // then falls through to the fallback return.
                if (!File.Exists(path)) { throw new FileException(LogLevel.Error, 500100, "設定ファイル「" + Path.GetFileName(path) + "」がありません。ファイルを展開してください。既定値を使用する項目もありますが、一部の設定は使用できません。", path); }
                return new TimeStampSetting(path, false);
            }
            catch (BaseException e)
            { Log.WriteException(e); }
            catch (Exception e)
            {
                // Wraps the unexpected exception as the inner error of a FileException with its
                // own code, then catches and logs it.
                try
                { throw new FileException(LogLevel.Error, 500101, "設定ファイル「" + Path.GetFileName(path) + "」の読み込みに失敗しました。既定値を使用する項目もありますが、一部の設定が反映されません。", path, e); }
                catch (BaseException ex)
                { Log.WriteException(ex); }
            }
            // Reached only after an error has been logged; passing true here differs from the
            // false passed on success.
            return new TimeStampSetting(path, true);
        }

        /// <summary>
        /// 設定ファイルからの設定読み込み
        /// </summary>
        public static void Load()
        {
            var config = GetConfig();
            // When the file has no SpeakerVisible entry, or loading fell back, the panel starts
            // with the speaker area shown (true).
            SpeakerVisible.Initilize(config.GetValueOrDefault("SpeakerVisible", true));
        }
    }
}
