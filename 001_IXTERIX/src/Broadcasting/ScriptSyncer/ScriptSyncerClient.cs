/*
 * Keeps a local copy of the script set a server sends. When the connection opens it asks for the
 * data. Each Data text message then replaces the whole contents of the shared _scripts list, after
 * which ScriptChanged fires. Release must be called before OnConnected, because the request goes
 * through the stored host.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting.ScriptSyncer
{
    /// <summary>
    /// サーバーのスクリプト一式を受け取って保持します。接続すると一式を要求し、以後はサーバーが変更のたびに送る一式で置き換えます。
    /// </summary>
    public class ScriptSyncerClient : ScriptSyncerCore, IRemotingClient, IScriptSource
    {
        private IRemotingClientHost _host;

        public event EventHandler ScriptChanged;

        public void Release(IRemotingClientHost remotingHost)
        {
            _host = remotingHost;
        }

        public void OnConnected(EventArgs e)
        {
            _host.SendMessage(this, (int)MessageCode.DataRequest);
        }

        public void OnDisconnected(EventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedTextEventArgs e)
        {
            // Other message codes and empty payloads are ignored. Only the first text is read, as
            // the JSON list.
            if (e.Message != (int)MessageCode.Data || e.Texts == null || e.Texts.Length == 0)
            {
                return;
            }
            // Object type names in the JSON let each node that the text marks with a type come
            // back as that type.
            var settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects
            };
            var scripts = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Script>>(e.Texts[0], settings);
            // Clearing and refilling under the list's own lock keeps ContainsKey, Get and GetList
            // from seeing a half-built list. The event is raised only after the lock is released.
            lock (_scripts)
            {
                _scripts.Clear();
                foreach (var script in scripts)
                {
                    _scripts.Add(new KeyValuePair<string, Script>(script.Key, script));
                }
            }
            ScriptChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
        }
    }
}
