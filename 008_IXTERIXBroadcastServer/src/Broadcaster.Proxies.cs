using IXTERIX.Broadcasting.Proxies;

namespace IXTERIX.BroadcastServer
{
  internal partial class Broadcaster
  {
    #region プラグインへのホストの構築
    /// <summary>
    /// プラグインへ渡すホストを、放送本体のメソッドをつないで構築します。
    /// </summary>
    private void ConstructForPlugin()
    {
      //プラグイン全般
      _host = new BroadcastPluginHostProxy(this.GetXamlParts, this.RegisterUi, this.SendInterPluginMessage);
      //アウトプット(音声の要求と取得はサウンドキャッシュ、音声合成は放送本体)
      _outputHostProxy = new OutputHostProxy(_soundCache.RequestSound, _soundCache.GetSound, this.SpeakText);
      //プレイマネージャ
      _playManagerServerHostProxy = new PlayManagerServerHostProxy(
        this.BusinessResolvers_ApplyCondition,
        this.BusinessResolvers_ConvertVariable,
        this.PromptSelectors_Select,
        this.ScriptReleavers_Releave,
        this.ScriptReleavers_Releave2,
        this.ScriptReleavers_Releave3,
        this.Outputs_AddQueue,
        this.Outputs_Cancel,
        this.OutputSoundFiles,
        this.BusinessResolvers_EnumVariableParams);
      //スクリプトリリーバ
      _scriptReleaverHostProxy = new ScriptReleaverHostProxy(this.TextSpeech_CanSpeakForRelever);
      //案件リゾルバ
      _businessResolverHost = new BusinessResolverHostProxy(this.PromptConverters_Convert);
    }
    #endregion
  }
}
