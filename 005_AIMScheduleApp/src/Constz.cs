/*
 * Application-wide constants and paths that build on the shared base Constz. Init records assembly
 * information once. Folder registers a callback with the base class and derives the log, schedule
 * and globalization paths when the program-data root is set. File computes the setting and splash
 * file paths from Folder.Schedule the first time it is touched, so that callback must have run
 * first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows;

using IXTERIX.Broadcasting;
using IXTERIX.Common;

namespace AIM.ScheduleApp
{
    /// <summary>
    /// アプリケーション全体で利用される定数クラス
    /// </summary>
    public class Constz : IXTERIX.Common.Constz
    {
        #region Property Fields

        private static IXTERIX.Util.AssemblyInfo _assemblyInfo = null;

        #endregion Property Fields

        #region Constant Fields

        public const string AppName = "多言語簡易スケジュール放送ソフトウェア";
        public const string ErrorPrefix = "TUI";

        #endregion Constant Fields

        #region Methods

        public static void Init()
        {
            if (_initialized)
            {
                return;
            }
            // The flag is set in finally, so a failing AssemblyInfo construction is not retried
            // and AssemblyInfo stays null.
            try
            {
                _assemblyInfo = new IXTERIX.Util.AssemblyInfo(Assembly.GetExecutingAssembly());
            }
            finally
            {
                _initialized = true;
            }
        }

        #endregion Methods

        #region Static Constants/Fields

        public static string BUSINESSES_NAME = "Schedule";

        public static readonly string[] DependingAppNames
            = new string[] { "AIM.TouchUi", "AIM.BroadcastServer", };

        public static readonly bool IsInDesignMode = IXTERIX.Common.SharedFunction.IsInDesignMode();

        /// <summary>
        /// A major OS version of 6 or higher is taken as Core Audio support.
        /// </summary>
        public static readonly bool SupportCoreAudio = Environment.OSVersion.Version.Major >= 6;

        public static readonly double DefaultScriptInterval = 3.0;

        public static int StartupWaitSeconds = 0;

        /// <summary>
        /// 初期化済みかどうかを表すフラグです。
        /// </summary>
        private static bool _initialized = false;

        #endregion Static Constants/Fields

        #region Static Properties

        public static IXTERIX.Util.AssemblyInfo AssemblyInfo
        {
            get
            {
                return _assemblyInfo;
            }
        }

        #endregion Static Properties

        #region Nested Types

        /// <summary>
        /// フォルダを表す定数クラス
        /// </summary>
        public class Folder : IXTERIX.Common.Constz.Folder
        {
            #region Properties

            public static string Log;
            public static string Schedule;
            public static string TouchUi;
            public static string Plugins;
            public static string Globalization;
            public static string MasterApplicationSetting;

            #endregion Properties

            static Folder()
            {
                // Registration happens when Folder is first touched; the paths stay null until the
                // base class invokes the callback.
                IXTERIX.Common.Constz.Folder.AddCallbackOnInitProgramDataRoot(OnInitProgramDataRoot);
            }

            private static void OnInitProgramDataRoot(string folder)
            {
                // Both the root and its Schedule subfolder are created if missing; Globalization
                // is only computed, not created.
                IXTERIX.Common.SharedFunction.CreateFolderCaseNotExists(folder);

                MasterApplicationSetting = folder;
                Log = Path.Combine(folder, "Log");
                Schedule = Path.Combine(folder, "Schedule");
                Globalization = Path.Combine(Schedule, "Globalization");

                IXTERIX.Common.SharedFunction.CreateFolderCaseNotExists(Schedule);
            }
        }

        /// <summary>
        /// 各アプリケーションの設定が記録されたファイルフルパスを差し示すフィールドを収める定数クラス
        /// </summary>
        public class File
        {
            public static readonly string ApplicationSetting;
            public static readonly string Splash;

            /// <summary>
            /// 静的フィールドを初期化します。
            /// </summary>
            static File()
            {
                // Folder.Schedule is read only once; if it were still null here, Path.Combine
                // would throw and the type initializer would fail.
                ApplicationSetting = Path.Combine(Folder.Schedule, "AIM.ScheduleApp.setting");
                Splash = Path.Combine(Folder.Schedule, "Splash.Transparent.png");
            }
        }
        #endregion Nested Types
    }
}
