/*
 * Carries the client that a server accept or disconnect notice refers to.
 */
namespace IXTERIX.Net.Tcp.Events
{
    public class ServerEventArgs
    {
        public readonly TcpClient Client;

        public ServerEventArgs(TcpClient client)
        {
            this.Client = client;
        }
    }
}
