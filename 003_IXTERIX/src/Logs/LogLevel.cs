namespace IXTERIX.Logs
{
	/// <summary>
	/// Lower values are more severe, from 1 for Critical to 6 for Debug.
	/// </summary>
	public enum LogLevel
	{
	   Critical = 1,
	   Error = 2,
	   Warning = 3,
	   Information = 4,
	   InformationSub = 5,
	   Debug = 6,
	   // Names used by other versions of the callers, as aliases of the nearest level.
	   Fatal = Critical,
	   Alert = Critical,
	   ERROR = Error,
	   ERR = Error,
	   Warn = Warning,
	   WARN = Warning,
	   Minor = Warning,
	   Info = Information,
	   Message = Information,
	}
}
