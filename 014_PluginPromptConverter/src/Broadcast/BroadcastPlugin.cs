/*
 * Exposes one PromptConverter to a broadcast host. The constructor creates it, and RegisterRequest
 * adds that same instance to the caller's registry. The host objects passed to the two Release
 * overloads are stored but not used by the members here. The lifecycle and remote-command
 * callbacks do nothing, except that Initialize sets the flag read by IsInitialized.
 */
using System.Collections.Generic;
using System.Web;
using System.Resources;

using IXTERIX.Net;
using IXTERIX.Net.Tcp;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp;
using IXTERIX.Net.Udp.Events;

using IXTERIX.Plugin;
using IXTERIX.Util;
using System.Security;
using System.Windows.Threading;

using IXTERIX.Broadcasting;
using IXTERIX.Scripting;
using IXTERIX.Common;

namespace Plugin.PromptConverter.Broadcast
{
    public class BroadcastPlugin : PluginBase, IBroadcastPlugin, IPromptConverterSupport
    {
        IBroadcastPluginHost host;
        IRemotingServerHost _remoteHost;
	    public void Release(IBroadcastPluginHost host) 
        {
            this.host = host;
		}
        
        private bool _isInitialized;
        public bool IsInitialized { get { return _isInitialized; } }

        PromptConverter _converter;
        public BroadcastPlugin() 
        {
            _converter = new PromptConverter();
        }
        public void RegisterRequest(
            List<IPromptConverter> registry)
        {
            registry.Add(_converter);
        }

        public void Prepare()
        {
        }
        public void Initialize()
        {
            // Only this plugin's flag is set; the converter's own Initialize, which loads the
            // dictionary, is not called here.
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
            // False: no inter-plugin message is handled by this plugin.
            return false;
        }

        public void Release(IRemotingServerHost remotingHost)
        {
            _remoteHost = remotingHost;
        }

        public void OnClientAccept(ServerEventArgs e)
        {
        }
        
        public void OnClientDisconnected(ServerEventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
        {
        }
    }
}
