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
	}
}
