/*
 * Event data for a received message, holding its client and header.
 */
namespace IXTERIX.Net.Tcp.Events
{
    public class ReceivedMessageEventArgs : ReceivedBaseEventArgs
    {
        /// <summary>
        /// Passes both arguments unchanged to the base constructor.
        /// </summary>
        public ReceivedMessageEventArgs(TcpClient client, MessageHeader header): base(client, header)
        {
        }
    }
}
