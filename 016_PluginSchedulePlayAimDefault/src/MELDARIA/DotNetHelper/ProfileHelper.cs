/******************************************************************************
* ProfileHelper.cs *
*                      *
* This module provides the methods to modify system registry. *
*                      *
******************************************************************************/
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using Microsoft.Win32;
namespace MELDARIA.DotNetHelper
{
    /// <summary>
    /// 레지스트리 작업을 수행하는 클래스입니다.
    /// </summary>
    public static class ProfileHelper
    {
        //querry methods
        #region "querry methods"
        public static string GetAppPath()
        {
            // Returns the full path of the first module of the entry assembly. The asserts exist
            // only in debug builds, so in a release build a null entry assembly fails with
            // NullReferenceException on the next line.
            Assembly _Entry = Assembly.GetEntryAssembly();
            Debug.Assert(_Entry != null);
            Module _RootModule = _Entry.GetModules()[0];
            Debug.Assert(_RootModule != null);
            return _RootModule.FullyQualifiedName;
        }

        public static string GetPersonalDirectory()
        {
            // The current user's Documents folder.
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public static string GetProgramDataDirectory()
        {
            // The all-users data folder, such as C:\ProgramData on a default Windows install.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Checks up to four places and returns the first path that exists, or null. For example,
        /// with the executable in C:\App\bin, SearchFile("a.ini", "DATA") checks C:\App\bin\a.ini,
        /// C:\App\bin\DATA\a.ini, C:\App\a.ini and then C:\App\DATA\a.ini. A null or empty sSubDir
        /// skips both subfolder checks.
        /// </summary>
        public static string SearchFile(string sFileName, string sSubDir)
        {
            //어플리케이션 상대경로로 시작...
            string sCurrentDir;
            string sRootDir;
            string sSearchDir;

            sRootDir = Path.GetDirectoryName(GetAppPath());
            sCurrentDir = Path.Combine(sRootDir , sFileName);
            if(File.Exists(sCurrentDir))
                return sCurrentDir;
            else
            {
                if(sSubDir != null  &&  sSubDir.Length > 0)
                {
                    sCurrentDir = Path.Combine(Path.Combine(sRootDir , sSubDir) , sFileName);
                    if(File.Exists(sCurrentDir))
                        return sCurrentDir;
                }
            }
            //1레벨 부모 디렉토리에서 검색함...
            FileInfo _Info = new FileInfo(sRootDir);
            // Because FileInfo is given a folder path, its Directory is that folder's parent.
            sSearchDir = _Info.Directory.FullName;
            sCurrentDir = Path.Combine(sSearchDir , sFileName);
            if(File.Exists(sCurrentDir))
                return sCurrentDir;
            else
            {
                if(sSubDir != null  &&  sSubDir.Length > 0)
                {
                    sCurrentDir = Path.Combine(Path.Combine(sSearchDir , sSubDir) , sFileName);
                    if(File.Exists(sCurrentDir))
                        return sCurrentDir;
                }
            }
            return null;
        }

        public static string SearchFile(string sFileName)
        {
            // The subfolder defaults to DATA.
            return SearchFile (sFileName , "DATA");
        }

        /// <summary>
        /// Returns sSubDir under the executable's folder, or else under that folder's parent,
        /// whichever exists first; returns null if neither exists.
        /// </summary>
        public static string SearchDir(string sSubDir)
        {
            string sCurrentDir;
            string sRootDir;
            string sSearchDir;

            sRootDir = Path.GetDirectoryName(GetAppPath());
            sCurrentDir = Path.Combine(sRootDir , sSubDir);
            if(Directory.Exists(sCurrentDir))
                return sCurrentDir;
            //1레벨 부모 디렉토리에서 검색함...
            FileInfo _Info = new FileInfo(sRootDir);
            sSearchDir = _Info.Directory.FullName;
            sCurrentDir = Path.Combine(sSearchDir , sSubDir);
            if(Directory.Exists(sCurrentDir))
                return sCurrentDir;
            return null;
        }

        public static string SearchDir()
        {
            return SearchDir("DATA");
        }

        public static string GetProfileString(string sAppName , string sKeyName , string sValueName , string sDefault)
        {
            // Builds a full key name such as "HKEY_CURRENT_USER\Software\MELDARIA
            // Corporation\App\Key", the form Registry.GetValue expects.
            string sSubKey = string.Format("{0}\\Software\\{1}\\{2}\\{3}" , Registry.CurrentUser.ToString() , CompanyName , sAppName , sKeyName);
            // GetValue returns null when the key is missing, and "as string" also turns a value of
            // another type, such as a DWORD, into null. Both cases yield sDefault.
            string szValue = Registry.GetValue(sSubKey , sValueName , sDefault) as string;
            if(szValue == null)
                szValue = sDefault;
            return szValue;
        }

        public static int GetProfileInt(string sAppName , string sKeyName , string sValueName , int nDefault)
        {
            string sSubKey = string.Format("{0}\\Software\\{1}\\{2}\\{3}" , Registry.CurrentUser.ToString() , CompanyName , sAppName , sKeyName);
            // Unlike the string version, a value of any type is passed to Convert.ToInt32, so a
            // non-numeric string value throws FormatException to the caller.
            object objValue = Registry.GetValue(sSubKey , sValueName , nDefault);
            if(objValue == null)
                return nDefault;
            else
                return Convert.ToInt32(objValue);
        }

        public static uint GetProfileUInt(string sAppName , string sKeyName , string sValueName , uint nDefault)
        {
            uint nValue = nDefault;
            // Reads through GetProfileString with an empty default. A missing value, a non-string
            // value, or text that Convert.ToUInt32 rejects all give nDefault; "-1", for example,
            // overflows.
            string szValue = GetProfileString(sAppName , sKeyName , sValueName , string.Empty);
            if(szValue.Length > 0)
            {
                try
                {
                    nValue = Convert.ToUInt32(szValue);
                }
                catch(Exception) { }
            }
            return nValue;
        }

        #endregion

        //operations methods
        #region "operations"
        public static void WriteProfileString(string sAppName , string sKeyName , string sValueName , string sString)
        {
            string sSubKey = String.Format("{0}\\Software\\{1}\\{2}\\{3}" , Registry.CurrentUser.ToString() , CompanyName , sAppName , sKeyName);
            // SetValue creates the key path if it does not exist yet.
            Registry.SetValue(sSubKey , sValueName , sString , RegistryValueKind.String);
        }

        public static void WriteProfileInt(string sAppName , string sKeyName , string sValueName , int nValue)
        {
            string sSubKey = string.Format("{0}\\Software\\{1}\\{2}\\{3}" , Registry.CurrentUser.ToString() , CompanyName , sAppName , sKeyName);
            // Stored as a DWORD, which GetProfileInt can read back.
            Registry.SetValue(sSubKey , sValueName , nValue , RegistryValueKind.DWord);
        }

        public static string GetPrivateProfileString(string sAppName , string sKeyName , string sDefault , string sFileName)
        {
            const int nLength = 1024;
            // The API copies at most 1023 characters plus the terminator, so longer values come
            // back cut short.
            StringBuilder sbReturnedString = new StringBuilder(nLength);

            // A return of 0 means nothing was copied, so an empty value in the file also yields
            // sDefault.
            if(IniFileHandler.GetPrivateProfileString(sAppName , sKeyName , sDefault , sbReturnedString , nLength , sFileName) > 0)
                return sbReturnedString.ToString();
            else
                return sDefault;
        }

        public static uint GetPrivateProfileInt(string sAppName , string sKeyName , uint nDefault , string sFileName)
        {
            const int nLength = 1024;
            StringBuilder sbReturnedString = new StringBuilder(nLength);

            // The API itself returns nDefault when the key is missing, and its result is passed
            // through unchanged.
            return IniFileHandler.GetPrivateProfileInt(sAppName , sKeyName , (int)nDefault , sFileName);
        }

        public static bool WritePrivateProfileString(string sAppName , string sKeyName , string sString , string sFileName)
        {
            // The API returns nonzero on success.
            if(IniFileHandler.WritePrivateProfileString(sAppName , sKeyName , sString , sFileName) > 0)
                return true;
            else
                return false;
        }
        #endregion
        /// <summary>
        /// Ini 파일을 읽는 핸들러입니다.
        /// </summary>
        private class IniFileHandler
        {
            /// <summary>
            /// No CharSet is given, so strings are marshaled as ANSI and the ANSI entry points of
            /// these Windows functions are called.
            /// </summary>
            [DllImport("KERNEL32.DLL")]
            public static extern uint GetPrivateProfileString(
                string sAppName ,
                string sKeyName ,
                string sDefault ,
                StringBuilder sbReturnedString ,
                uint nSize ,
                string sFileName
                );

            [DllImport("KERNEL32.DLL")]
            public static extern uint GetPrivateProfileInt(
                string sAppName ,
                string sKeyName ,
                int nDefault ,
                string sFileName
                );

            [DllImport("KERNEL32.DLL")]
            public static extern uint WritePrivateProfileString(
                string sAppName ,
                string sKeyName ,
                string sValue ,
                string sFileName
                );
        }
        //attributes
        #region "attributes"
        private const string g_szEntryLastOpenedFile = "LastOpenedFile";
        /// <summary>
        /// Used as the key under Software in every registry path this class builds.
        /// </summary>
        public const string CompanyName = "MELDARIA Corporation";
        #endregion
    }
}
