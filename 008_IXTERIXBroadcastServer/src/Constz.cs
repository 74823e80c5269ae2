/*
 * Holds static settings and data paths for the broadcast server on top of the common Constz. The
 * static constructor fills the defaults: design-mode flag, a script interval of 3, one initialize
 * try, no sync times and no restart time. Init records the executing assembly's information once.
 * The nested Folder and File classes register callbacks with the base data-root initialization:
 * Folder builds and creates the data subfolders, and File only composes file paths under the same
 * root. EventDate captures when the type was first used and the last sync date read from settings.
 */
using System;
using System.IO;
using System.Reflection;
using IXTERIX.Util;


namespace IXTERIX.BroadcastServer
{
    /// <summary>
    /// 定数クラス
    /// </summary>
    public class Constz : IXTERIX.Common.Constz
    {
        //--------------------------------------------------
        #region 定数

        /// <summary>
        /// 環境依存判定
        /// </summary>
        public static readonly bool IsInDesignMode;

        /// <summary>
        /// 配信スクリプトの前回配信からの時間のデフォルト値。
        /// </summary>
        public static readonly double DefaultScriptInterval;

        public static readonly int InitializeTryMax;

        public static int[] SyncTimes;

        public static int? RestartTime;

        public const string ErrorPrefix = "BCS";
        #endregion

        //--------------------------------------------------
        #region フィールド

        private static AssemblyInfo _assemblyInfo;
        private static bool _initialized;
        #endregion

        //--------------------------------------------------
        #region プロパティ

        /// <summary>
        /// 外部アセンブリ
        /// </summary>
        public static AssemblyInfo AssemblyInfo
        {
            get
            {
                // Null until Init has run and the AssemblyInfo constructor succeeded.
                return _assemblyInfo;
            }
        }
        #endregion

        //--------------------------------------------------
        #region コンストラクタ

        static Constz()
        {
            _initialized = false;

            // 環境依存判定
            IsInDesignMode = Common.SharedFunction.IsInDesignMode();

            // 配信スクリプトの前回配信からの時間のデフォルト
            DefaultScriptInterval = 3;

            InitializeTryMax = 1;

            // Both start empty: a zero-length array rather than null, so callers can enumerate
            // SyncTimes without a null check.
            SyncTimes = new int[0];
            RestartTime = null;
            Refresh();
        }
        #endregion

        //--------------------------------------------------
        #region メソッド

        // 初期化
        public static void Init()
        {
            // The body runs at most once. The flag is set in finally, so if building AssemblyInfo
            // throws, later calls still return here and the property stays null.
            if (_initialized == true)
            {
                return;
            }
            
            try
            {
                // GetExecutingAssembly returns the assembly that contains this code, so the
                // information describes the broadcast server assembly itself.
                _assemblyInfo = new AssemblyInfo(Assembly.GetExecutingAssembly());
			}
			finally
            {
                _initialized = true;
            }
        }

        // 更新
        public static void Refresh()
        {
        }
    
        #endregion

        //----------------------------------------------------------------------
        #region サブ定数

        /// <summary>
        /// ディレクトリパス
        /// </summary>
        public class Folder : Common.Constz.Folder
        {
            /// <summary>
            /// 取り込み音声ルートディレクトリパスの配列(サブフォルダ含む)
            /// </summary>
            public static string[] SoundRoots;

            /// <summary>
            /// 一時フアイル音声ディレクトリパス
            /// </summary>
            public static string SoundTemp;

            /// <summary>
            /// ユーザーファイル音声ディレクトリパス
            /// </summary>
            public static string SoundUser;

            public static string Log;

            internal static string Plugin;

            internal static string UpdatePlugin;

            internal static string Update;

            internal static string Patch;

            internal static string PatchOriginal;

            internal static string Scripts;

            internal static string Work;

            /// <summary>
            /// The callback is registered in the static constructor, so it is registered only once
            /// Folder is first touched; code that never uses Folder never adds it.
            /// </summary>
            static Folder()
            {
                // データフォルダ
                AddCallbackOnInitProgramDataRoot(OnInitProgramDataRoot);
            }

