/*
 * Keeps the server-side script set, loads it from an XML file or string, and publishes the full
 * set as JSON to remote clients. Every registration goes through OnScriptChanged, which raises
 * ScriptChanged and then broadcasts to all clients. While IsSuspendChanged is on, a change is only
 * flagged, and it fires once about 100 ms after suspension is turned off. A client can also ask
 * for the set with DataRequest and gets the reply alone. Release supplies the remoting host and
 * must run before any unsuspended change, since broadcasting uses that host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting.ScriptSyncer
{
    public class ScriptSyncerServer : ScriptSyncerCore, IRemotingServer, IScriptSourceServer
    {
        private IRemotingServerHost _remoteHost;

        public event EventHandler ScriptChanged;

        private bool _isSuspendChanged;
        private bool _hasChanged = false;

        public bool IsSuspendChanged
        { 
            get { return _isSuspendChanged; }
            set
            {
                _isSuspendChanged = value;
                // Several changes made while suspended collapse into one delayed notification; if
                // suspension is turned on again before the delay ends, OnScriptChanged only sets
                // the flag again.
                if(!_isSuspendChanged && _hasChanged)
                {
                    // 遅延発火
                    Task.Delay(100).ContinueWith(t =>
                    {
                        // The continuation runs after the delay, so handlers and the broadcast may
                        // run on a different thread from the caller that cleared the flag.
                        OnScriptChanged();
                    });
                }
            }
        }

        public void Load(string file, Action<List<Script>> callback)
        {
            // A missing file is ignored and the callback is not invoked.
            if (System.IO.File.Exists(file))
            {
                LoadXml(System.IO.File.ReadAllText(file, Encoding.UTF8), callback);
            }
        }

        public void LoadXml(string xml, Action<List<Script>> callback)
        {
            // Empty input returns without registering, raising a change or calling the callback;
            // malformed XML makes XElement.Parse throw.
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            // Takes script elements under a scripts child of the root, keeping only those whose
            // key attribute is non-empty; a missing attribute converts to an empty string and is
            // dropped as well.
            var elms = XElement.Parse(xml).XPathSelectElements("scripts/script[string(@key)]");
            var scripts = new List<Script>();

            foreach (var e in elms)
            {
                scripts.Add(new Script(e));
            }

            Register(scripts);
            callback?.Invoke(scripts);
        }

        public void Register(Script script)
        {
            // Replacing by key moves the script to the end of the list, which is the order
            // PackJson sends.
            _scripts.RemoveAll(kvp => kvp.Key == script.Key);
            _scripts.Add(new KeyValuePair<string, Script>(script.Key, script));
            OnScriptChanged();
        }

        public void Register(List<Script> scripts)
        {
            // All old entries are removed first, then all new ones added. A duplicate key inside
            // the batch keeps only its last script, because each add replaces the same key.
            foreach (var script in scripts)
            {
                _scripts.RemoveAll(kvp => kvp.Key == script.Key);
            }

            foreach (var script in scripts)
            {
                _scripts.RemoveAll(kvp => kvp.Key == script.Key);
                _scripts.Add(new KeyValuePair<string, Script>(script.Key, script));
            }

            OnScriptChanged();
        }

        private void OnScriptChanged()
        {
            if (_isSuspendChanged)
            {
                _hasChanged = true;
                return;
            }

            _hasChanged = false;
            ScriptChanged?.Invoke(this, EventArgs.Empty);
            // The broadcast carries the whole set, not just the changed script.
            _remoteHost.SendTextToAll(this, (int)MessageCode.Data, PackJson());
        }

        private string PackJson()
        {
            var scripts = _scripts.Select(kvp => kvp.Value).ToList();
            // Objects get type names in the JSON so receivers can rebuild concrete types, and null
            // members are left out.
            var settings = new Newtonsoft.Json.JsonSerializerSettings
            {
                TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects,
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            };

            return Newtonsoft.Json.JsonConvert.SerializeObject(scripts, settings);
        }

        /// <summary>
        /// Nothing is sent on accept; a new client gets the set by sending DataRequest or with the
        /// next broadcast.
        /// </summary>
        public void OnClientAccept(ServerEventArgs e)
        {
        }

        public void OnClientDisconnected(ServerEventArgs e)
        {
        }

        public void Release(IRemotingServerHost remotingHost)
        {
            _remoteHost = remotingHost;
        }

        protected override void OnRemoteCommand(ReceivedTextEventArgs e)
        {
            /* do nothing */
        }

        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
            // DataRequest asks for the full script list; the reply goes only to the requesting
            // client, tagged with the same Data code used for broadcasts.
            if (e.Message == (int)MessageCode.DataRequest)
            {
                e.Client.SendText(RemotingId, (int)MessageCode.Data, PackJson());
            }
        }


    }
}
