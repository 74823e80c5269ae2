/*
 * Supervisor message codes, each request followed by its reply, plus ReportVersion.
 */
namespace IXTERIX.Broadcasting.Supervisor
{
	public enum MessageCode
	{
		Unknown = 0,
		HostRequest = 1,
		Host = 2,

		EchoRequest = 10,
		Echo = 11,

		ClientSyncRequest = 20,
		ClientSync = 21,

		ReportVersion = 100
	}
}
