/*
 * Defines a remoted server object that a host calls when clients connect or disconnect, and that
 * it can later release.
 */
using IXTERIX.Net.Tcp.Events;

namespace IXTERIX.Net
{
    public interface IRemotingServer : IRemoting
    {
        /// <summary>
        /// Unset the IRemotingServerHost
        /// </summary>
        void Release(IRemotingServerHost remotingHost);

        void OnClientAccept(ServerEventArgs e);

        void OnClientDisconnected(ServerEventArgs e);
    }
}
