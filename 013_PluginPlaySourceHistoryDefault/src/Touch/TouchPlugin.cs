/*
 * Hosts the history screen in a touch host and feeds it from a remote source. Initialize builds
 * MainControl on the UI thread, registers it and sends a history request carrying _historySince. A
 * History reply replaces that timestamp and hands the parsed list to AddHistory. Both Release
 * overloads must run before Initialize, because it dereferences _host and _remoteHost. Showing the
 * screen turns multi-play mode off and hiding it turns it on again, while a selected entry opens
 * the play manager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using IXTERIX;
using IXTERIX.Events;
using IXTERIX.Extensions;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Plugin;

namespace Plugin.PlaySource.History.Default.Touch
{
    public class TouchPlugin : PluginBase, ITouchPlugin, IRemotingClient, IClockSupport
    {
        private ITouchPluginHost _host;
        private IRemotingClientHost _remoteHost;
        private MainControl MainUi;

        public bool Allways => false;

        public void Initialize()
        {
            // MainControl is a WPF control, so it is created and wired on the application
            // dispatcher thread.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    MainUi = new MainControl();
                    MainUi.Initialize(_host.ScriptSource, _host.ApplyCondition, _host.ConvertVariable);
                    MainUi.RefreshRequest += MainUi_RefreshRequest;
                    MainUi.VisibleChanged += MainUi_IsVisibleChanged;
                    MainUi.HistorySelected += MainUi_HistorySelected;
                    _host.RegisterMain(this, MainUi, "履歴", Icon, SortOrder);
                }
            );
            _host.NowPlayingChanged += OnNowPlayingChanged;

            // The timestamp keeps fractional seconds and the UTC offset, in the same pattern that
            // OnRemoteCommand uses to parse the reply.
            _remoteHost.SendText(this, (int)MessageCode.RequestHistory, _historySince.ToString("yyyy-MM-dd\\THH:mm:ss.ffffffzzz"));
        }

        private void OnNowPlayingChanged(object sender, NowPlayingEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => MainUi.ClosePopup()));
        }

        private void MainUi_RefreshRequest(object sender, EventArgs e)
        {
            _remoteHost.SendText(this, (int)MessageCode.RequestHistory, _historySince.ToString("yyyy-MM-dd\\THH:mm:ss.ffffffzzz"));
        }

        private void MainUi_IsVisibleChanged(object sender, bool e)
        {
            // The flag is inverted: a visible screen (true) switches multi-play mode off.
            this._host.ChangeMultiPlayMode(!e);
        }

        private void MainUi_HistorySelected(object sender, HistoryInfo e)
        {
            var scripts = new List<IXTERIX.Scripting.Script>();
            if (e != null)
            {
                var sc = _host.ScriptSource;
                // An unknown script key leaves the array empty, but the play manager is still
                // shown with the entry's data.
                if (sc.ContainsKey(e.ScriptKey))
                {
                    scripts.Add(sc.Get(e.ScriptKey));
                }
            }
            // Without a selected entry there is nothing to pass to the play manager.
            if (e == null) return;
            var business = e.Business.DeepCopy();
            var guid = Guid.Empty;
            var pm = this.MainUi.PlayManagerHolder;
            var userData = e.UserData.DeepCopy();
            _host.ShowPlayManager(scripts.ToArray(), business, guid, userData, pm, null);
        }

        public void OnConnected(EventArgs e)
        {
        }

        public void OnDisconnected(EventArgs e)
        {
        }

        public bool OnInterPluginMessageRecieved(ITouchPlugin sender, int message, object data, List<object> results)
        {
            return false;
        }

        public void Release(ITouchPluginHost host)
        {
            _host = host;
        }

        public void Release(IRemotingClientHost remotingHost)
        {
            _remoteHost = remotingHost;
        }

        protected override void OnRemoteCommand(ReceivedTextEventArgs e)
        {
            var message = (MessageCode)e.Message;
            switch (message)
            {
                case MessageCode.History:
                    {
                        // Texts[0] holds the new since-timestamp and Texts[1] holds the JSON list
                        // of entries; the next refresh request sends this parsed timestamp back.
                        _historySince = DateTime.ParseExact(e.Texts[0], "yyyy-MM-dd\\THH:mm:ss.ffffffzzz", CultureInfo.InvariantCulture, DateTimeStyles.None);
                        var histories = Newtonsoft.Json.JsonConvert.DeserializeObject<List<HistoryInfo>>(e.Texts[1]);
                        MainUi.AddHistory(histories);
                        break;
                    }
            }
        }

        /// <summary>
        /// One year back by default, matching the one-year range the date selector allows.
        /// </summary>
        private DateTime _historySince = DateTime.Today.AddYears(-1);

        public void ClockTick(object sender, TickEventArgs e)
        {
            if (MainUi == null) return;
            // Resets on the first tick, when Today is still unset, or when a minute change lands
            // on a new date, for example Today on the 5th and a tick at 00:00 on the 6th.
            if (!MainUi.Today.HasValue || (e.IsMinuteChnaged && !MainUi.Today.Value.Equals(e.SignalTime.Date)))
            {
                Constz.Today = e.SignalTime.Date;
                MainUi.ResetDateSelectorSelectableRange(e.SignalTime.Date);
            }
        }
    }
}