            /// <summary>
            /// Receives the data root and derives every path from it. For a root of C:\Data, this
            /// gives C:\Data\TempSound, C:\Data\Log, C:\Data\Updates\Plugins and so on. Each folder
            /// is created right after its path is set.
            /// </summary>
            private static void OnInitProgramDataRoot(string folder)
            {
                // データフォルダ
                SharedFunction.CreateFolderCaseNotExists(folder);
                SharedFunction.AddFullControlToCurrentUser(folder);

                // 音声ファイル一時フォルダ
                SoundTemp = Path.Combine(folder, "TempSound");
                SharedFunction.CreateFolderCaseNotExists(SoundTemp);

                // ユーザー音声ディレクトリパス
                SoundUser = Path.Combine(folder, "UserSound");
                SharedFunction.CreateFolderCaseNotExists(SoundUser);

                // 速度取得とかに使う
                SoundRoots = Directory.GetDirectories(folder, "*Sound", SearchOption.AllDirectories);

                // ログフォルダ
                Log = Path.Combine(folder, "Log");
                SharedFunction.CreateFolderCaseNotExists(Log);

                // プラグインフォルダ
                Plugin = Path.Combine(folder, "Plugins");
                SharedFunction.CreateFolderCaseNotExists(Plugin);

                // 作業用フォルダ(変換ファイル入れる用)
                Work = Path.Combine(folder, "Work");
                SharedFunction.CreateFolderCaseNotExists(Work);

                // アップデートフォルダ
                Update = Path.Combine(folder, "Updates");
                // Update must be set and created before UpdatePlugin, because the plugin path is
                // combined from it; Patch and PatchOriginal follow the same order.
                SharedFunction.CreateFolderCaseNotExists(Update);

                // アップデートプラグインフォルダ
                UpdatePlugin = Path.Combine(Update, "Plugins");
                SharedFunction.CreateFolderCaseNotExists(UpdatePlugin);

                // パッチ配置用フォルダ
                Patch = Path.Combine(folder, "Patch");
                SharedFunction.CreateFolderCaseNotExists(Patch);

                // パッチ適用前オリジナルフォルダ
                PatchOriginal = Path.Combine(Patch, "Original");
                SharedFunction.CreateFolderCaseNotExists(PatchOriginal);

                // スクリプトフォルダ
                Scripts = Path.Combine(folder, "Scripts");
                SharedFunction.CreateFolderCaseNotExists(Scripts);
            }
        }

        //----------------------
        /// <summary>
        /// ファイルパス
        /// </summary>
        public class File : Common.Constz.Folder
        {
            /// <summary>
            /// カテゴリファイルパス
            /// </summary>
            public static string Categories;

            /// <summary>
            /// スクリプト情報ファイルパス
            /// </summary>
            public static string Scripts;

            /// <summary>
            /// 画像ライブラリファイルパス
            /// </summary>
            public static string ImageLib;

            /// <summary>
            /// ローカル設定情報ファイルパス
            /// </summary>
            public static string DeviceSetting;

            /// <summary>
            /// ボタン情報ファイルパス
            /// </summary>
            public static string Buttons;

            /// <summary>
            /// 認証書発行先ファイルパス
            /// </summary>
            public static string Authorization;

            /// <summary>
            /// アプリケーション情報ファイルパス
            /// </summary>
            public static string ApplicationSetting;

            static File()
            {
                // アプリケーションルートディレクトリ
                AddCallbackOnInitProgramDataRoot(OnInitProgramDataRoot);
            }
            
            /// <summary>
            /// Only composes paths and creates nothing; with a root of C:\Data, Categories becomes
            /// C:\Data\Categories.xml.
            /// </summary>
            private static void OnInitProgramDataRoot(string folder)
            {
                // カテゴリファイルパス
                Categories = Path.Combine(folder, "Categories.xml");

                // スクリプト情報ファイルパス
                Scripts = Path.Combine(folder, "Scripts.xml");

                // 画像ライブラリファイルパス
                ImageLib = Path.Combine(folder, "ImageLib.xml");

                // ローカル設定ファイルパス
                DeviceSetting = Path.Combine(folder, "DeviceSetting.xml");

                // ボタン情報ファイルパス
                Buttons = Path.Combine(folder, "Buttons.xml");

                Authorization = Path.Combine(folder, "License.xml");

                // アプリケーション情報ファイルパス
                ApplicationSetting = Path.Combine(folder, "AIM.BroadcastServer.setting");
            }
        }

        //----------------------
        /// <summary>
        /// 日付
        /// </summary>
        public class EventDate
        {
            /// <summary>
            /// アプリケーションメイン実行開始日付
            /// </summary>
            public static readonly DateTime Execute = DateTime.Now;

            /// <summary>
            /// 事前チェック実行時刻
            /// </summary>
            public static DateTime? Sync;

            static EventDate()
            {
                // 事前チェック実行時刻
                DateTime date;
                // If the saved setting does not parse, Sync stays null, which means no earlier
                // sync is known.
                if (Common.SharedFunction.TryParseToDateTime(Properties.Settings.Default.LastCloudSyncDate, out date) == true)
                {
                    Sync = date;
                }
            }
        }
        #endregion
    }
}
