/*
 * Gives the broadcast server a plug-in whose only working contribution is one Resolver, added to
 * the registry the server passes to RegisterRequest. Initialize sets the flag that IsInitialized
 * reports. Release, Prepare, Activate and both remote-command handlers do nothing. Close always
 * returns true, and the inter-plugin message handler always returns false without writing to
 * results.
 */
using System.Collections.Generic;
using IXTERIX.Broadcasting;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Plugin;

namespace Plugin.SchedulePlay.AimDefault.Broadcast
{
    /// <summary>
    /// 放送サーバー側のプラグイン。スケジュールの案件（"Schedule"、"Traffic"）の条件と可変部を解決し、
    /// 可変部の値の一覧を返すリゾルバを放送サーバーに渡します。
    /// </summary>
    public class BroadcastPlugin : PluginBase, IBroadcastPlugin, IBusinessServerSupport
    {
        private bool _isInitialized;

        public bool IsInitialized { get { return _isInitialized; } }

        public void Release(IBroadcastPluginHost host)
        {
        }

        public void Prepare()
        {
        }

        public void Initialize()
        {
            _isInitialized = true;
        }

        public void Activate()
        {
        }

        public bool Close()
        {
            return true;
        }

        public bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<object> results)
        {
            return false;
        }

        public void RegisterRequest(List<IBusinessResolverWithoutUi> registry)
        {
            // Each call adds a new Resolver instance, so two calls register two resolvers.
            registry.Add(new Resolver());
        }

        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
        {
        }
    }
}
