/*
 * Plugin constants that extend the common Constz with a shared Today value and the history folder
 * path.
 */
using System;
using System.IO;

namespace Plugin.PlaySource.History.Default
{
    /// <summary>
    /// プラグインの定数。共通の定数は基底クラスから。
    /// </summary>
    class Constz : IXTERIX.Common.Constz
    {
        /// <summary>
        /// 今日の日付（タッチパネルの時計で日付が変わったときに更新）
        /// </summary>
        public static DateTime Today = DateTime.Today;

        /// <summary>
        /// Inherits the common Folder so that ProgramDataRoot is reachable without qualification.
        /// </summary>
        internal class Folder : IXTERIX.Common.Constz.Folder
        {
            /// <summary>
            /// 履歴ファイルの保存先（データフォルダの History）
            /// </summary>
            public static string History
            {
                // Recomputed on each access, so it follows ProgramDataRoot.
                get { return Path.Combine(ProgramDataRoot, "History"); }
            }
        }
    }
}
