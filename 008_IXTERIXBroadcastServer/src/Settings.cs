/*
 * Loads three application settings into static fields on first use of Settings, and Load can be
 * called again to reread them. A missing or unreadable file is logged at Info level instead of
 * thrown.
 */
using System.IO;
using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace IXTERIX.BroadcastServer
{
    static class Settings
    {
        public static bool DisableTextSpeech;
        public static string CloudSyncMethod;
        public static string CloudSyncSource;

        /// <summary>
        /// スタティックコンストラクタ
        /// </summary>
        static Settings()
        {
            // Runs once, before the first access to any field.
            Load();
        }

        /// <summary>
        /// 設定の読み込み
        /// </summary>
        public static void Load()
        {
            IXTERIX.Settings.ApplicationSetting appSetting = null;

            try
            {
                if (File.Exists(Constz.File.ApplicationSetting))
                {
                    appSetting = new IXTERIX.Settings.ApplicationSetting(Constz.File.ApplicationSetting, false);
                }
                else
                {
                    // The missing-file case is thrown only to share the logging path of the catch
                    // below.
                    throw new FileException(LogLevel.Info, 1010, string.Format("設定ファイル「{0}」がありません。ファイルを展開してください。既定値を使用する項目もありますが、一部の設定は使用できません。", Path.GetFileName(Constz.File.ApplicationSetting)), Constz.File.ApplicationSetting);
                }
            }
            catch (BaseException ex)
            {
                Log.WriteException(ex);
            }
            catch (System.Exception ex)
            {
                // Failures that are not BaseException are wrapped with the file path and the inner
                // exception before logging.
                try
                {
                    throw new FileException(LogLevel.Info, 1011, string.Format("設定ファイル「{0}」の読み込みに失敗しました。一部の設定が反映されません。", Path.GetFileName(Constz.File.ApplicationSetting)), Constz.File.ApplicationSetting, ex);
                }
                catch (BaseException ex2)
                {
                    Log.WriteException(ex2);
                }
            }

            // Reached after either logged failure; any exception from this second construction is
            // not caught here.
            if (appSetting == null)
            {
                appSetting = new IXTERIX.Settings.ApplicationSetting(Constz.File.ApplicationSetting, true);
            }

            DisableTextSpeech = appSetting.GetValueOrDefault<bool>("DisableTextSpeech", false);
            CloudSyncMethod = appSetting.GetValueOrDefault<string>("CloudSyncMethod", "");
            CloudSyncSource = appSetting.GetValueOrDefault<string>("CloudSyncSource", "");
        }
    }
}
