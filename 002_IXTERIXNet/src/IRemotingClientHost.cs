/*
 * Declares the sending side that a host offers to an IRemoting sender. Each call names the sender
 * and an int message code, and most add a payload: binary, text, a file, a zip archive or an
 * error. The Send methods return bool, while the Udp-prefixed ones return void. SupportCompression
 * and SupportEncryption are settable switches on the host itself.
 */
using System.Collections.Generic;
using Ionic.Zlib;
using IXTERIX.Exceptions;

namespace IXTERIX.Net
{
    public interface IRemotingClientHost
    {
        bool SupportCompression { get; set; }
        bool SupportEncryption { get; set; }
        bool SendMessage(IRemoting sender, int message);
        bool SendBinary(IRemoting sender, int message, byte[] data);
        bool SendBinary(IRemoting sender, int message, byte[] data, bool compress);
        bool SendText(IRemoting sender, int message, string text);
        bool SendText(IRemoting sender, int message, string[] texts);
        bool SendFile(IRemoting sender, int message, string fileInfo, string file);
        bool SendFile(IRemoting sender, int message, string fileInfo, byte[] data, bool canCompress);
        bool SendZip(IRemoting sender, int message, string fileInfo, string folder);
        /// <summary>
        /// Overloads that take a CompressionLevel use the Ionic.Zlib enumeration; the overloads
        /// without it leave the level to the implementation.
        /// </summary>
        bool SendZip(IRemoting sender, int message, string fileInfo, string folder, CompressionLevel compressionLevel);
        bool SendZip(IRemoting sender, int message, string fileInfo, string root, List<string> fileList);
        bool SendZip(IRemoting sender, int message, string fileInfo, string root, List<string> fileList, CompressionLevel compressionLevel);
        bool SendError(IRemoting sender, int message, string errorPrefix, BaseException ex);
        void UdpSendMessage(IRemoting sender, int message);
        void UdpSendBinary(IRemoting sender, int message, byte[] data);
    }
}
