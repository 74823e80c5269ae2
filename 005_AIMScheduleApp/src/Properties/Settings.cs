/*
 * Keeps the user-scoped FullScreen flag behind one shared, synchronized Settings instance; it
 * reads false unless configuration supplies another value.
 */
using System.Configuration;

namespace AIM.ScheduleApp.Properties
{
    /// <summary>
    /// ユーザー設定（既定値のみ。App.config で上書きできます）
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Every caller shares this single wrapped instance.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>メインウィンドウを最前面の全画面で表示するかどうか</summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool FullScreen
        {
            get { return (bool)this["FullScreen"]; }
            set { this["FullScreen"] = value; }
        }
    }
}
