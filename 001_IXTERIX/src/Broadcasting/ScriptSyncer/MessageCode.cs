/*
 * Script syncer message codes: a data request and its reply.
 */
namespace IXTERIX.Broadcasting.ScriptSyncer
{
	public enum MessageCode
	{
		Unknown = 0,

		DataRequest = 1,
		Data = 2
	}
}
