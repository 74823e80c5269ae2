/*
 * Constant file and folder names used as file keys: settings files, the image library, categories,
 * the splash image, the theme archive and the plugin folder.
 */
using Newtonsoft.Json;
using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace IXTERIX.Broadcasting.FileLoader
{
	public static class FileKey
	{
		public const string Root = @"";
		public const string Plugin = "Plugins";
		public const string ImageLib = @"ImageLib.xml";
		public const string Categories = @"Categories.xml";
		public const string Setting = @"AIM.TouchUi.setting";
		public const string ScheduleSetting = @"AIM.ScheduleApp.setting";
		public const string Splash = @"Splash.Transparent.png";
		public const string ResourceDictionary = @"Themes.zip";
	}
}
