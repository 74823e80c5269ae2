/*
 * Abstract base that registers the plugin with the host under a fixed id and sort order and
 * receives remoting traffic. Of the incoming events, only TCP message and text events are passed
 * on, each to its own abstract OnRemoteCommand overload that a subclass implements; binary, error,
 * file, zip and UDP events are ignored. Version information is read once, in the constructor.
 */
using System.Reflection;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Util;

namespace Plugin.PlaySource.Buttons
{
    public abstract class PluginBase : IXTERIX.Plugin.IPluginCore, IXTERIX.Net.IRemoting
    {
        /// <summary>
        /// Returned both as the plugin Id and as the RemotingId, so the two values always match.
        /// </summary>
        protected const int PLUGIN_ID = 1001;
        protected const int SORT_ORDER = 1001;

        //バージョン情報
        private AssemblyInfo _assemblyInfo = null;


        //--------------------------------------------------
        //■メソッド
        //--------------------------------------------------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PluginBase()
        {
            // GetExecutingAssembly refers to the assembly holding this code, so a subclass
            // compiled elsewhere still reports this assembly's version.
            _assemblyInfo = new AssemblyInfo(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// バージョン情報。
        /// </summary>
        public AssemblyInfo AssemblyInfo
        {
            get { return _assemblyInfo; }
        }

        #region IPluginCore メンバー
        public string Icon { get; set; }

        /// <summary>
        /// プラグインの識別子。
        /// </summary>
        public int Id
        {
            get
            {
                return PLUGIN_ID;
            }
        }

        /// <summary>
        /// プラグインの並び順。
        /// </summary>
        public int SortOrder
        {
            get { return SORT_ORDER; }
        }
        #endregion

        #region IRemoting メンバー
        public int RemotingId
        {
            get
            {
                return PLUGIN_ID;
            }
        }

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
        {
        }

        public void OnReceivedError(ReceivedErrorEventArgs e)
        {
        }

        public void OnReceivedFile(ReceivedFileEventArgs e)
        {
        }

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            // Message and text events go to separate overloads, so a subclass must handle both
            // payload kinds; leaving either overload empty drops that kind of command.
            OnRemoteCommand(e);
        }

        public void OnReceivedText(ReceivedTextEventArgs e)
        {
            OnRemoteCommand(e);
        }

        public void OnReceivedZip(ReceivedZipEventArgs e)
        {
        }

        public void OnUdpReceivedBinary(IXTERIX.Net.Udp.Events.UdpReceivedBinaryEventArgs e)
        {
        }

        public void OnUdpReceivedMessage(IXTERIX.Net.Udp.Events.UdpReceivedMessageEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// 再生制御コマンド
        /// </summary>
        /// <param name="e">TCP受信用イベントデータ</param>
        protected abstract void OnRemoteCommand(ReceivedMessageEventArgs e);

        /// <summary>
        /// 再生制御コマンド（文字列）
        /// </summary>
        /// <param name="e">TCP受信用イベントデータ</param>
        protected abstract void OnRemoteCommand(ReceivedTextEventArgs e);

    }
}
