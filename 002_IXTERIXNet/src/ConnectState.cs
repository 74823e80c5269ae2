/*
 * Connection lifecycle states, stored in one byte: disconnected, connecting, connected.
 */
namespace IXTERIX.Net
{
    public enum ConnectState : byte
    {
        Disconnected,
        Connecting,
        Connected
    }
}
