/*
 * Reads and writes per-app settings in four stores: Win32 INI files, registry values under
 * HKEY_CURRENT_USER\Software\<CompanyName>\<app>\<key>, the exe's appSettings, and per-user config
 * sections. It also finds the running exe's path and files or folders near it. Each getter opens
 * its store, reads one value, and falls back to the given default when the value is missing.
 * CompanyName and GetAppPath are also used by LoggingHelper to name its folders.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Reflection;

using Microsoft.Win32;

using System.Configuration;

namespace MELDARIA.WPFHelper
{
    public static class ProfileHelper
    {

        private const String g_szEntryLastOpenedFile = "LastOpenedFile";
        /// <summary>
        /// Used as a path segment in both the registry keys here and the log folders, so changing
        /// it changes where existing settings and logs are looked for.
        /// </summary>
        public const String CompanyName = "MELDARIA Corporation";

        /// <summary>
        /// Kernel32 INI declarations. They return counts or numbers; a string read lands in the
        /// caller's StringBuilder.
        /// </summary>
        private class IniFileHandler
        {
            /// <summary>
            /// 指定 ini 檔之中 (sFileName) , 指定區段 (sAppName) 之中指定 key (sKeyName) 的值 (Key値)
            /// </summary>
            [DllImport("KERNEL32.DLL")]
            public static extern UInt32 GetPrivateProfileString(string sAppName, string sKeyName, string sDefault, StringBuilder sbReturnedString, UInt32 nSize, string sFileName);

            /// <summary>
            /// 指定 ini 檔之中 (sFileName) , 指定區段 (sAppName) 之中指定 key (sKeyName) 的值 (Key値)
            /// </summary>
            [DllImport("KERNEL32.DLL")]
            public static extern UInt32 GetPrivateProfileInt(string sAppName, string sKeyName, int nDefault, string sFileName);

            /// <summary>
            /// 指定 ini 檔之中 (sFileName) , 指定區段 (sAppName) 之中指定 key (sKeyName) 的值 (Key値)
            /// </summary>
            [DllImport("KERNEL32.DLL")]
            public static extern UInt32 WritePrivateProfileString(string sAppName, string sKeyName, string sValue, string sFileName);
        }

        /// <summary>
        /// Config section holding one string attribute named value, defaulting to "". Each setting
        /// gets its own section named by its key.
        /// </summary>
        private class UserSettings : ConfigurationSection
        {
            private ConfigurationPropertyCollection m_properties;
            private ConfigurationProperty m_value;

            public UserSettings()
            {
                m_properties = new ConfigurationPropertyCollection();
                m_value = new ConfigurationProperty("value", typeof(String), "");
                m_properties.Add(m_value);
            }

            /// <summary>
            /// Supplying this collection is what lets the indexer read and write the value
            /// attribute by name.
            /// </summary>
            protected override ConfigurationPropertyCollection Properties
            {
                get
                {
                    return m_properties;
                }
            }

            public String Value
            {
                get
                {
                    return (String)this["value"];
                }
                set
                {
                    this["value"] = value;
                }
            }
        }

        /// <summary>
        /// 取得本 Application 的 EXE 檔之全路徑.
        /// </summary>
        /// <returns></returns>
        public static String GetAppPath()
        {
            // The full path of the entry assembly's first module, used throughout this class as
            // the exe's path.
            return System.Reflection.Assembly.GetEntryAssembly().GetModules()[0].FullyQualifiedName;
        }

        /// <summary>
        /// Gets the personal directory.
        /// </summary>
        /// <returns></returns>
        public static String GetPersonalDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// The all-users application data folder, the root of LoggingHelper's folders.
        /// </summary>
        public static String GetProgramDataDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Action at appliacation(EXE)'s directory.
        /// Gets the program data directory based off the provided sub-directory.
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="sSubDir"></param>
        /// <returns></returns>
        public static String SearchFile(String sFileName, String sSubDir)
        {
            //  Check at same foloder of EXE file.
            String sLocalFolderPath = Path.GetDirectoryName(GetAppPath());

            // Searches in this order: the exe folder, exe folder\sSubDir, the exe folder's parent,
            // then parent\sSubDir. The first existing file wins, and null means none was found.
            // Example: with the exe in C:\App\bin and sSubDir DATA, it checks bin\f, bin\DATA\f,
            // App\f, then App\DATA\f.
            String sFilePath = Path.Combine(sLocalFolderPath, sFileName);

            if (File.Exists(sFilePath))
            {
                return sFilePath;
            }

            //  Check a DATA folder at same foloder of EXE file.
            if ( sSubDir != null && sSubDir.Length > 0  ) {
                sFilePath = Path.Combine(Path.Combine(sLocalFolderPath, sSubDir), sFileName); 

                if (System.IO.File.Exists(sFilePath))
                {
                    return sFilePath;
                }
            }
            //  Check at outside.
            FileInfo info = new FileInfo(sLocalFolderPath);
            // FileInfo on the folder path is used only to reach that folder's parent through
            // Directory.
            String sOutDir = info.Directory.FullName;

            sFilePath = Path.Combine(sOutDir, sFileName);

            if (File.Exists(sFilePath))
            {
                return sFilePath;
            }

            //  Check a DATA folder at outside.
            if (sSubDir != null && sSubDir.Length > 0)
            {
                sFilePath = Path.Combine(Path.Combine(sOutDir, sSubDir), sFileName);

                if (File.Exists(sFilePath))
                {
                    return sFilePath;
                }
            }

            return null;
        }

        public static String SearchFile(String sFileName)
        {

            // DATA is the default subfolder for both SearchFile and SearchDir.
            return SearchFile(sFileName, "DATA");
        }

        public static String SearchDir(String sSubDir)
        {
            //  Check at same foloder of EXE file.
            String sLocalFolderPath = Path.GetDirectoryName(GetAppPath());

            // The same search as SearchFile but for a folder: exe folder\sSubDir, then
            // parent\sSubDir, or null if neither exists.
            String sDirPath = Path.Combine(sLocalFolderPath, sSubDir);

            if (Directory.Exists(sDirPath))
            {
                return sDirPath;
            }
            //  Check at outside.
            FileInfo info = new FileInfo(Path.GetDirectoryName(GetAppPath()));
            sDirPath = Path.Combine(info.Directory.FullName, sSubDir);

            if (Directory.Exists(sDirPath))
            {
                return sDirPath;
            }

            return null;
        }

        public static String SearchDir()
        {
            return SearchDir("DATA");
        }

        /// <summary>
        /// HKCU\Software\Company\Application\Key
        /// </summary>
        public static String GetProfileString(String sAppName, String sKeyName, String sValueName, String sDefault)
        {

            // Registry.GetValue needs the hive name in the path, which
            // Registry.CurrentUser.ToString() supplies. A missing key gives null and a missing
            // value gives sDefault. A value of another type also ends as sDefault through the as
            // cast.
            string path = String.Format("{0}\\Software\\{1}\\{2}\\{3}", Registry.CurrentUser.ToString(), CompanyName, sAppName, sKeyName);
            String sValue = Registry.GetValue(path, sValueName, sDefault) as String;

            if (sValue == null)
            {
                return sDefault;
            }

            return sValue;
        }

        public static Int32 GetProfileInt(String sAppName, String sKeyName, String sValueName, Int32 nDefault)
        {

            string path = String.Format("{0}\\Software\\{1}\\{2}\\{3}", Registry.CurrentUser.ToString(), CompanyName, sAppName, sKeyName);
            // A DWORD value comes back as an int; a string value is parsed by Convert.ToInt32,
            // which throws on non-numeric text.
            object objValue = Registry.GetValue(path, sValueName, nDefault);

            if (objValue == null)
            {
                return nDefault;
            }

            return Convert.ToInt32(objValue);
        }

        public static UInt32 GetProfileUInt(String sAppName, String sKeyName, String sValueName, UInt32 nDefault)
        {
            // Reads through the string getter, so only string values count. A DWORD value or empty
            // text gives nDefault. Unparsable or negative text is logged and also gives nDefault,
            // since Convert.ToUInt32 throws on it.
            String sString = ProfileHelper.GetProfileString(sAppName, sKeyName, sValueName, String.Empty);

            if (sString.Length > 0)
            {
                try
                {
                    return Convert.ToUInt32(sString);
                }
                catch (Exception error)
                {
                    LoggingHelper.ErrorLog(error);
                }
            }

            return nDefault;
        }

        public static void WriteProfileString(String sAppName, String sKeyName, String sValueName, String sString)
        {
            string path = String.Format("{0}\\Software\\{1}\\{2}\\{3}", Registry.CurrentUser.ToString(), CompanyName, sAppName, sKeyName);
            // Registry.SetValue creates any missing keys along the path before writing.
            Registry.SetValue(path, sValueName, sString, RegistryValueKind.String);
        }

        public static void WriteProfileInt(String sAppName, String sKeyName, String sValueName, Int32 nValue)
        {
            string path = String.Format("{0}\\Software\\{1}\\{2}\\{3}", Registry.CurrentUser.ToString(), CompanyName, sAppName, sKeyName);
            // Stored as a DWORD, which GetProfileInt reads back but GetProfileUInt treats as
            // missing.
            Registry.SetValue(path, sValueName, nValue, RegistryValueKind.DWord);
        }

        /// <summary>
        /// 指定 ini 檔之中 (sInitFilePath) , 指定區段 (sSecName) 之中指定 key (sKeyName) 的值 (Key値)
        /// </summary>
        public static String GetPrivateProfileString(String sAppName, String sKeyName, String sDefault, String sFileName)
        {
            // Reads into a 1024-character buffer. A zero return, meaning the value is missing or
            // empty, gives sDefault; longer values come back cut to fit the buffer.
            StringBuilder sbTemp = new StringBuilder(1024);

            if (IniFileHandler.GetPrivateProfileString(sAppName, sKeyName, sDefault, sbTemp, 1024, sFileName) > 0)
            {
                return sbTemp.ToString();
            }

            return sDefault;
        }

        public static UInt32 GetPrivateProfileInt(String sAppName, String sKeyName, UInt32 nDefault, String sFileName)
        {
            StringBuilder sbTemp = new StringBuilder(1024);

            // The API returns nDefault itself when the key is missing; the default is passed
            // through as an int.
            return IniFileHandler.GetPrivateProfileInt(sAppName, sKeyName, (int)nDefault, sFileName);
        }

        public static Boolean WritePrivateProfileString(String sAppName, String sKeyName, String sString, String sFileName)
        {
            // A nonzero return from the API means the write succeeded.
            if (IniFileHandler.WritePrivateProfileString(sAppName, sKeyName, sString, sFileName) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 指定 区段 (SubDir\\File.exe.config <configuration><userSettings> let <section> .value = xxx / END> 之中指定 ValueName ( 使用Path.GetFileName(GetAppPath()).Config檔名 )
        /// </summary>
        public static String GetUserProfileString(String sKeyName, String sDefault)
        {
            // Opens the per-user local config of the exe and looks for a section named sKeyName. A
            // missing section, or one of another type, yields sDefault.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            if (config != null)
            {
                ConfigurationSectionCollection sections = config.Sections;
                if (sections != null)
                {
                    UserSettings setting = sections[sKeyName] as UserSettings;
                    if (setting != null)
                    {
                        return setting.Value;
                    }
                }
            }

            return sDefault;
        }

        public static String GetAppProfileString(String sKeyName, String sDefault)
        {
            return GetAppProfileString(sKeyName, sDefault, null);
        }

        public static String GetAppProfileString(String sKeyName, String sDefault, String sConfigFilePath)
        {
            Configuration config;
            // null means the running exe's own config; otherwise sConfigFilePath names the exe
            // whose config file is opened.
            if (sConfigFilePath == null)
            {
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            else
            {
                config = ConfigurationManager.OpenExeConfiguration(sConfigFilePath);
            }

            if (config != null)
            {
                AppSettingsSection section = config.AppSettings;
                if (section != null)
                {
                    KeyValueConfigurationCollection appSettings = section.Settings;
                    if (appSettings != null)
                    {
                        KeyValueConfigurationElement element = appSettings[sKeyName];
                        if (element != null)
                        {
                            return element.Value;
                        }
                    }
                }
            }

            return sDefault;
        }

        public static Boolean WriteUserProfileString(String sKeyName, String sString)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            if (config != null)
            {
                ConfigurationSectionCollection sections = config.Sections;
                if (sections != null)
                {
                    UserSettings setting = sections[sKeyName] as UserSettings;
                    // A missing section is created with MachineToLocalUser so that it may be
                    // stored in the user-level config; Save then writes that file.
                    if (setting == null)
                    {
                        setting = new UserSettings();
                        setting.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
                        sections.Add(sKeyName, setting);
                    }

                    setting.Value = sString;

                    config.Save();
                    return true;
                }
            }

            return false;
        }

        public static Boolean WriteAppProfileString(String sKeyName, String sString)
        {
            return WriteAppProfileString(sKeyName, sString, null);
        }

        public static Boolean WriteAppProfileString(String sKeyName, String sString, String sConfigFilePath)
        {
            Configuration config;
            if (sConfigFilePath == null)
            {
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            else
            {
                config = ConfigurationManager.OpenExeConfiguration(sConfigFilePath);
            }

            if (config != null)
            {
                AppSettingsSection section = config.AppSettings;
                if (section != null)
                {
                    KeyValueConfigurationCollection appSettings = section.Settings;
                    if (appSettings != null)
                    {
                        // An existing key is updated in place and a new one is added; Save writes
                        // the config back to disk.
                        KeyValueConfigurationElement element = appSettings[sKeyName];
                        if (element != null)
                        {
                            element.Value = sString;
                        }
                        else
                        {
                            appSettings.Add(sKeyName, sString);
                        }

                        config.Save();
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
