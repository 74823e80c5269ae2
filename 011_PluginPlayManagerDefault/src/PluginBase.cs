/*
 * Supplies the shared plugin identity and TCP reception plumbing for play-manager plugins. Id and
 * RemotingId both return 500, the same number used as SortOrder, and AssemblyInfo is built once at
 * construction. Incoming TCP messages, binaries and texts are each forwarded to an abstract
 * OnRemoteCommand overload that a subclass must implement. File, zip, error and UDP receipts are
 * accepted and dropped.
 */
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using IXTERIX.Plugin;
using IXTERIX.Util;
using System.Reflection;

namespace Plugin.PlayManager.Default
{
    /// <summary>
    /// プラグイン情報
    /// </summary>
    public abstract class PluginBase : IPluginCore, IRemoting
    {
        #region 定数

        /// <summary>
        /// プラグインID
        /// </summary>
        protected const int PLUGIN_ID = 500;
        /// <summary>
        /// 表示順
        /// </summary>
        protected const int SORT_ORDER = 500;

        #endregion

        #region メンバー変数

        /// <summary>
        /// アセンブリ情報
        /// </summary>
        private AssemblyInfo _assemblyInfo;

        #endregion

        #region プロパティ

        /// <summary>
        /// アセンブリ情報
        /// </summary>
        public AssemblyInfo AssemblyInfo { get { return _assemblyInfo; } }

        /// <summary>
        /// アイコンパス
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// プラグインID
        /// </summary>
        public int Id { get { return PLUGIN_ID; } }
        /// <summary>
        /// 表示順
        /// </summary>
        public int SortOrder { get { return SORT_ORDER; } }
        /// <summary>
        /// リモーティングID
        /// </summary>
        public int RemotingId { get { return PLUGIN_ID; } }

        #endregion
        
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PluginBase()
        {
            // GetExecutingAssembly returns the assembly holding this base class's code, so a
            // subclass built in another assembly would still report this one's information.
            _assemblyInfo = new AssemblyInfo(Assembly.GetExecutingAssembly());
        }

        #endregion

        #region メソッド

        #region Publicメソッド

        #region リモーティング受信メソッド

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            // Overload resolution on the argument's static type picks the ReceivedMessageEventArgs
            // overload; the binary and text handlers below forward the same way to their own
            // overloads.
            OnRemoteCommand(e);
        }

        public void OnReceivedBinary(ReceivedBinaryEventArgs e)
        {
            OnRemoteCommand(e);
        }

        public void OnReceivedText(ReceivedTextEventArgs e)
        {
            OnRemoteCommand(e);
        }

        /// <summary>
        /// These handlers are empty and not virtual, so subclasses cannot override them, and file,
        /// zip, error and UDP traffic ends here.
        /// </summary>
        public void OnReceivedFile(ReceivedFileEventArgs e) { }
        public void OnReceivedZip(ReceivedZipEventArgs e) { }
        public void OnReceivedError(ReceivedErrorEventArgs e) { }
        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e) { }
        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e) { }

        #endregion

        #endregion

        #region Protectedメソッド

        /// <summary>
        /// 共通Tcpコマンド受取処理
        /// (継承先での実装となるためモック)
        /// </summary>
        /// <param name="e">イベント引き渡し用引数</param>
        protected abstract void OnRemoteCommand(ReceivedMessageEventArgs e);
        /// <summary>
        /// 共通Tcpコマンド受取処理
        /// (継承先での実装となるためモック)
        /// </summary>
        /// <param name="e">イベント引き渡し用引数</param>
        protected abstract void OnRemoteCommand(ReceivedBinaryEventArgs e);
        /// <summary>
        /// 共通Tcpコマンド受取処理
        /// (継承先での実装となるためモック)
        /// </summary>
        /// <param name="e">イベント引き渡し用引数</param>
        protected abstract void OnRemoteCommand(ReceivedTextEventArgs e);

        #endregion

        #endregion
    }
}
