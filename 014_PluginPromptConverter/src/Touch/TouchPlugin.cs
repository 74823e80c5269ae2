/*
 * Offers a PromptConverter to a touch plugin host. The constructor creates one instance, and
 * RegisterRequest adds it to the supplied registry. The host given to Release is stored, while
 * Initialize, inter-plugin messages and both remote-command overloads do nothing.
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

using IXTERIX.Common;
using IXTERIX.Scripting;
using IXTERIX.Broadcasting;

namespace Plugin.PromptConverter.Touch
{
    public class TouchPlugin : PluginBase, ITouchPlugin, IPromptConverterSupport
    {
        private ITouchPluginHost _host;
        private PromptConverter _converter;
        public TouchPlugin()
        {
            _converter = new PromptConverter();
        }
        /// <summary>
        /// Does not touch the converter; the converter's own Initialize is not called here.
        /// </summary>
        public void Initialize()
        {
        }

        public bool OnInterPluginMessageRecieved(ITouchPlugin sender, int message, object data, List<object> results)
        {
            return false;
        }

        public void RegisterRequest(
            List<IPromptConverter> registry)
        {
            registry.Add(_converter);
        }


        public void Release(ITouchPluginHost host)
        {
            this._host = host;
        }
        protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
        }
    }
}
