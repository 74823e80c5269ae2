using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXTERIX.Events;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;

namespace IXTERIX.Broadcasting.SoundCache
{
    /// <summary>
    /// 音声フォルダにある音声ファイルの一覧を保持し、要求したクライアントに返します。一覧は毎分作り直します。
    /// </summary>
    public class SoundCacheServer : IRemotingServer, IClockSupport
    {
        private const int Id = 15;
        private IRemotingServerHost _host;
        private string[] _files;

        /// <summary>音声ファイルを探すフォルダ</summary>
        public string[] SoundFolders { get; set; }

        /// <summary>音声ファイルの拡張子</summary>
        public string[] SoundFileExtentions { get; set; }

        public int RemotingId
        {
            get { return Id; }
        }

        public bool Allways
        {
            get { return false; }
        }

        /// <summary>
        /// 各フォルダ以下の音声ファイル（フォルダからの相対パス）
        /// </summary>
        public string[] GetFiles()
        {
            if (_files == null)
            {
                Refresh();
            }
            return _files;
        }

        private void Refresh()
        {
            var files = new List<string>();
            foreach (var folder in (SoundFolders ?? new string[0]).Where(Directory.Exists))
            {
                var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                files.AddRange(Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                    .Where(f => (SoundFileExtentions ?? new string[0]).Contains(Path.GetExtension(f).ToLower()))
                    .Select(f => f.Substring(root.Length)));
            }
            _files = files.ToArray();
        }

        public void ClockTick(object sender, TickEventArgs e)
        {
            if (e.IsMinuteChnaged)
            {
                Refresh();
            }
        }

        public void Release(IRemotingServerHost remotingHost)
        {
            _host = remotingHost;
        }

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            if ((MessageCode)e.Message == MessageCode.DataRequest)
            {
                e.Client.SendText(Id, (int)MessageCode.Data, GetFiles());
            }
        }

        public void OnClientAccept(ServerEventArgs e)
        {
        }

        public void OnClientDisconnected(ServerEventArgs e)
        {
        }

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
        {
        }

        public void OnReceivedText(ReceivedTextEventArgs e)
        {
        }

        public void OnReceivedFile(ReceivedFileEventArgs e)
        {
        }

        public void OnReceivedZip(ReceivedZipEventArgs e)
        {
        }

        public void OnReceivedError(ReceivedErrorEventArgs e)
        {
        }

        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e)
        {
        }

        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e)
        {
        }
    }
}
