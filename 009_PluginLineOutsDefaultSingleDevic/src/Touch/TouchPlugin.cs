/*
 * A touch plugin that shows a volume setting control and keeps it in step with a remote host by
 * message code. The two Release methods store the touch host and the remoting host, and Initialize
 * needs both. Initialize creates and registers the control, then asks the remote side for its
 * volume. A local slider change is sent as the value divided by 100. An incoming Volume binary is
 * multiplied by 100 and shown, unless it arrives within 150 ms of a local change.
 */
using System;
using System.Windows;
using IXTERIX.Events;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Plugin;

namespace Plugin.LineOuts.DefaultSingleDevice.Touch
{
    public class TouchPlugin : PluginBase, ITouchPlugin, IXTERIX.Net.IRemotingClient
    {
        /// <summary>
        /// Deadline before which received binaries are discarded; MinValue ignores nothing until
        /// the first local change.
        /// </summary>
        private DateTime _ignoreMessageUntil = DateTime.MinValue;
        private IXTERIX.Net.IRemotingClientHost _remoteHost;

        private ITouchPluginHost _host;
        private SettingControl SettingUi;

        #region ITouchPlugin 成員

        public void Release(ITouchPluginHost host)
        {
            _host = host;
        }

        public void Initialize()
        {
            // WPF controls belong to the thread that creates them, so the control is built on the
            // dispatcher; Invoke blocks until SettingUi exists.
            Application.Current.Dispatcher.Invoke(delegate
            {
                SettingUi = new SettingControl();
                SettingUi.VolumeChanged += SettingUi_VolumeChanged;
                _host.RegisterSetting(this, "音量設定", null, SettingUi);
            });

            _remoteHost.SendMessage(this, (int)MessageCode.Volume);
        }

        private void SettingUi_VolumeChanged(object sender, GenericEventArgs<double> e)
        {
            // Received volume updates are ignored for 150 ms, so a reply to this change cannot
            // move the control back.
            _ignoreMessageUntil = DateTime.Now.AddMilliseconds(150);

            using (var stream = new System.IO.MemoryStream())
            {
                // The value is sent as a 4-byte float, e.g. 75 becomes 0.75f.
                stream.Write(BitConverter.GetBytes((float)(e.Data / 100)), 0, 4);
                _remoteHost.SendBinary(this, (int)MessageCode.Volume, stream.ToArray());
            }
        }

        public void OnConnected(EventArgs e)
        {
            // Volume and fade-out are requested again on every new connection.
            _remoteHost.SendMessage(this, (int)MessageCode.Volume);
            _remoteHost.SendMessage(this, (int)MessageCode.FadeOut);
        }

        public void OnDisconnected(EventArgs e)
        {
        }

        public bool OnInterPluginMessageRecieved(ITouchPlugin sender, int message, object data, System.Collections.Generic.List<object> results)
        {
            return false;
        }

        #endregion

        #region IRemotingClient 成員

        public void Release(IXTERIX.Net.IRemotingClientHost remotingHost)
        {
            _remoteHost = remotingHost;
        }

        #endregion

        #region RemotingClient

        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
        {
            // Drops every binary message until the deadline set by a local change has passed.
            if (DateTime.Now.CompareTo(_ignoreMessageUntil) < 0) return;

            switch (e.Message)
            {
                case (int)MessageCode.Volume:
                    // Reverses the send scaling: 0.5f is shown as 50; other message codes are
                    // ignored.
                    var volume = BitConverter.ToSingle(e.Data, 0);
                    SettingUi.SetVolume(volume * 100);
                    break;
            }
        }

        #endregion
    }
}
