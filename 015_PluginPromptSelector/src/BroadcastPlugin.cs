/*
 * Exposes one PromptSelector to the IXTERIX broadcasting host. The constructor creates the
 * selector, and RegisterRequest adds that same instance to a list the caller supplies, so every
 * registration hands out one shared object. Of the lifecycle methods only Initialize changes
 * state, setting the flag that IsInitialized reports. Close always reports success, and
 * inter-plugin messages are declined by returning false.
 */
using System.Collections.Generic;
using IXTERIX.Plugin;
using IXTERIX.Broadcasting;

namespace Plugin.PromptSelector
{
    public class BroadcastPlugin : PluginBase, IBroadcastPlugin, IPluginCore, IPromptSelectorSupport
    {
        #region private Field
        IBroadcastPluginHost _host;
        PromptSelector _operator;
        bool _isInitialized = false;
        #endregion

        public void Release(IBroadcastPluginHost host)
        {
            // The host reference is only stored here.
            this._host = host;
        }
        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        public BroadcastPlugin()
        {
            _operator = new PromptSelector();
        }
        public void RegisterRequest(List<IPromptSelector> registry)
        {
            // Adds the instance built in the constructor without checking for it, so calling this
            // twice on one list adds it twice.
            registry.Add(_operator);
        }

        #region IBroadcastPlugin コードの生成 

        /// <summary>
        /// プラグインの初期化を行います。
        /// </summary>
        public void Prepare()
        {
            //何もしない。
        }

        /// <summary>
        /// プラグインの初期化を行います。
        /// </summary>
        public void Initialize()
        {
            _isInitialized = true;
        }

        /// <summary>
        /// プラグインを動作状態にします。
        /// </summary>
        public void Activate()
        {
            //何もしない。
        }

        /// <summary>
        /// プラグインを開放状態にします。
        /// </summary>
        public bool Close()
        {
            return true;
        }

        /// <summary>
        /// プラグイン間のメッセージを受け取ります。
        /// </summary>
        public bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<object> results)
        {
            //何もしない。
            return false;
        }

        #endregion
    }
}
