/*
 * Locates files and folders next to the running executable and reads or writes per-user settings
 * in the registry and in INI files. Registry values live under
 * HKEY_CURRENT_USER\Software\<CompanyName>\<app>\<key>. INI access goes straight to the Windows
 * kernel32 profile functions through IniFileHandler.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Win32;

namespace MELDARIA.DotNetHelper
{
	public static class ProfileHelper
	{
		private const string g_szEntryLastOpenedFile = "LastOpenedFile";

		public const string CompanyName = "MELDARIA Corporation";

		public static string GetAppPath()
		{
			// Full path of the entry assembly's first module, which the search methods treat as
			// the executable's location.
			return Assembly.GetEntryAssembly().GetModules()[0].FullyQualifiedName;
		}

		/// <summary>
		/// 「PCのユーザー」→「マイドキュメント」相当のフォルダ名を返します。
		/// </summary>
		/// <returns>文字列</returns>
		public static string GetPersonalDirectory()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		}

		/// <summary>
		/// 「ProgramData」相当のフォルダ名を返します。
		/// </summary>
		/// <returns>文字列</returns>
		public static string GetProgramDataDirectory()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		}

		public static string SearchFile(string sFileName, string sSubDir)
		{
			// Search order, e.g. for an executable in …\bin with sFileName "a.dat" and sSubDir
			// "DATA": …\bin\a.dat, …\bin\DATA\a.dat, then the same two under the parent of bin;
			// null if none exists.
			string exePath = Path.GetDirectoryName(GetAppPath());

			string filePath = Path.Combine(exePath, sFileName);
			if (File.Exists(filePath) == true)
			{
				return filePath;
			}

			if ((sSubDir != null) && (sSubDir.Length > 0))
			{
				filePath = Path.Combine(Path.Combine(exePath, sSubDir), sFileName);
				if (File.Exists(filePath) == true)
				{
					return filePath;
				}
			}

			// FileInfo on a folder path treats the folder as a file, so Directory is the parent of
			// the executable's folder.
			FileInfo fileInfo = new FileInfo(exePath);
			string fullPath = fileInfo.Directory.FullName;

			filePath = Path.Combine(fullPath, sFileName);
			if (File.Exists(filePath) == true)
			{
				return filePath;
			}

			if ((sSubDir != null) && (sSubDir.Length > 0))
			{
				filePath = Path.Combine(Path.Combine(fullPath, sSubDir), sFileName);
				if (File.Exists(filePath) == true)
				{
					return filePath;
				}
			}

			return null;
		}

		public static string SearchFile(string sFileName)
		{
			return SearchFile(sFileName, "DATA");
		}

		public static string SearchDir(string sSubDir)
		{
			// Same two-level search as SearchFile, but for a folder and without the extra
			// subfolder step.
			string exePath = Path.GetDirectoryName(GetAppPath());

			string dirPath = Path.Combine(exePath, sSubDir);
			if (Directory.Exists(dirPath) == true)
			{
				return dirPath;
			}

			FileInfo fileInfo = new FileInfo(exePath);
			dirPath = Path.Combine(fileInfo.Directory.FullName, sSubDir);
			if (Directory.Exists(dirPath) == true)
			{
				return dirPath;
			}

			return null;
		}

		public static string SearchDir()
		{
			return SearchDir("DATA");
		}

		public static string GetProfileString(string sAppName, string sKeyName, string sValueName, string sDefault)
		{
			// Registry.GetValue returns null when the key is missing and sDefault when only the
			// value is missing; non-string values also end up as sDefault through the as cast.
			string value = Registry.GetValue(string.Format("{0}\\Software\\{1}\\{2}\\{3}", Registry.CurrentUser.ToString(), CompanyName, sAppName, sKeyName), sValueName, sDefault) as string;
			if (value == null)
			{
				return sDefault;
			}

			return value;
		}

		public static int GetProfileInt(string sAppName, string sKeyName, string sValueName, int nDefault)
		{
			// The stored value goes through Convert.ToInt32, so a numeric string also works, while
			// a non-numeric one throws.
			object value = Registry.GetValue(string.Format("{0}\\Software\\{1}\\{2}\\{3}", Registry.CurrentUser.ToString(), CompanyName, sAppName, sKeyName), sValueName, nDefault);
			if (value == null)
			{
				return nDefault;
			}

			return Convert.ToInt32(value);
		}

		public static uint GetProfileUInt(string sAppName, string sKeyName, string sValueName, uint nDefault)
		{
			// Only string-typed values are parsed; a DWORD, empty or non-numeric value returns
			// nDefault.
			string str = GetProfileString(sAppName, sKeyName, sValueName, string.Empty);
			if (str.Length > 0)
			{
				try
				{
					return Convert.ToUInt32(str);
				}
				catch (Exception)
				{
				}
			}

			return nDefault;
		}

		public static void WriteProfileString(string sAppName, string sKeyName, string sValueName, string sString)
		{
			// Registry.SetValue creates the key path if it does not exist; the value is written as
			// a string.
			Registry.SetValue(string.Format("{0}\\Software\\{1}\\{2}\\{3}", Registry.CurrentUser.ToString(), CompanyName, sAppName, sKeyName), sValueName, sString, RegistryValueKind.String);
		}

		public static void WriteProfileInt(string sAppName, string sKeyName, string sValueName, int nValue)
		{
			Registry.SetValue(string.Format("{0}\\Software\\{1}\\{2}\\{3}", Registry.CurrentUser.ToString(), CompanyName, sAppName, sKeyName), sValueName, nValue, RegistryValueKind.DWord);
		}

		public static string GetPrivateProfileString(string sAppName, string sKeyName, string sDefault, string sFileName)
		{
			StringBuilder sb = new StringBuilder(1024);
			// The result is capped at 1024 characters; a zero count, e.g. an empty value with an
			// empty default, returns sDefault.
			if (IniFileHandler.GetPrivateProfileString(sAppName, sKeyName, sDefault, sb, 1024, sFileName) > 0)
			{
				return sb.ToString();
			}

			return sDefault;
		}

		public static uint GetPrivateProfileInt(string sAppName, string sKeyName, uint nDefault, string sFileName)
		{
			var sb = new StringBuilder(1024);
			return IniFileHandler.GetPrivateProfileInt(sAppName, sKeyName, (int)nDefault, sFileName);
		}

		public static bool WritePrivateProfileString(string sAppName, string sKeyName, string sString, string sFileName)
		{
			// The API returns nonzero on success.
			if (IniFileHandler.WritePrivateProfileString(sAppName, sKeyName, sString, sFileName) > 0)
			{
				return true;
			}

			return false;
		}

		private class IniFileHandler
		{
			/// <summary>
			/// No CharSet is set, so strings are marshalled as ANSI and the ANSI entry points are
			/// bound.
			/// </summary>
			[DllImport("KERNEL32.DLL")]
			public static extern uint GetPrivateProfileString(
				string sAppName,
				string sKeyName,
				string sDefault,
				StringBuilder sbReturnedString,
				uint nSize,
				string sFileName);

			[DllImport("KERNEL32.DLL")]
			public static extern uint GetPrivateProfileInt(
				string sAppName,
				string sKeyName,
				int nDefault,
				string sFileName);

			[DllImport("KERNEL32.DLL")]
			public static extern uint WritePrivateProfileString(
				string sAppName,
				string sKeyName,
				string sValue,
				string sFileName);
		}
	}
}
