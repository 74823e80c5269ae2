/*
 * Abstract base for the plugin's core and remoting roles, where Id, SortOrder and RemotingId all
 * return the value 800. Incoming TCP messages and binary payloads are passed to two abstract
 * OnRemoteCommand overloads that the derived class must supply. Every other kind of received event
 * (text, file, zip, error and both UDP kinds) has an empty handler, so it has no effect here.
 */
using System.Reflection;

using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using IXTERIX.Plugin;
using IXTERIX.Util;

namespace Plugin.LineOuts.DefaultSingleDevice
{
    /// <summary>
    /// プラグイン基本クラス。放送側とタッチ側で同じIdとRemotingIdを持ちます。
    /// </summary>
    public abstract class PluginBase : IPluginCore, IRemoting
    {
        /// <summary>
        /// Returned by both Id and RemotingId, so changing it moves the plugin id and the remoting
        /// channel together.
        /// </summary>
        protected const int PLUGIN_ID = 800;
        protected const int SORT_ORDER = 800;

        private AssemblyInfo _assemblyInfo;

        public PluginBase()
        {
            // GetExecutingAssembly resolves to the assembly holding this base class, which is not
            // necessarily the derived class's assembly.
            _assemblyInfo = new AssemblyInfo(Assembly.GetExecutingAssembly());
        }

        public AssemblyInfo AssemblyInfo
        {
            get { return _assemblyInfo; }
        }

        public string Icon { get; set; }

        public int Id
        {
            get { return PLUGIN_ID; }
        }

        public int SortOrder
        {
            get { return SORT_ORDER; }
        }

        public int RemotingId
        {
            get { return PLUGIN_ID; }
        }

        #region IRemoting メンバ
        /// <summary>
        /// Both overloads run on the receiving call's thread, with no dispatching done here.
        /// </summary>
        protected abstract void OnRemoteCommand(ReceivedMessageEventArgs e);
        protected abstract void OnRemoteCommand(ReceivedBinaryEventArgs e);

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            OnRemoteCommand(e);
        }

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
        {
            OnRemoteCommand(e);
        }

        public void OnReceivedText(ReceivedTextEventArgs e) { }

        public void OnReceivedFile(ReceivedFileEventArgs e) { }

        public void OnReceivedZip(ReceivedZipEventArgs e) { }

        public void OnReceivedError(ReceivedErrorEventArgs e) { }

        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e) { }

        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e) { }
        #endregion
    }
}
