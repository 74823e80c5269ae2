/*
 * A broadcast-server plugin that loads its button groups in Initialize and answers every remote
 * message or text with the same JSON of those groups. All other lifecycle and connection hooks do
 * nothing, and Close always allows closing.
 */
using System.Collections.Generic;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Plugin;

namespace Plugin.PlaySource.Buttons
{
    /// <summary>
    /// 放送サーバー側のプラグイン。ボタン情報ファイルのグループを読み込んで、そのキーを "script_title" で発行し、
    /// リモートの要求にはグループを JSON で返す。
    /// </summary>
    public class BroadcastPlugin : PluginBase, IBroadcastPlugin, IRemotingServer
    {
        /// <summary>
        /// Remains empty unless Initialize finds the buttons file.
        /// </summary>
        private readonly ScriptButtonGroupCollection _groups = new ScriptButtonGroupCollection();
        private bool _isInitialized;

        public bool IsInitialized { get { return _isInitialized; } }

        public void Release(IBroadcastPluginHost host)
        {
        }

        public void Release(IRemotingServerHost remotingHost)
        {
        }

        public void Prepare()
        {
        }

        public void Initialize()
        {
            // ファイルが無ければグループなし（キーは発行されない）
            if (System.IO.File.Exists(Constz.File.Buttons))
            {
                _groups.Load(Constz.File.Buttons);
            }
            // Set even when the file is missing, so having no groups still counts as initialised.
            _isInitialized = true;
        }

        public void Activate()
        {
        }

        public bool Close()
        {
            return true;
        }

        public bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<object> results)
        {
            // Returns false for every inter-plugin message.
            return false;
        }

        public void OnClientAccept(ServerEventArgs e)
        {
        }

        public void OnClientDisconnected(ServerEventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
            // The reply echoes the received message under RemotingId, and the content is the same
            // whatever was asked.
            e.Client.SendText(RemotingId, e.Message, _groups.ToJson());
        }

        protected override void OnRemoteCommand(ReceivedTextEventArgs e)
        {
            // Text requests get exactly the same reply as messages.
            e.Client.SendText(RemotingId, e.Message, _groups.ToJson());
        }
    }
}
