/*
 * Static helpers that find files and folders near the entry executable and store per-user
 * settings. The search methods try the executable's directory first and then its parent, each
 * optionally with a subdirectory, and return null when nothing is found. The registry methods read
 * and write values under HKEY_CURRENT_USER\Software\<CompanyName>\<app>\<key>, and getters fall
 * back to the supplied default. The ini methods pass straight through to the kernel32 private
 * profile functions.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace MELDARIA.DotNetHelper
{
    public static class ProfileHelper
    {
        #region 定数
        /// <summary>
        /// Used as the first level under Software in every registry path built here, so changing it
        /// moves where all of these settings are stored.
        /// </summary>
        public const string CompanyName = "MELDARIA Corporation";
        private const string g_szEntryLastOpenedFile = "LastOpenedFile";

        #endregion

        #region ディレクトリ検索操作
        #region 実行ファイルのパスを取得する
        public static string GetAppPath()
        {
            // Returns the full path of the entry assembly's first module; callers pass it to
            // Path.GetDirectoryName to get the executable's folder.
            return Assembly.GetEntryAssembly().GetModules()[0].FullyQualifiedName;
        }
        #endregion
        #region 個人用ファイル(Documentsフォルダ)のパスを取得する
        public static string GetPersonalDirectory()
        {
            return Environment.GetFolderPath(
                Environment.SpecialFolder.Personal);
        }
        #endregion

        #region ProgramDataフォルダのパスを取得する
        public static string GetProgramDataDirectory()
        {
            return Environment.GetFolderPath(
                Environment.SpecialFolder.CommonApplicationData);
        }
        #endregion

        #region 指定したファイル名を検索してファイルパスを返す
        /// <summary>
        /// Search order is exe dir, exe dir\sSubDir, parent, parent\sSubDir. For example, with
        /// sSubDir "DATA" and the exe in ...\App\bin, it tries ...\App\bin\f, ...\App\bin\DATA\f,
        /// ...\App\f and then ...\App\DATA\f.
        /// </summary>
        public static string SearchFile(string sFileName, string sSubDir)
        {
            // 実行ファイルのディレクトリ
            string sAM_Path = Path.GetDirectoryName(GetAppPath());
            string sPath = Path.Combine(sAM_Path, sFileName);

            // そのまま検索
            if (File.Exists(sPath))
            {
                return sPath;
            }

            // サブディレクトリを含めて検索
            if ((sSubDir != null) && (sSubDir.Length > 0))
            {
                sPath = Path.Combine(Path.Combine(sAM_Path, sSubDir), sFileName);

                if (File.Exists(sPath))
                {
                    return sPath;
                }
            }

            // 親ディレクトリ
            FileInfo di = new FileInfo(sAM_Path);
            // The FileInfo is made from the directory path only to reach its parent through
            // Directory.
            string sRoot = di.Directory.FullName;
            sPath = Path.Combine(sRoot, sFileName);

            if (File.Exists(sPath))
            {
                return sPath;
            }

            // サブディレクトリを含めて検索
            if ((sSubDir != null) && (sSubDir.Length > 0))
            {
                sPath = Path.Combine(Path.Combine(sRoot, sSubDir), sFileName);

                if (File.Exists(sPath))
                {
                    return sPath;
                }
            }

            // 見つからなかった
            return null;
        }

        /// <summary>
        /// 指定したファイル名を検索してファイルパスを返す
        /// </summary>
        /// <param name="sFileName">ファイル名</param>
        /// <returns></returns>
        public static string SearchFile(string sFileName)
        {
            // Uses DATA as the default subdirectory.
            return SearchFile(sFileName, "DATA");
        }
        #endregion

        #region 指定したフォルダを検索してフォルダパスを返す
        /// <summary>
        /// 指定したフォルダを検索してフォルダパスを返す
        /// </summary>
        /// <param name="sSubDir">検索先のフォルダ名</param>
        /// <returns>フォルダパス。見つからない時はnullを返す。</returns>
        public static string SearchDir(string sSubDir)
        {
            // 実行ファイルのディレクトリ
            string dir = Path.GetDirectoryName(GetAppPath());
            // Only two places are tried, the exe directory and then its parent, each joined with
            // sSubDir.
            string path = Path.Combine(dir, sSubDir);

            // そのまま検索
            if (Directory.Exists(path))
            {
                return path;
            }

            // 親ディレクトリ
            FileInfo di = new FileInfo(dir);
            path = Path.Combine(di.Directory.FullName, sSubDir);

            // 上位ディレクトリ内のsSubDirで検索。
            if (Directory.Exists(path))
            {
                return path;
            }

            // 見つからなかった
            return null;
        }

        /// <summary>
        /// DATAフォルダを検索してフォルダパスを返す
        /// </summary>
        /// <returns>フォルダパス。見つからない時はnullを返す。</returns>
        public static string SearchDir()
        {
            return SearchDir("DATA");
        }
        #endregion

        #endregion

        #region プロファイル操作
        #region レジストリ操作
        #region プロファイル文字列取得
        /// <summary>
        /// プロファイル文字列取得
        /// </summary>
        /// <param name="sAppName">格納アプリケーション</param>
        /// <param name="sKeyName">転記情報の名称</param>
        /// <param name="sValueName">取得する値の格納先</param>
        /// <param name="sDefault">デフォルト値</param>
        public static string GetProfileString(string sAppName, string sKeyName, string sValueName, string sDefault)
        {
            // Registry.GetValue returns sDefault when the value name is missing but null when the
            // key itself is missing; a non-string value also becomes null through the as cast. All
            // of these cases return sDefault.
            string value = Microsoft.Win32.Registry.GetValue(
                (Microsoft.Win32.Registry.CurrentUser.ToString() + string.Format("\\Software\\{0}\\{1}\\{2}", CompanyName, sAppName, sKeyName)),
                sValueName, sDefault) as string;

            if (value == null)
                return sDefault;

            return value;
        }
        #endregion
        #region プロファイルint値取得
        /// <summary>
        /// プロファイルint値取得
        /// </summary>
        /// <param name="sAppName">格納アプリケーション</param>
        /// <param name="sKeyName">転記情報の名称</param>
        /// <param name="sValueName">取得する値の格納先</param>
        /// <param name="nDefault">デフォルト値</param>
        public static int GetProfileInt(string sAppName, string sKeyName, string sValueName, int nDefault)
        {
            // A missing key gives null and returns nDefault. Any stored value goes through
            // Convert.ToInt32, so the string "12" becomes 12 and a non-numeric string throws.
            object value = Microsoft.Win32.Registry.GetValue(
                (Microsoft.Win32.Registry.CurrentUser.ToString() + string.Format("\\Software\\{0}\\{1}\\{2}", CompanyName, sAppName, sKeyName)),
                sValueName, nDefault);

            if (value == null)
                return nDefault;

            return Convert.ToInt32(value);
        }
        #endregion
        #region プロファイルuint値取得
        /// <summary>
        /// プロファイルuint値取得
        /// </summary>
        /// <param name="sAppName">格納アプリケーション</param>
        /// <param name="sKeyName">転記情報の名称</param>
        /// <param name="sValueName">取得する値の格納先</param>
        /// <param name="nDefault">デフォルト値</param>
        public static uint GetProfileUInt(string sAppName, string sKeyName, string sValueName, uint nDefault)
        {
            // Reads through GetProfileString, so only a string value works here. A DWORD written
            // by WriteProfileInt is read as empty and yields nDefault.
            string szValue = GetProfileString(sAppName, sKeyName, sValueName, string.Empty);
            if (0 < szValue.Length)
            {
                try
                {
                    // A failed conversion, such as "-1" or "abc", is swallowed and returns
                    // nDefault.
                    return Convert.ToUInt32(szValue);
                }
                catch
                {
                }
            }
            return nDefault;
        }
        #endregion

        #region プロファイル文字列書き出し
        /// <summary>
        /// プロファイル文字列書き出し
        /// </summary>
        /// <param name="sAppName">格納アプリケーション</param>
        /// <param name="sKeyName">転記情報の名称</param>
        /// <param name="sValueName">取得する値の格納先</param>
        /// <param name="sString">書き出す文字列</param>
        public static void WriteProfileString(string sAppName, string sKeyName, string sValueName, string sString)
        {
            // Registry.SetValue creates any missing keys along the path before it writes the
            // string.
            Microsoft.Win32.Registry.SetValue(
                (Microsoft.Win32.Registry.CurrentUser.ToString() + string.Format("\\Software\\{0}\\{1}\\{2}", CompanyName, sAppName, sKeyName)),
                sValueName, sString, Microsoft.Win32.RegistryValueKind.String);
        }
        #endregion
        #region プロファイルint書き出し
        /// <summary>
        /// プロファイルint書き出し
        /// </summary>
        /// <param name="sAppName">格納アプリケーション</param>
        /// <param name="sKeyName">転記情報の名称</param>
        /// <param name="sValueName">取得する値の格納先</param>
        /// <param name="nValue">int値</param>
        public static void WriteProfileInt(string sAppName, string sKeyName, string sValueName, int nValue)
        {
            // Stored as a REG_DWORD, which GetProfileInt can read back but GetProfileUInt cannot.
            Microsoft.Win32.Registry.SetValue(
                (Microsoft.Win32.Registry.CurrentUser.ToString() + string.Format("\\Software\\{0}\\{1}\\{2}", CompanyName, sAppName, sKeyName)),
                sValueName, nValue, Microsoft.Win32.RegistryValueKind.DWord);
        }
        #endregion

        #endregion

        #region iniファイル操作
        #region iniファイルインポート
        /// <summary>
        /// iniファイルインポート
        /// </summary>
        private class IniFileHandler
        {
            /// <summary>
            /// No CharSet is given, so the strings are marshalled as ANSI.
            /// </summary>
            [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileString")]
            public static extern uint GetPrivateProfileString(string sAppName, string sKeyName, string sDefault, StringBuilder sbReturnedString, uint nSize, string sFileName);
            [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileInt")]
            public static extern uint GetPrivateProfileInt(string sAppName, string sKeyName, int nDefault, string sFileName);
            [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileString")]
            public static extern uint WritePrivateProfileString(string sAppName, string sKeyName, string sValue, string sFileName);
        }
        #endregion

        #region プロファイル文字列取得
        /// <summary>
        /// プロファイル文字列取得
        /// </summary>
        /// <param name="sAppName">セクション名</param>
        /// <param name="sKeyName">キー名</param>
        /// <param name="sDefault">デフォルト値</param>
        /// <param name="sFileName">iniファイルパス</param>
        public static string GetPrivateProfileString(string sAppName, string sKeyName, string sDefault, string sFileName)
        {
            // The buffer holds 1024 characters, so a longer value comes back truncated by the API.
            StringBuilder sbReturnedString = new StringBuilder(1024);
            uint ret = IniFileHandler.GetPrivateProfileString(sAppName, sKeyName, sDefault, sbReturnedString, 1024, sFileName);

            // The API returns the number of characters copied, so 0, meaning an empty value or a
            // failure, falls back to sDefault.
            if (0 < ret)
            {
                return sbReturnedString.ToString();
            }

            return sDefault;
        }
        #endregion
        #region プロファイルint値取得
        /// <summary>
        /// プロファイルint値取得
        /// </summary>
        /// <param name="sAppName">セクション名</param>
        /// <param name="sKeyName">キー名</param>
        /// <param name="nDefault">デフォルト値</param>
        /// <param name="sFileName">iniファイルパス</param>
        public static uint GetPrivateProfileInt(string sAppName, string sKeyName, uint nDefault, string sFileName)
        {
            // nDefault is cast to int for the API; the API does the parsing and returns the
            // default when the key is missing.
            return IniFileHandler.GetPrivateProfileInt(sAppName, sKeyName, (int)nDefault, sFileName);
        }
        #endregion
        #region プロファイル文字列書き出し
        /// <summary>
        /// プロファイル文字列書き出し
        /// </summary>
        /// <param name="sAppName">セクション名</param>
        /// <param name="sKeyName">キー名</param>
        /// <param name="sString">書き出す文字列</param>
        /// <param name="sFileName">iniファイルパス</param>
        public static bool WritePrivateProfileString(string sAppName, string sKeyName, string sString, string sFileName)
        {
            // A nonzero return from the API means the write succeeded.
            if (0 < IniFileHandler.WritePrivateProfileString(sAppName, sKeyName, sString, sFileName))
            {
                return true;
            }

            return false;
        }
        #endregion

        #endregion
        #endregion
    }
}
