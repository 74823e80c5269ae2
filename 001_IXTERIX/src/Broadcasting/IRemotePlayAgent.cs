/*
 * Agent set up from class file info, then run by integer commands with a payload.
 */
namespace IXTERIX.Broadcasting
{
	public interface IRemotePlayAgent
	{
		void Setup(RemoteTranceObject.ClassFileInfo sender);

		void RemoteExec(int command, int value, string message, byte[] param);
	}
}
