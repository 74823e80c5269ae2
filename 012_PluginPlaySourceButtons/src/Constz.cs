/*
 * Holds constants for this plugin on top of the shared Constz base: the two script strings that
 * pick single or multiple selection within a button group, and the path of the button file.
 */
namespace Plugin.PlaySource.Buttons
{
    class Constz : IXTERIX.Common.Constz
    {
        /// <summary>
        /// グループから選択可能モード（＝直前のボタンは自動でオフ）の値
        /// </summary>
        public const string SCRIPT_MULTISELECTMODE_TRUE = "単一";
        /// <summary>
        /// グループから複数選択モード（＝直前のボタンはオフにならない）の値
        /// </summary>
        public const string SCRIPT_MULTISELECTMODE_FALSE = "複数";

        internal class File
        {
            /// <summary>
            /// ボタン情報ファイルパス（データフォルダの Buttons.xml。放送サーバーの Constz.File.Buttons と同じ）
            /// </summary>
            public static string Buttons
            {
                // The path is rebuilt on every read, so it follows whatever Folder.ProgramDataRoot
                // holds at that moment.
                get { return System.IO.Path.Combine(Folder.ProgramDataRoot, "Buttons.xml"); }
            }
        }
    }
}
