/*
 * Lets broadcast plugins reach host services through one object. XAML parts, UI registration and
 * inter-plugin messaging go to delegates passed to the constructor. Play-state queries go to a
 * play manager server that is attached later through RegisterPlayManager. Until then, GetCurrent
 * and GetNowPlaying return null, GetNowPlayingLineIndexes returns an empty array and IsNowPlaying
 * returns false. The server's three events are relayed through this proxy's own events with the
 * original sender and arguments, so plugins subscribe here but see the server as sender.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace IXTERIX.Broadcasting.Proxies
{
    public class BroadcastPluginHostProxy : IXTERIX.Plugin.IBroadcastPluginHost
    {
        private Func<IXTERIX.Broadcasting.Library.Base.XamlParts> _funcGetXamlParts;
        private Action<IXTERIX.Plugin.IBroadcastPlugin, ContentControl[]> _actRegisterUi;
        private Func<IXTERIX.Plugin.IBroadcastPlugin, int, int, object, List<object>, bool> _funcSendInterPluginMessage;
        private Func<int,ScriptPlayInfo[]> _funcGetCurrentScriptPlayInfo;
        private Func<int,ScriptPlayInfo[]> _funcGetNowPlayingScriptPlayInfo;
        private Func<int[]> _funcGetNowPlayingLineIndexes;
        private Func<int,bool> _funcIsNowPlaying;

        public event EventHandler<IXTERIX.Events.NowPlayingEventArgs> NowPlayingChanged;
        public event EventHandler<IXTERIX.Events.NowPlayingEventArgs> NowPlayScriptChanged;
        public event EventHandler<ScriptPlayEventArgs> ScriptPlaySessionEnd;

        /// <summary>
        /// Any of the three delegates may be null; each member that uses one checks it and falls
        /// back to doing nothing, null or false.
        /// </summary>
        public BroadcastPluginHostProxy(Func<IXTERIX.Broadcasting.Library.Base.XamlParts> funcGetXamlParts, Action<IXTERIX.Plugin.IBroadcastPlugin, ContentControl[]> atcRegisterUi, Func<IXTERIX.Plugin.IBroadcastPlugin, int, int, object, List<object>, bool> funcSendInterPluginMessage)
        {
            _funcGetXamlParts = funcGetXamlParts;
            _actRegisterUi = atcRegisterUi;
            _funcSendInterPluginMessage = funcSendInterPluginMessage;
        }

        public void RegisterUi(IXTERIX.Plugin.IBroadcastPlugin plugin, ContentControl[] controls)
        {
            // When no registration delegate was given, the call does nothing and the controls are
            // registered nowhere.
            _actRegisterUi?.Invoke(plugin, controls);
        }

        /// <summary>
        /// Binds the four query fields to this server instance's methods and subscribes to its
        /// events. Each call adds another subscription, so passing the same server twice relays
        /// every event twice. The handlers also give the server a reference to this proxy.
        /// </summary>
        public void RegisterPlayManager(IPlayManagerServer playManagerServer)
        {
            _funcGetCurrentScriptPlayInfo = playManagerServer.GetCurrent;
            _funcGetNowPlayingScriptPlayInfo = playManagerServer.GetNowPlaying;
            _funcGetNowPlayingLineIndexes = playManagerServer.GetNowPlayingLineIndexes;
            _funcIsNowPlaying = playManagerServer.IsNowPlaying;

            playManagerServer.NowPlayingChanged += PlayManagerServer_NowPlayingChanged;
            playManagerServer.NowPlayScriptChanged += PlayManagerServer_NowPlayScriptChanged;
            playManagerServer.ScriptPlaySessionEnd += PlayManagerServer_ScriptPlaySessionEnd;

        }


        private void PlayManagerServer_NowPlayScriptChanged(object sender, IXTERIX.Events.NowPlayingEventArgs e)
        {
            // Forwarded with the server as sender rather than this proxy, and only when some
            // plugin has subscribed.
            NowPlayScriptChanged?.Invoke(sender, e);
        }

        private void PlayManagerServer_NowPlayingChanged(object sender, IXTERIX.Events.NowPlayingEventArgs e)
        {
            NowPlayingChanged?.Invoke(sender, e);
        }

        private void PlayManagerServer_ScriptPlaySessionEnd(object sender, ScriptPlayEventArgs e)
        {
            ScriptPlaySessionEnd?.Invoke(sender, e);
        }

        public Library.Base.XamlParts XamlParts
        {
            get
            {
                if (_funcGetXamlParts != null)
                {
                    // Evaluated on each read of the property and not cached here; without a
                    // delegate the property is null.
                    return _funcGetXamlParts.Invoke();
                }
                else
                {
                    return null;
                }
            }
        }

        public ScriptPlayInfo[] GetCurrent(int lineIndex)
        {
            if (_funcGetCurrentScriptPlayInfo != null)
            {
                return _funcGetCurrentScriptPlayInfo(lineIndex);
            }else
            {
                return null;
            }
        }

        public ScriptPlayInfo[] GetNowPlaying(int lineIndex)
        {
            if (_funcGetNowPlayingScriptPlayInfo != null)
            {
                return _funcGetNowPlayingScriptPlayInfo(lineIndex);
            }
            else
            {
                return null;
            }
        }

        public int[] GetNowPlayingLineIndexes()
        {
            if (_funcGetNowPlayingLineIndexes != null)
            {
                return _funcGetNowPlayingLineIndexes();
            } else
            {
                // Unlike the two array getters above, which return null without a server, this
                // returns an empty array so callers can iterate without a null check.
                return Arrays<int>.Empty;
            }
        }

        public bool IsNowPlaying(int lineIndex)
        {
            if(_funcIsNowPlaying != null)
            {
                return _funcIsNowPlaying(lineIndex);
            } else
            {
                // Without a registered server, no line is reported as playing.
                return false;
            }
        }

        public bool SendInterPluginMessage(IXTERIX.Plugin.IBroadcastPlugin plugin, int target, int message, object data, List<object> results)
        {
            if (_funcSendInterPluginMessage != null)
            {
                // The results list is handed over as given; with no delegate, false is returned
                // and results is left as it was.
                return _funcSendInterPluginMessage(plugin, target, message, data, results);
            }
            else
            {
                return false;
            }
        }


    }
}
