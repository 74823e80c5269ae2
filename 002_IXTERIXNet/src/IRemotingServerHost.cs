/*
 * Declares the broadcasting side of a server host. It holds its registered IRemotingServer objects
 * and its connected TcpClient instances. Its ToAll methods mirror the client host's send calls but
 * return void. The UDP sends take an explicit IPEndPoint for the receiver.
 */
using System.Collections.Generic;
using System.Net;
using Ionic.Zlib;
using IXTERIX.Exceptions;
using IXTERIX.Net.Tcp;

namespace IXTERIX.Net
{
    public interface IRemotingServerHost
    {
        bool SupportCompression { get; set; }
        bool SupportEncryption { get; set; }
        /// <summary>
        /// Servers has only a getter, so callers change the list's contents rather than replace the
        /// list.
        /// </summary>
        List<IRemotingServer> Servers { get; }
        /// <summary>
        /// SynchronizedCollection locks each single operation, but enumerating it while clients are
        /// added or removed still needs its SyncRoot lock.
        /// </summary>
        SynchronizedCollection<TcpClient> TcpClients { get; }

        void SendMessageToAll(IRemoting sender, int message);
        void SendBinaryToAll(IRemoting sender, int message, byte[] data);
        void SendBinaryToAll(IRemoting sender, int message, byte[] data, bool compress);
        void SendTextToAll(IRemoting sender, int message, string text);
        void SendTextToAll(IRemoting sender, int message, string[] texts);
        void SendFileToAll(IRemoting sender, int message, string fileInfo, string file);
        void SendFileToAll(IRemoting sender, int message, string fileInfo, byte[] data, bool canCompress);
        void SendZipToAll(IRemoting sender, int message, string fileInfo, string folder);
        void SendZipToAll(IRemoting sender, int message, string fileInfo, string folder, CompressionLevel compressionLevel);
        void SendZipToAll(IRemoting sender, int message, string fileInfo, string root, List<string> fileList);
        void SendZipToAll(IRemoting sender, int message, string fileInfo, string root, List<string> fileList, CompressionLevel compressionLevel);
        void SendErrorToAll(IRemoting sender, int message, string errorPrefix, BaseException ex);
        void UdpSendMessage(IRemoting sender, IPEndPoint remoteEndPoint, int message);
        void UdpSendBinary(IRemoting sender, IPEndPoint remoteEndPoint, int message, byte[] data);
    }
}
