/*
 * Supplies the shared plumbing for the plugin classes: an AssemblyInfo built from this assembly at
 * construction, fixed values for plugin id, sort order and remoting id, and the IRemoting receive
 * callbacks. Only message and binary receipts are routed, each to an abstract OnRemoteCommand
 * overload that subclasses implement. The text, file, zip, error and UDP callbacks are empty.
 */
using System;
using System.Reflection;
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

namespace Plugin.PromptConverter
{
    /// <summary>
    /// プラグイン基本クラス。
    /// </summary>
    public abstract class PluginBase : IPluginCore, IRemoting
    {
        #region IRemoting メンバ

        /// <summary>
        /// Returned by both Id and RemotingId, so changing it changes both identifiers.
        /// </summary>
        protected const int PLUGIN_ID = 700;
        protected const int SORT_ORDER = 700;
        private AssemblyInfo _assemblyInfo;

        public AssemblyInfo AssemblyInfo
        {
            get { return _assemblyInfo; }
        }

        public String Icon
        {
            get;
            set;
        }
        #endregion

        public PluginBase()
        {
            _assemblyInfo = new AssemblyInfo(Assembly.GetExecutingAssembly());
        }

        #region IRemoting メンバ

        /// <summary>
        /// Called by OnReceivedMessage and OnReceivedBinary with the same event arguments; an
        /// override that does nothing discards the command.
        /// </summary>
        abstract protected void OnRemoteCommand(ReceivedMessageEventArgs e);
        abstract protected void OnRemoteCommand(ReceivedBinaryEventArgs e);
        #endregion

        #region IRemoting メンバ

        public int Id
        {
            get { return PLUGIN_ID; }
        }

        public int SortOrder
        {
            get { return SORT_ORDER; }
        }

        #endregion

        #region IRemoting メンバ


        public int RemotingId
        {
            get { return PLUGIN_ID; }
        }

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            OnRemoteCommand(e);
        }

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
        {
            OnRemoteCommand(e);
        }

        #endregion 

        #region IRemoting メンバ (他、不要)

        /// <summary>
        /// Left empty: these receipt types are accepted and ignored.
        /// </summary>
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


        #endregion
    }
}    
