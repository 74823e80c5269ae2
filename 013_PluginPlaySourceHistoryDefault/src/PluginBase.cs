/*
 * Abstract base whose Id, SortOrder and RemotingId all return 1003. Only received text reaches the
 * derived class, through the abstract OnRemoteCommand. The handlers for messages, binary, files,
 * zips, errors and both UDP kinds are empty, so those inputs have no effect.
 */
using System.Reflection;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Util;

namespace Plugin.PlaySource.History.Default
{
    /// <summary>
    /// プラグイン基本クラス。Id と RemotingId は同じ値で、受信したテキストだけを派生クラスに渡す。
    /// </summary>
    public abstract class PluginBase : IXTERIX.Plugin.IPluginCore, IXTERIX.Net.IRemoting
    {
        /// <summary>
        /// Shared by Id and RemotingId, so the two always match.
        /// </summary>
        protected const int PLUGIN_ID = 1003;
        protected const int SORT_ORDER = 1003;

        private AssemblyInfo _assemblyInfo;

        public PluginBase()
        {
            // Resolves to this base class's own assembly.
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

        public void OnReceivedText(ReceivedTextEventArgs e)
        {
            // The call runs on the receiving thread, and exceptions from the derived class are not
            // caught here.
            OnRemoteCommand(e);
        }

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
        }

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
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

        public void OnUdpReceivedMessage(IXTERIX.Net.Udp.Events.UdpReceivedMessageEventArgs e)
        {
        }

        public void OnUdpReceivedBinary(IXTERIX.Net.Udp.Events.UdpReceivedBinaryEventArgs e)
        {
        }

        /// <summary>
        /// リモートコマンド（文字列）
        /// </summary>
        protected abstract void OnRemoteCommand(ReceivedTextEventArgs e);
    }
}
