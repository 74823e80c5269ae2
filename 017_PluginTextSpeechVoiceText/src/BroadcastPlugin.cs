/*
 * Plugin entry point that builds one TtsOperator and one ScriptReleaver in its constructor and
 * adds them to the host's lists when it asks for ITextSpeech or IScriptReleaver registrations. The
 * host passed to Release is kept in _host. Initialize only sets the flag that IsInitialized
 * reports. Prepare and Activate do nothing, Close always returns true, and
 * OnInterPluginMessageRecieved always returns false.
 */
using System.Collections.Generic;

using IXTERIX.Plugin;
using IXTERIX.Broadcasting;

namespace Plugin.TextSpeech.VoiceText
{
    /// <summary>
    /// 再生プラグイン本体。
    /// </summary>
    public class BroadcastPlugin : PluginBase, IBroadcastPlugin, IPluginCore, ITextSpeechSupport, IScriptReleaverSupport
    {
        private IBroadcastPluginHost _host;

        /// <summary>
        /// IBroadcastPluginHostインスタンスを覚えておくと、AIM本体を制御できます。
        /// </summary>
        public void Release(IBroadcastPluginHost host)
        {
            _host = host;
        }

        private TtsOperator _operator;
        private ScriptReleaver _releaver;
        private bool _isInitialized;

        /// <summary>
        /// 初期化済の場合はtrue。
        /// </summary>
        public bool IsInitialized { get { return _isInitialized; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BroadcastPlugin()
            : base()
        {
            _operator = new TtsOperator();
            // The releaver is given the operator's Engines, so it has to be created after the
            // operator.
            _releaver = new ScriptReleaver(_operator.Engines);
        }

        /// <summary>
        /// 呼び出されるインターフェース要求
        /// </summary>
        public void RegisterRequest(List<ITextSpeech> registry)
        {
            // Each call adds the same instance, so a repeated request registers it again. A null
            // registry throws.
            registry.Add(_operator);
        }

        /// <summary>
        /// 呼び出されるインターフェース要求
        /// </summary>
        public void RegisterRequest(List<IScriptReleaver> registry)
        {
            registry.Add(_releaver);
        }

        /// <summary>
        /// 準備
        /// </summary>
        public void Prepare()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize()
        {
            // Only the flag changes, because the operator and releaver already exist from the
            // constructor.
            _isInitialized = true;
        }

        /// <summary>
        /// 本体とのリンク構築完了
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>
        /// プラグイン終了時
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            return true;
        }

        /// <summary>
        /// プラグイン間メッセージを受信。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <param name="data"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        public bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<object> results)
        {
            // Returns false for every message and never adds anything to results.
            return false;
        }
    }
}
