/*
 * Holds synced scripts as an ordered list of key/script pairs and answers lookups on it while
 * holding a lock on the list itself. Incoming TCP message and text events are routed to the
 * abstract OnRemoteCommand overloads that each derived side implements. Binary, file, zip, error
 * and UDP events are ignored. Every instance reports remoting id 14.
 */
using System.Collections.Generic;
using System.Linq;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Net.Udp.Events;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting.ScriptSyncer
{
    /// <summary>
    /// スクリプト同期のサーバー・クライアント共通部分：キーとスクリプトの組を保持し、遠隔メッセージを振り分けます。
    /// </summary>
    public abstract class ScriptSyncerCore : IRemoting
    {
        private const int Id = 14;

        /// <summary>
        /// A list rather than a dictionary, so duplicate keys can exist and lookups return the
        /// first match in list order. Derived classes lock on this same object when replacing its
        /// contents.
        /// </summary>
        protected List<KeyValuePair<string, Script>> _scripts = new List<KeyValuePair<string, Script>>();

        protected abstract void OnRemoteCommand(ReceivedTextEventArgs e);

        protected abstract void OnRemoteCommand(ReceivedMessageEventArgs e);

        public int RemotingId
        {
            get { return Id; }
        }

        public bool ContainsKey(string key)
        {
            lock (_scripts)
            {
                return _scripts.Any(kvp => kvp.Key == key);
            }
        }

        /// <summary>
        /// キーのスクリプト。無ければnullです。
        /// </summary>
        public Script Get(string key)
        {
            lock (_scripts)
            {
                // When nothing matches, FirstOrDefault gives a default pair whose Value is null,
                // which is how a missing key yields null.
                return _scripts.FirstOrDefault(kvp => kvp.Key == key).Value;
            }
        }

        public List<Script> GetList()
        {
            lock (_scripts)
            {
                // Returns a new list, so callers can enumerate it after the lock is released even
                // while the contents are being replaced.
                return _scripts.Select(kvp => kvp.Value).ToList();
            }
        }

        public void OnReceivedMessage(ReceivedMessageEventArgs e)
        {
            OnRemoteCommand(e);
        }

        public void OnReceivedText(ReceivedTextEventArgs e)
        {
            OnRemoteCommand(e);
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

        public void OnUdpReceivedMessage(UdpReceivedMessageEventArgs e)
        {
        }

        public void OnUdpReceivedBinary(UdpReceivedBinaryEventArgs e)
        {
        }
    }
}
