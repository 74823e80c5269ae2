/*
 * Base for the plugin's host-facing object. It reports the fixed id 1002 as Id, SortOrder and
 * RemotingId, and exposes AssemblyInfo for the assembly that contains it. Remote message and
 * binary receipts are passed to the abstract OnRemoteCommand overloads that a subclass must
 * supply. Text, file, zip, error and UDP events are accepted and ignored.
 */
using System.Reflection;
using System.Resources;

using IXTERIX;
using IXTERIX.Util;
using IXTERIX.Plugin;
using IXTERIX.Net;
using IXTERIX.Net.Tcp;
using IXTERIX.Exceptions;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using IXTERIX.Logs;
using IXTERIX.Common;

namespace Plugin.SchedulePlay.AimDefault
{
    public abstract class PluginBase : IPluginCore, IRemoting
    {
        protected const int PLUGIN_ID = 1002;
        protected const int SORT_ORDER = 1002;

        private AssemblyInfo _assemblyInfo;

        public PluginBase()
        {
            // GetExecutingAssembly returns the assembly that holds this code, and it is captured
            // once for each instance.
            _assemblyInfo = new AssemblyInfo(Assembly.GetExecutingAssembly());
        }

        public AssemblyInfo AssemblyInfo
        {
            get { return _assemblyInfo; }
        }

        public string Icon
        {
            get;
            set;
        }

        public int Id
        {
            get
            {
                return PLUGIN_ID;
            }
        }

        public int SortOrder
        {
            get
            {
                return SORT_ORDER;
            }
        }
        public int RemotingId
        {
            get
            {
                return PLUGIN_ID;
            }
        }

        #region 서버원격 수신 이벤트 핸들러
        protected abstract void OnRemoteCommand(ReceivedMessageEventArgs e);

        /// <summary>
        /// Message and binary receipts both go to the subclass through the matching OnRemoteCommand
        /// overload.
        /// </summary>
        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            this.OnRemoteCommand(e);
        }
        protected abstract void OnRemoteCommand(ReceivedBinaryEventArgs e);

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
        {
            this.OnRemoteCommand(e);
        }
        public void OnReceivedText(ReceivedTextEventArgs e) { }

        public void OnReceivedFile(ReceivedFileEventArgs e) { }

        public void OnReceivedZip(ReceivedZipEventArgs e) { }

        public void OnReceivedError(ReceivedErrorEventArgs e) { }
        #endregion

        #region UDP 통신 이벤트 핸들러
        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e) { }

        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e) { }
        #endregion
    }
}
