/*
 * Holds the touch UI's static values: the running assembly's info, the startup wait in seconds,
 * and the Log and TouchUi folder paths. Init loads the assembly info once. Folder's static
 * constructor registers a callback with the base class, and that callback builds both folder paths
 * from the root folder it receives and creates them if they are missing.
 */
using System.IO;
using System.Reflection;

namespace IXTERIX.TouchUi
{
    /// <summary>
    /// アプリケーション全体で利用される定数クラス
    /// </summary>
    public class Constz : IXTERIX.Common.Constz
    {
        /// <summary>
        /// Stays null until Init has run, and stays null if loading the assembly info threw.
        /// </summary>
        private static IXTERIX.Util.AssemblyInfo _assemblyInfo = null;

        /// <summary>
        /// 初期化済みかどうかを表すフラグです。
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// 起動引数 wait で指定された、放送プログラムを探し始めるまでの待ち秒数
        /// </summary>
        public static int StartupWaitSeconds = 0;

        /// <summary>
        /// Runs once, like the schedule app's Constz.Init.
        /// </summary>
        public static void Init()
        {
            // Repeated calls return at once, so calling Init more than once is harmless.
            if (_initialized)
            {
                return;
            }
            try
            {
                _assemblyInfo = new IXTERIX.Util.AssemblyInfo(Assembly.GetExecutingAssembly());
            }
            finally
            {
                // The flag is set in finally, so a failed load is never retried and AssemblyInfo
                // then keeps returning null.
                _initialized = true;
            }
        }

        public static IXTERIX.Util.AssemblyInfo AssemblyInfo
        {
            get
            {
                return _assemblyInfo;
            }
        }

        /// <summary>
        /// フォルダを表す定数クラス
        /// </summary>
        public class Folder : IXTERIX.Common.Constz.Folder
        {
            public static string Log;

            /// <summary>
            /// 放送プログラムから受け取るファイル（プラグインなど）の置き場所
            /// </summary>
            public static string TouchUi;

            static Folder()
            {
                AddCallbackOnInitProgramDataRoot(OnInitProgramDataRoot);
            }

            /// <summary>
            /// For example, a root of C:\Data gives C:\Data\Log and C:\Data\TouchUi, each created
            /// if it does not exist yet.
            /// </summary>
            private static void OnInitProgramDataRoot(string folder)
            {
                Log = Path.Combine(folder, "Log");
                IXTERIX.Common.SharedFunction.CreateFolderCaseNotExists(Log);
                TouchUi = Path.Combine(folder, "TouchUi");
                IXTERIX.Common.SharedFunction.CreateFolderCaseNotExists(TouchUi);
            }
        }
    }
}
