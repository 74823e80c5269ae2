using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using IXTERIX.Logs;

namespace IXTERIX.Common
{
    /// <summary>
    /// 定数定義 
    /// </summary>
    public class Constz
    {
        #region 共通
        /// <summary>
        /// XMLトップの名称
        /// </summary>
        public const string XML_ROOT_TAG = "aim";
        /// <summary>
        /// 言語音声プロンプト解析用正規表現
        /// </summary>
        public const string REG_LANGUAGE_PROMPT_PATTERN = "^(?<before>.*?)(?<paramblock>l\\.(?<lang>[^.]*)\\.(?<talker>[^.]*))(?<after>.*)$";
        /// <summary>
        /// 音声ファイルの拡張子
        /// </summary>
        public static readonly string[] SoundFileExtentions = new[] {
            ".wav", 
            ".mp3", 
            ".oga", 
            ".ogg", 
            ".spx"
        };

        /// <summary>
        /// MD5ハッシュ計算用のファイル名
        /// </summary>
        public const string Md5FileName = "folder.md5";

        /// <summary>
        /// 地域識別子フォルダ名
        /// </summary>
        public const string GlobalizationFolderName = "Globalization";
        #endregion

        #region インストールID
        /// <summary>
        /// コンピューターSIDから求めたインストールID
        /// </summary>
        public static string InstallId
        {
            get { return _installId ?? (_installId = GetInstallId()); }
        }
        private static string _installId;

        /// <summary>
        /// The install id is the MD5 of the computer's account domain SID, written as 32 lowercase
        /// hex characters with no dashes. It is computed once, when InstallId is first read, so it
        /// stays fixed for the whole process.
        /// </summary>
        private static string GetInstallId()
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bytesToCalc = Encoding.ASCII.GetBytes(GetComputerSid());
            md5.ComputeHash(bytesToCalc);
            return BitConverter.ToString(md5.Hash).ToLower().Replace("-", "");
        }

        /// <summary>
        /// The SID is found by translating the local "Administrator" account. If the lookup fails,
        /// reading InstallId throws.
        /// </summary>
        private static string GetComputerSid()
        {
            var sid = new NTAccount("Administrator").Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            return sid.AccountDomainSid.Value;
        }
        #endregion

        #region フォルダ名・ファイル名・接頭辞・接尾辞
        /// <summary>
        /// フォルダ名・ファイル名定義
        /// </summary>
        public class Folder
        {
            #region Program Data Folder
            /// <summary>
            /// This list holds callbacks that were registered before the root folder was known.
            /// They run each time OverrideProgramDataRoot is called, and the list is never cleared,
            /// so a second override runs them again.
            /// </summary>
            private static List<Action<string>> _programDataRootInit
                = new List<Action<string>>();

            /// <summary>
            /// 共通ファイル出力フォルダ
            /// </summary>
            public static string ProgramDataRoot;

            /// <summary>
            /// 共通ファイル出力フォルダの初期化が完了するまで処理を待機する
            /// </summary>
            /// <param name="func">フォルダ名(文字列)を引数に取る関数</param>
            public static void AddCallbackOnInitProgramDataRoot(Action<string> func)
            {
                // Until the root is set, the callback is only stored. Once the root is known, the
                // callback runs right away and is not stored.
                if (string.IsNullOrEmpty(ProgramDataRoot))
                {
                    _programDataRootInit.Add(func);
                    return;
                }
                func(ProgramDataRoot);
            }

            /// <summary>
            /// 共通ファイル出力フォルダ名を指定して出力フォルダ名への代入を実行する
            /// </summary>
            /// <param name="folderName">共通ファイル出力フォルダ名</param>
            public static void OverrideProgramDataRoot(string folderName)
            {
                if (!string.IsNullOrEmpty(folderName))
                {
                    ProgramDataRoot = folderName;
                }
                else
                {
                    // A null or empty name falls back to CommonApplicationData plus
                    // "MELDARIA\AIM".
                    ProgramDataRoot
                        = System.IO.Path.Combine(
                            System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                            @"MELDARIA\AIM");
                }
                //フォルダが存在しない場合は空のフォルダを作成する
                SharedFunction.CreateFolderCaseNotExists(ProgramDataRoot);

                // Callbacks run only after the folder has been created (or the creation attempt
                // has failed silently), so each callback gets the final path.
                foreach (var func in _programDataRootInit)
                {
                    //コールバック処理（void）を呼び出す
                    func(ProgramDataRoot);
                }
            }
            #endregion

            /// <summary>
            /// 主なファイルの移動先ディレクトリ名の省略名「スタートアップ」
            /// </summary>
            public static readonly string Startup = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
        }
        #endregion

        #region 日付時刻フォーマット
        /// <summary>
        /// 日付時刻
        /// </summary>
        public class Iso8601
        {
            /// <summary>
            /// 調印日時のフォーマット（ISO-8601準拠）
            /// </summary>
            public const string DateTime = "yyyy-MM-dd\\THH:mm:ss.ffffffzzz";
            /// <summary>
            /// 調印日付のフォーマット（ISO-8601準拠）
            /// </summary>
            public const string Date = "yyyy-MM-dd";
        }
        #endregion

        #region 音声ファイル拡張子判定
        /// <summary>
        /// SoundFileFormat is given without a dot, for example "ogg", which becomes ".ogg". A null
        /// value or an unknown format yields ".mp3". The comparison is case-sensitive, so "OGG"
        /// also yields ".mp3".
        /// </summary>
        public static string GetSoundFileExtention()
        {
            var result = SoundFileExtentions.FirstOrDefault(obj => obj == "." + SoundFileFormat);
            return result ?? ".mp3";
        }

        public static string SoundFileFormat { get; set; }
        #endregion
    }
}
