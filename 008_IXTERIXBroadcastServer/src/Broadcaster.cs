/*
 * Runs the broadcast server: it syncs files from a NAS, loads script files and plugins, and then
 * routes work to what the plugins registered. The constructors build the sound cache and script
 * syncer. Initialize must come next: it syncs, loads scripts and plugins when authorized, and
 * starts listening. LoadPlugins sorts each plugin's outputs, play managers, prompt selectors and
 * converters, script relievers, speech engines, remoting servers, clocks and business resolvers
 * into lists. The dispatch methods then try those lists in registration order, and the first
 * handler that succeeds wins. SpeakText caches synthesized audio by a hash of its input, Stop ends
 * playback and unloads plugins, and Dispose releases outputs and deletes temporary sound files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using IXTERIX.Broadcasting;
using IXTERIX.Broadcasting.Library;
using IXTERIX.Broadcasting.Library.Base;
using IXTERIX.Broadcasting.Proxies;
using IXTERIX.Broadcasting.SoundCache;
using IXTERIX.Broadcasting.ScriptSyncer;
using IXTERIX.Common;
using IXTERIX.BroadcastServer.DataViews;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Plugin;
using IXTERIX.Net;
using IXTERIX.Scripting;

namespace IXTERIX.BroadcastServer
{
  /// <summary>
  /// 放送本体です。
  /// </summary>
  internal partial class Broadcaster:IDisposable
  {
    #region フィールド
    /// <summary>
    /// Each output gets this proxy, together with its line index, through Release.
    /// </summary>
    private OutputHostProxy _outputHostProxy = null;
    /// <summary>
    /// Holds only the first plugin found that implements IPlayManagerServer; later ones are still
    /// registered with _host but never stored here.
    /// </summary>
    private IPlayManagerServer _playManager = null;
    private BusinessResolverHostProxy _businessResolverHost = null;
    /// <summary>
    /// プラグインへホストを提供するオブジェクトです。
    /// </summary>
    private BroadcastPluginHostProxy _host = null;
    /// <summary>
    /// プレイマネージャへホストを提供するオブジェクトです。
    /// </summary>
    private PlayManagerServerHostProxy _playManagerServerHostProxy = null;
    /// <summary>
    /// スクリプトリリーバへホストを提供するオブジェクトです。
    /// </summary>
    private ScriptReleaverHostProxy _scriptReleaverHostProxy = null;
    /// <summary>
    /// サウンドキャッシュです。
    /// </summary>
    private SoundCacheServer _soundCache = null;
    /// <summary>
    /// スクリプト同期機能です。
    /// </summary>
    private ScriptSyncerServer _scriptSyncer = null;
    /// <summary>
    /// 読み込まれたプラグインです。
    /// </summary>
    private List<IBroadcastPlugin> _plugins = new List<IBroadcastPlugin>();
    /// <summary>
    /// 読み込みに失敗して後で消せるようにフォルダを記録しておくリストです。
    /// </summary>
    private List<string> _badPlugins = new List<string>();
    /// <summary>
    /// 複数のアウトプットです。
    /// </summary>
    private Dictionary<int, IOutput> _outputs = new Dictionary<int, IOutput>();
    /// <summary>
    /// 複数のプロンプトセレクタです。
    /// </summary>
    private List<IPromptSelector> _promptSelectors = new List<IPromptSelector>();
    /// <summary>
    /// 複数のプロンプトコンバータです。
    /// </summary>
    private List<IPromptConverter> _promptConverters = new List<IPromptConverter>();
    /// <summary>
    /// 複数のスクリプトリリーバです。
    /// </summary>
    private List<IScriptReleaver> _scriptReleavers = new List<IScriptReleaver>();
    /// <summary>
    /// Business resolvers in registration order; the BusinessResolvers_* methods ask each in turn
    /// and stop at the first that handles the request.
    /// </summary>
    private List<IBusinessResolverWithoutUi> _businessResolvers = new List<IBusinessResolverWithoutUi>();
    /// <summary>
    /// 複数の音声合成ツールです。
    /// </summary>
    private List<ITextSpeech> _textSpeeches = new List<ITextSpeech>();
    /// <summary>
    /// 音声合成のクリーンアップ時刻です。
    /// </summary>
    private DateTime _nextTtsCleanUpTime = DateTime.Now;
    #endregion

    #region プロパティ
    /// <summary>
    /// Built from the full type name and indexed by method name to produce the log section string
    /// (cfgsect) used by each method's log entries.
    /// </summary>
    private TagList _tags = null;
    /// <summary>
    /// Stays null when the parameterless constructor is used; LoadPlugins and RegisterUi then add
    /// no menu entries.
    /// </summary>
    private ObservableCollection<IXTERIX.BroadcastServer.DataViews.MenuItemView> _mainMenuItems = null;
    #endregion

    #region イベント
    /// <summary>
    /// Raised again from any output's ScriptPlayStart with this Broadcaster as sender, so listeners
    /// subscribe once instead of once per output.
    /// </summary>
    public event ScriptPlayEventHandler ScriptPlayStart;
    public event ScriptPlayEventHandler ScriptPlayEnd;
    #endregion
    #region ロジック

    #region コンストラクタ／初期化メソッド
    /// <summary>
    /// Sets up the tags first, then the sound cache and script syncer, then the plugin side; no
    /// plugin is loaded until Initialize is called.
    /// </summary>
    public Broadcaster()
    {
      _tags = new TagList(this.GetType().FullName);
      this.ConstructForSound();
      this.ConstructForPlugin();
    }


    /// <summary>
    /// Chains to the parameterless constructor, so the menu collection is assigned before
    /// Initialize can add plugin entries to it.
    /// </summary>
    public Broadcaster(ObservableCollection<IXTERIX.BroadcastServer.DataViews.MenuItemView> mainMenuItems) : this()
    {
      _mainMenuItems = mainMenuItems;
    }

    /// <summary>
    /// 放送サーバーを初期化します。
    /// </summary>
    /// <param name="list">プラグインです。Cloudからの自動アップデートでうまくいかない時にDIしておきます。</param>
    public void Initialize(List<IBroadcastPlugin> list, Action<List<Script>> callback)
    {
      // Syncing happens whether or not the server is authorized; scripts and plugins load only
      // when an authorizer exists and reports authorization.
      this.SyncCloud();
      if (Server.Authorizer != null && Server.Authorizer.IsAuthorized)
      {
        this.LoadScriptFiles(callback);
        this.LoadPlugins(list);
      }
      // Listening starts after plugins have registered their remoting servers, and it starts even
      // when authorization failed.
      Server.Remote.Host.Listen(null, Properties.Settings.Default.Port);
    }

    /// <summary>
    /// Cloudから最新情報を取得して同期します。
    /// </summary>
    /// <remarks>
    /// Cloudの情報を取得して、ローカルのファイルといちいち突き合わせます。
    /// </remarks>
    private void SyncCloud()
    {
      string cfgsect = _tags["SyncCloud"];
      var syncer = default(CloudSync.ICloudSyncer);

      Settings.Load();
      // Only the value "nas" produces a syncer; any other value, including null, leaves syncer
      // null and the else branch logs that no sync took place.
      if (Settings.CloudSyncMethod == "nas")
      {
        syncer = new CloudSync.NasSyncer() { CloudRoot = Settings.CloudSyncSource, LocalRoot = Common.Constz.Folder.ProgramDataRoot };
      }

      if (syncer != null)
      {
        if (syncer.CanSync())
        {
          try
          {
            // Only BaseException is caught and logged; any other exception thrown by Sync
            // propagates out of Initialize.
            syncer.Sync();
            // The sync time is recorded only after Sync returns without throwing.
            Constz.EventDate.Sync = DateTime.Now;
            var reboot = syncer.NeedReboot; //nasの場合、再起動は必要ない。
          }
          catch (BaseException ex)
          {
            Log.WriteException(ex);
          }
        }
        else
        {
          Log.WriteEntry(cfgsect, "同期は行われませんでした。");
        }
      }
      else
      {
        Log.WriteEntry(cfgsect, "有効な「CloudSyncMethod」が設定がされていないため、同期は行いません。");
      }
    }
    #endregion

    #region 停止メソッド

    /// <summary>
    /// 放送サーバーを停止します。
    /// </summary>
    /// <param name="force">trueのときは強制的に放送を止めて、falseのときは行儀よく放送を止めます。</param>
    /// <returns>正常終了のときはtrue、さもなければfalse。</returns>
    /// <remarks>
    /// 放送などが途中であるときはfalseを返します。
    /// その時はskillでの強制停止をお願いします。
    /// skillなしで止める方法はありません。
    /// </remarks>
    public bool Stop(bool force)
    {
      // The result turns false if any output or speech engine is still busy; the caller is
      // expected to call Stop again until it returns true.
      var ret = true;
      foreach (var output in _outputs.Values)
      {
        if (output.IsBusy)
        {
          // With force every queued item is cancelled (AllQueue); without it only the current
          // queue is cancelled. The cancel is requested, but the output is still counted as busy
          // for this call.
          output.Cancel(force ? OutputCancelMode.AllQueue : OutputCancelMode.CurrentQueue);
          ret = false;
        }
      }
      foreach (var item in _textSpeeches)
      {
        if (item.IsBusy)
        {
          ret = false;
        }
        else
        {
          // Idle engines are disposed right away, even when another busy item makes this call
          // return false.
          item.Dispose();
        }
      }
      if (ret)
      {
        // Plugins are closed only once no output or engine was busy; their Close results decide
        // the final value.
        ret = this.UnLoadPlugins();
      }

      return ret;
    }
    #endregion
    #region プラグインの処理

    /// <summary>
    /// プラグインをロードします。
    /// </summary>
    /// <param name="list">プラグイン（または疑似プラグイン）のリスト</param>
    private void LoadPlugins(List<IBroadcastPlugin> list)
    {
      string cfgsect = _tags["LoadPlugins"];

      // Discovers plugins in the plugin folder. Each one is instantiated and handed the host proxy
      // before any sorting or capability registration.
      var infos = Plugin.HostTool.PluginInfo<IBroadcastPlugin>.FindPlugins(Constz.Folder.Plugin);
      var plugins = new List<IBroadcastPlugin>();
      foreach (var info in infos)
      {
        try
        {
          var plugin = info.CreateInstance();
          plugin.Release(_host);
          plugins.Add(plugin);
        }
        catch (Exception ex)
        {
          // The folder of a plugin that cannot be instantiated is recorded so it can be removed
          // later, and discovery continues with the next one.
          _badPlugins.Add(Path.GetDirectoryName(info.Location));
          try
          {
            // The exception is thrown and caught straight away only to log it as a BaseException
            // with code 1310; it never leaves this method.
            throw new PluginLoadException<IBroadcastPlugin>(LogLevel.Error, 1310, String.Format("プラグイン「{0}」のインスタンスを生成できませんでした。", Path.GetFileName(info.Location)), info, ex);
          }
          catch (BaseException exx)
          {
            Log.WriteException(exx);
          }
        }
      }
      // Injected plugins are appended after the discovered ones, and the comparer sort then
      // decides the final registration order for both.
      foreach (var item in list) { plugins.Add(item); }
      plugins.Sort(new IXTERIX.Plugin.HostTool.PluginComparer());

      // Per plugin, capabilities are registered in a fixed order, then Prepare and Initialize run.
      // A throw anywhere lands in the outer catch, which removes only the remoting and clock
      // registrations; entries already added to the other lists remain. After the loop every
      // output is registered with the play manager host proxy.
      foreach (var plugin in plugins)
      {
        try
        {
          //初期化に必要な機能を動員する
          //●出力
          var outplugin = plugin as IOutputSupport;
          if (outplugin != null)
          {
            var outputs = new List<IOutput>();
            outplugin.RegisterRequest(outputs);

            foreach (var output in outputs)
            {
              // Duplicate output instances are skipped, so indices stay contiguous.
              if (!_outputs.ContainsValue(output))
              {
                // The index is the current count, so outputs are numbered 0, 1, 2… in registration
                // order. For example, two outputs from the first plugin get 0 and 1, and the next
                // plugin's output gets 2. This index is the LineIndex that Outputs_AddQueue,
                // Outputs_Cancel and OutputSoundFiles look up.
                var idx = _outputs.Count;
                _outputs.Add(idx, output);
                // Events are wired before Release and Initialize, so starts raised during
                // initialization already reach this class's handlers.
                output.ScriptPlayStart += new ScriptPlayEventHandler(Output_ScriptPlayStart);
                output.ScriptPlayEnd += new ScriptPlayEventHandler(Output_ScriptPlayEnd);
                output.Release(idx, _outputHostProxy);
                output.Initialize();
              }
            }
          }
          //●プレイマネージャ
          if (plugin is IPlayManagerServer)
          {//プラグイン中のプロセスは番外とする
            // First play manager wins for _playManager; every one is still registered with the
            // host proxy and given its own host.
            if (_playManager == null)
            {
              _playManager = plugin as IPlayManagerServer;
            }
            _host.RegisterPlayManager(plugin as IPlayManagerServer);

            (plugin as IPlayManagerServer).Release(_playManagerServerHostProxy);
          }
          //●プロンプトセレクタ
          var pslcplugin = plugin as IPromptSelectorSupport;
          if (pslcplugin != null)
          {
            var pslcs = new List<IPromptSelector>();
            pslcplugin.RegisterRequest(pslcs);

            foreach (var pslc in pslcs)
            {
              if (!_promptSelectors.Contains(pslc))
              {
                _promptSelectors.Add(pslc);
                // Selectors get every sound root except the temporary folder that holds
                // synthesized speech.
                pslc.Initialize(_soundCache.SoundFolders.Except(new string[] { Constz.Folder.SoundTemp }).ToArray());
              }
            }
          }
          //●プロンプトコンバータ
          var cvtplugin = plugin as IPromptConverterSupport;
          if (cvtplugin != null)
          {
            var convs = new List<IPromptConverter>();
            cvtplugin.RegisterRequest(convs);

            foreach (var conv in convs)
            {
              if (!_promptConverters.Contains(conv))
              {
                _promptConverters.Add(conv);
                conv.Initialize();
              }
            }
          }
          //●スクリプトリリーバ
          var rlplugin = plugin as IScriptReleaverSupport;
          if (rlplugin != null)
          {
            var rls = new List<IScriptReleaver>();
            rlplugin.RegisterRequest(rls);

            foreach (var rl in rls)
            {
              if (!_scriptReleavers.Contains(rl))
              {
                _scriptReleavers.Add(rl);
                rl.Release(_scriptReleaverHostProxy);
              }
            }
          }
          //●音声合成機能
          var ttsplugin = plugin as ITextSpeechSupport;
          if (ttsplugin != null)
          {
            // The plugin still loads when speech is disabled by setting; its engines are simply
            // never requested or initialized.
            if (Settings.DisableTextSpeech)
            {
              Log.WriteEntry(cfgsect, "音声合成機能は設定により無効化されました。", LogLevel.Error);
            }
            else
            {
              var dlgs = new List<ITextSpeech>();
              ttsplugin.RegisterRequest(dlgs);

              foreach (var dlg in dlgs)
              {
                if (!_textSpeeches.Contains(dlg))
                {
                  _textSpeeches.Add(dlg);
                  dlg.Initialize();
                }
              }
            }
          }
          //●リモート通信機能
          if (plugin is IRemotingServer)
          {
            // The remoting server is registered with the remote host first, then given that host.
            Server.Remote.Host.RegisterServer(plugin as IRemotingServer);
            (plugin as IRemotingServer).Release(Server.Remote.Host);
          }
          //時計を登録する
          if (plugin is IClockSupport)
          {
            Server.Clock.Register(plugin as IClockSupport);
          }
          //リゾルバを登録する
          var rslplugin = plugin as IBusinessServerSupport;
          if (rslplugin != null)
          {
            var resolvers = new List<IBusinessResolverWithoutUi>();
            rslplugin.RegisterRequest(resolvers);

            foreach (var resolver in resolvers)
            {
              if (!_businessResolvers.Contains(resolver))
              {
                _businessResolvers.Add(resolver);
                resolver.Release(_businessResolverHost);
              }
            }
          }
          //画面を登録する
          if (_mainMenuItems != null)
          {
            // Adds a plugin menu entry whose image is built from the plugin's icon XAML.
            var plv = new PluginView(plugin.AssemblyInfo)
            {
              Image = IXTERIX.Broadcasting.Library.XamlParts.CreateInstanceByXaml(plugin.Icon)
            };
            if (_mainMenuItems != null) _mainMenuItems.Add(new IXTERIX.BroadcastServer.DataViews.MenuItemView(plugin.AssemblyInfo.Title, ContentType.Plugin, true, plv));
          }
          //初期化
          try
          {
            // Any exception from Prepare is swallowed, and Initialize is attempted anyway.
            plugin.Prepare();
          }
          catch { }
          // Up to 11 attempts (i = 0 to 10) with a one-second wait before each retry, so one
          // plugin can delay startup by about ten seconds. The loop also retries when Initialize
          // returns normally but IsInitialized stays false, and it ends at the first success.
          for (int i = 0; i <= 10; i++)
          {
            if (i > 0)
            {
              Log.WriteEntry(cfgsect, String.Format("プラグイン「{0}」の初期化に失敗しました。初期化をリトライするため1秒待ちます。", plugin.AssemblyInfo.Title), LogLevel.Error);
              Thread.Sleep(1000);
            }
            try
            {
              plugin.Initialize();
              if (plugin.IsInitialized)
              {
                Log.WriteEntry(cfgsect, String.Format("プラグイン「{0}」を初期化しました。", plugin.AssemblyInfo.Title));
                break;
              }
            }
            catch (Exception ex)
            {
              // Exceptions are logged only on the last attempt; earlier ones produce only the
              // retry log entry.
              if (i == 10)
              {
                if (ex is BaseException)
                  Log.WriteException(ex as BaseException);
                else
                {
                  try
                  {
                    throw new PluginException(LogLevel.Warning, 1314, String.Format("プラグイン「{0}」の初期化中にエラーが発生しました。", plugin.AssemblyInfo.Title), plugin, ex);
                  }
                  catch (BaseException exx)
                  {
                    Log.WriteException(exx);
                  }
                }
              }
            }
          }
          // Only initialized plugins join _plugins, which is the set that receives inter-plugin
          // messages and Close calls.
          if (plugin.IsInitialized)
          {
            _plugins.Add(plugin);
          }
          else
          {
            // A plugin that never initialized is logged, and its folder is marked for removal, but
            // its capabilities stay registered.
            _badPlugins.Add(Path.GetDirectoryName(plugin.AssemblyInfo.Path));
            Log.WriteEntry(cfgsect, String.Format("プラグイン「{0}」の初期化に失敗しました。", plugin.AssemblyInfo.Title), LogLevel.Warning);
          }
        }
        catch (Exception ex)
        {
          //途中で再起動できないことを判断したら、一応登録を解除する
          if (plugin is IRemotingServer)
          {
            // Undoes the remoting registration best-effort; a failure to unregister is ignored.
            try
            {
              Server.Remote.Host.UnRegisterServer(plugin as IRemotingServer);
            }
            catch { }
          }
          if (plugin is IClockSupport)
          {
            try
            {
              // Undoes the clock registration best-effort, in the same way.
              Server.Clock.UnRegister(plugin as IClockSupport);
            }
            catch { }
          }
          //でロード失敗としてフォルダ消去の候補に挙げる
          _badPlugins.Add(Path.GetDirectoryName(plugin.AssemblyInfo.Path));
          //例外処理
          try
          {
            // Logged with code 1315 using the same throw-and-catch pattern; loading continues with
            // the next plugin.
            throw new PluginException(LogLevel.Warning, 1315, String.Format("プラグイン「{0}」の登録中にエラーが発生しました。", plugin.AssemblyInfo.Title), plugin, ex);
          }
          catch (BaseException exx)
          {
            Log.WriteException(exx);
          }
        }
      }//foreach

      //初期化完了したら、関連付け
      foreach (var output in _outputs.Values)
      { _playManagerServerHostProxy.RegisterOutput(output); }
    }

    /// <summary>
    /// XAMLのプロキシオブジェクトを生成します。
    /// </summary>
    /// <returns>推奨XAMLを集めた静的クラス</returns>
    private IXTERIX.Broadcasting.Library.Base.XamlParts GetXamlParts()
    {
      // Returns the shared XamlParts instance typed as its base class.
      return IXTERIX.Broadcasting.Library.XamlParts.Instance;
    }

    /// <summary>
    /// プラグインの画面をメニューに登録します。
    /// </summary>
    /// <param name="plugin">プラグイン</param>
    /// <param name="controls">タブ形式の画面</param>
    private void RegisterUi(IBroadcastPlugin plugin, ContentControl[] controls)
    {
      // Without a main menu there is nowhere to add tabs, so this returns with nothing added.
      if (_mainMenuItems == null)
      {
        return;
      }
      // foreach casts each control to TabItem, so every entry must be one. The header text becomes
      // the menu title and the tab content becomes the view.
      foreach (TabItem tab in controls)
      {
        _mainMenuItems.Add(new IXTERIX.BroadcastServer.DataViews.MenuItemView(tab.Header.ToString(), ContentType.Custom, false, tab.Content));
      }
    }

    #endregion

    #region リゾルバ登録に絡むメソッド

    /// <summary>
    /// プロンプトコンバータのConvertメソッド
    /// </summary>
    private bool PromptConverters_Convert(VariablePrompt varp, params object[] args)
    {
      // Converters are tried in registration order; the first returning true stops the search, and
      // false means none handled the prompt.
      foreach (var con in _promptConverters)
      {
        if (con.Convert(varp, args))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// プロンプトセレクタのSelectメソッド
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    private string PromptSelectors_Select(string key, string lang, string talker)
    {
      // The first non-empty prompt wins; null comes back when every selector returns null or
      // empty, or none are registered.
      foreach (var slc in _promptSelectors)
      {
        var prompt = slc.Select(key, lang, talker);
        if (!String.IsNullOrEmpty(prompt))
        {
          return prompt;
        }
      }
      return null;
    }

    /// <summary>
    /// スクリプトリリーバのReleaveメソッド(1)
    /// </summary>
    /// <param name="langset"></param>
    /// <returns></returns>
    private bool ScriptReleavers_Releave(LanguageSet langset)
    {
      // The first reliever returning true stops the search.
      foreach (var rlv in _scriptReleavers)
      {
        if (rlv.Relieve(langset))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// スクリプトリリーバのReleaveメソッド(2)
    /// </summary>
    /// <param name="xml"></param>
    /// <param name="language"></param>
    /// <returns></returns>
    private List<string> ScriptReleavers_Releave2(string xml, string language)
    {
      // The first reliever returning a non-null list wins; null means none produced one.
      foreach (var rlv in _scriptReleavers)
      {
        var rls = rlv.Relieve(xml, language);
        if (rls != null)
        {
          return rls;
        }
      }
      return null;
    }

    /// <summary>
    /// Same first-true search as the first overload, passing the progress callback to each
    /// reliever.
    /// </summary>
    private bool ScriptReleavers_Releave3(LanguageSet langset, Action<int, string> callback)
    {
      foreach (var rlv in _scriptReleavers)
      {
        var rls = rlv.Relieve(langset, callback);
        if (rls)
        {
          return rls;
        }
      }
      return false;
    }

    /// <summary>
    /// 音声合成ツールのCanSpeakメソッド。
    /// </summary>
    /// <param name="language"></param>
    /// <param name="talker"></param>
    /// <param name="engineName"></param>
    /// <returns></returns>
    private bool TextSpeech_CanSpeakForRelever(string language, string talker, out string engineName)
    {
      // Picks the first engine with a positive score in registration order, not the highest score.
      // Its name is returned through engineName, which is null when no engine qualifies.
      foreach (var ttsp in _textSpeeches)
      {
        var score = ttsp.CanSpeak(language, talker);
        if (score > 0)
        {
          engineName = ttsp.Name;
          return true;
        }
      }
      engineName = null;
      return false;
    }

    #endregion

    #region インタープラグインメッセージに絡むメソッド

    /// <summary>
    /// インタープラグインメッセージ
    /// </summary>
    /// <param name="sender">送信元プラグイン</param>
    /// <param name="target">受信側プラグインのTARGET_ADDRESSED番号</param>
    /// <param name="message">送信メッセージ番号</param>
    /// <param name="data">付与データ</param>
    /// <param name="results">結果を格納するリスト(返り値のリストになる)</param>
    /// <returns></returns>
    private bool SendInterPluginMessage(IBroadcastPlugin sender, int target, int message, object data, List<object> results)
    {
      // -1 sends to every loaded plugin except the sender, matched by Id; a null sender reaches
      // all. It returns true if any receiver returned true, and every receiver is still called. 0
      // addresses the host and always returns false. Any other value goes to the first plugin with
      // that Id, and false comes back if none matches.
      switch (target)
      {
        case -1:
          {
            //全部
            var ret = false;
            foreach (var plugin in _plugins)
            {
              if (sender == null || plugin.Id != sender.Id)
              {
                if (plugin.OnInterPluginMessageRecieved(sender, message, data, results))
                {
                  ret = true;
                }
              }
            }
            return ret;
          }
        case 0:
          {
            //本体
            return false;
          }
        default:
          {
            //IDが一致するところに送る
            foreach (var plugin in _plugins)
            {
              if (plugin.Id == target)
              {
                return plugin.OnInterPluginMessageRecieved(sender, message, data, results);
              }
            }
          }
          break;
      }
      return false;
    }

    #endregion

    #region プラグインの終了処理
    /// <summary>
    /// プラグインを終了します。
    /// </summary>
    /// <returns></returns>
    private bool UnLoadPlugins()
    {
      // Close is called on every plugin even after one returns false, so each gets the chance to
      // finish.
      bool ret = true;
      foreach (var plugin in _plugins)
      {
        //処理待ち
        if (!plugin.Close())
        {
          ret = false;
        }
      }
      return ret;
    }
    #endregion
    #region スクリプトなどの状態イベントを拾う

    /// <summary>
    /// Forwards an output's start event with this Broadcaster as sender.
    /// </summary>
    private void Output_ScriptPlayStart(object sender, ScriptPlayEventArgs e)
    {
      this.ScriptPlayStart?.Invoke(this, e);
    }

    /// <summary>
    /// Forwards an output's end event with this Broadcaster as sender.
    /// </summary>
    private void Output_ScriptPlayEnd(object sender, ScriptPlayEventArgs e)
    {
      this.ScriptPlayEnd?.Invoke(this, e);
    }
    #endregion
    #region 拡張メソッド

    #region アウトプットをいじる
    /// <summary>
    /// 個別のアウトプットにキューを挿入します。
    /// </summary>
    /// <param name="spi">語録</param>
    /// <returns></returns>
    public bool Outputs_AddQueue(ScriptPlayInfo[] spi)
    {
      // The whole array is routed by the first element's LineIndex.
      if (spi == null) return false;
      if (_outputs.ContainsKey(spi[0].LineIndex))
      {
        _outputs[spi[0].LineIndex].AddQueue(spi);
        return true;
      }
      else
      {
        // For an unknown line only the first element is marked PlayerNotFound and has its play
        // count incremented.
        spi[0].AddHistory(ScriptPlayResult.PlayerNotFound);
        spi[0].PlayCount++;
        return false;
      }
    }

    /// <summary>
    /// 個別のアウトプットのキューを削除します。
    /// </summary>
    /// <param name="lineIndex">回線番号(インデックス)</param>
    /// <param name="mode">動作モード</param>
    /// <returns></returns>
    private bool Outputs_Cancel(int lineIndex, OutputCancelMode mode)
    {
      // Unknown line indexes return false without cancelling anything.
      if (_outputs.ContainsKey(lineIndex))
      {
        _outputs[lineIndex].Cancel(mode);
        return true;
      }
      return false;
    }

    /// <summary>
    /// 書き出しモードのプレイヤーを使用します。
    /// </summary>
    /// <param name="spi"></param>
    private void OutputSoundFiles(ScriptPlayInfo spi, Dictionary<string, string> parameters, Action<string, string, string, bool> cbkAction, Action<string, List<string>> cbkError)
    {
      // Nothing happens, and no callback is invoked, when spi is null or its line index has no
      // output.
      if (spi != null)
      {
        if (_outputs.ContainsKey(spi.LineIndex))
        {
          _outputs[spi.LineIndex].OutputSoundFiles(spi, parameters, cbkAction, cbkError);
        }
      }
    }
    #endregion

    #region 案件リゾルバをいじる

    public bool BusinessResolvers_ConvertVariable(Business business, VariablePrompt varp)
    {
      // First resolver that converts the variable wins.
      foreach (var item in _businessResolvers)
      {
        if (item.ConvertVariable(business, varp))
        {
          return true;
        }
      }
      return false;
    }

    public bool BusinessResolvers_ApplyCondition(Business business, Condition condition, out bool result)
    {
      // When no resolver handles the condition, result is set to true and the method returns
      // false.
      foreach (var item in _businessResolvers)
      {
        if (item.ApplyCondition(business, condition, out result))
        {
          return true;
        }
      }
      result = true;
      return false;
    }

    public Dictionary<string, List<KeyValuePair<string, string>>> BusinessResolvers_EnumVariableParams(string[] hints)
    {
      // Only the first registered converter is used in the callback passed to resolvers; with
      // none, the callback yields an empty string. The first non-null result wins, and null comes
      // back if every resolver returns null.
      Dictionary<string, List<KeyValuePair<string, string>>> ret = null;
      var cvt = _promptConverters.FirstOrDefault();
      foreach (var item in _businessResolvers)
      {
        ret = item.EnumVariableParams(hints, (v, a) => cvt != null ? cvt.Convert(v, a) : "");
        if (ret != null) break;
      }
      return ret;
    }
    #endregion

    #endregion

    #endregion

    #region サウンドキャッシュの処理
    /// <summary>
    /// サウンドキャッシュを構築します。
    /// </summary>
    private void ConstructForSound()
    {
      //サウンドキャッシュ
      _soundCache = new SoundCacheServer();
      // The cache watches all sound roots for the configured extensions; it is served remotely and
      // also driven by the server clock.
      _soundCache.SoundFolders = Constz.Folder.SoundRoots;
      _soundCache.SoundFileExtentions = Common.Constz.SoundFileExtentions;
      Server.Remote.Host.RegisterServer(_soundCache);

      Server.Clock.Register(_soundCache);

      //スクリプト同期機能
      _scriptSyncer = new ScriptSyncerServer();
      // The script syncer is only exposed through the remote host; it is not registered with the
      // clock.
      Server.Remote.Host.RegisterServer(_scriptSyncer);
    }
    #endregion

    #region スクリプトファイルの処理
    private void LoadScriptFiles(Action<List<Script>> callback)
    {
      // Change handling stays suspended during the bulk load and is turned back on after the last
      // file.
      _scriptSyncer.IsSuspendChanged = true;
      // Only *.xml files directly in the scripts folder are read; one bad file is logged and the
      // rest still load.
      foreach (var file in Directory.GetFiles(Constz.Folder.Scripts, "*.xml"))
      {
        try
        {
          _scriptSyncer.Load(file, callback);
        }
        catch (Exception ex)
        {
          // A BaseException is logged as is; other exceptions are wrapped with code 1320 and the
          // file name.
          if (ex is BaseException)
          {
            Log.WriteException(ex as BaseException);
          }
          else
          {
            try
            {
              throw new FileException(LogLevel.Warning, 1320, "スクリプトファイルの読み込み中にエラーが発生しました。", file, ex);
            }
            catch (BaseException exx)
            {
              Log.WriteException(exx);
            }
          }
        }
      }
      _scriptSyncer.IsSuspendChanged = false;
    }
    #endregion

    #region 音声合成機能
    /// <summary>
    /// Produces a sound file for the text. It reuses an existing file when one is present, or else
    /// asks the first capable engine to synthesize a WAV and converts or copies it to the requested
    /// folder. It reports the key, path, text and whether synthesis happened through callback.
    /// </summary>
    private void SpeakText(string language, string talker, string ttsText, Dictionary<string, string> addparam, string folderpath, Action<string, string, string, bool> callback)
    {
      //パスとキーを作る
      StringBuilder sb = new StringBuilder();
      sb.Append(ttsText);
      if (addparam != null)
      {
        foreach (var pair in addparam)
        {
          // Extra parameters are folded into the hashed string, so the same text with different
          // options gets a different file. For example, "Hello" with {speed:2} hashes
          // "Hello(speed:2)".
          sb.AppendFormat("({0}:{1})", pair.Key, pair.Value);
        }
      }
      // The file name has the form language+talker+SHA-256 of the text and parameters.
      var fnam = String.Format("{0}+{1}+{2}", language, talker, Common.SharedFunction.GetSha256(sb.ToString()));
      var keyStr = "tts." + fnam;
      // Dots become path separators, so the "tts." prefix turns into a subfolder. For example,
      // "tts.ja+A+<hash>" maps to SoundTemp\tts\ja+A+<hash>.wav. Dots inside language or talker
      // would create further subfolders.
      string wavfile = Path.Combine(Constz.Folder.SoundTemp, keyStr.Replace(".", "\\") + ".wav");
      if (!System.IO.Directory.Exists(Path.GetDirectoryName(wavfile)))
      {
        SharedFunction.CreateFolderCaseNotExists(Path.GetDirectoryName(wavfile));
      }

      //定期的なファイル削除
      var now = DateTime.Now;
      // Cleanup runs at most once every 30 minutes; the deadline starts at construction time, so
      // the first call cleans up.
      if (now.CompareTo(_nextTtsCleanUpTime) > 0)
      {
        _nextTtsCleanUpTime = now.AddMinutes(30);
        this.CleanUpTtsFolder();
      }

      // granted is the final path: the temporary WAV itself, or a file in folderpath with the
      // configured sound extension.
      var granted = wavfile;
      var ext = IXTERIX.Common.Constz.GetSoundFileExtention();
      if (!String.IsNullOrEmpty(folderpath))
      {
        granted = Path.Combine(folderpath, fnam.Replace(".", "\\") + ext);
      }
      // An existing file is a cache hit: the callback gets the path and false, and no engine runs.
      if (File.Exists(granted))
      {
        callback.Invoke(keyStr, granted, ttsText, false);
        return;
      }

      if (!System.IO.Directory.Exists(folderpath))
      {
        IXTERIX.Common.SharedFunction.CreateFolderCaseNotExists(folderpath);
      }

      //該当音声合成ツールを探す
      bool ret = false;
      // An engine that can speak but fails lets the next capable engine try; the first success is
      // logged to the sound list.
      foreach (var tts in _textSpeeches)
      {
        var score = tts.CanSpeak(language, talker);
        if (score > 0)
        {
          ret = tts.Speak(language, talker, ttsText, wavfile, addparam);
          if (ret)
          {
            this.addSoundList(Path.GetFileName(granted), language, ttsText);
            break;
          }
        }
      }
      // Conversion by target extension: .mp3 is encoded from the WAV with LAME at ABR 64, and .wav
      // is copied with overwrite.
      var dic = new Dictionary<string, Action>
      {
        {
          ".mp3",()=>{
            using (var reader = new NAudio.Wave.AudioFileReader(wavfile))
            using (var mp3Writer = new NAudio.Lame.LameMP3FileWriter(granted, reader.WaveFormat, NAudio.Lame.LAMEPreset.ABR_64, null))
            {
              reader.CopyTo(mp3Writer);
            }
          }
        },
          {
          ".wav",()=>{
            System.IO.File.Copy(wavfile, granted,true);
          }
        }
      };
      if (ret)
      {
        if (granted != wavfile)
        {
          // For any other extension nothing is written to granted, yet the callback still receives
          // that path.
          if (dic.ContainsKey(ext))
          {
            dic[ext].Invoke();
          }
        }
      }
      else granted = null;
      // The callback receives the key, the output path (null on failure), the text, and true only
      // when synthesis happened in this call.
      callback.Invoke(keyStr, granted, ttsText, ret);
    }
    private void addSoundList(string filename, string language, string text)
    {
      // Appends one line per synthesized file as name;language;text, creating the list file the
      // first time.
      var path = Path.Combine(Constz.Folder.SoundTemp, "SoundList.csv");
      var fc = new Func<string, System.IO.StreamWriter>(File.AppendText);
      if (!File.Exists(path))
      {
        fc = new Func<string, System.IO.StreamWriter>(File.CreateText);
      }
      using (var sw = fc(path))
      {
        sw.WriteLine($"{filename};{language};{text}");
      }
    }
    /// <summary>
    /// 音声合成文字列による合成ファイルの寿命を守るために掃除をします。
    /// </summary>
    private void CleanUpTtsFolder()
    {
      string cfgsect = _tags["CleanUpTtsFolder"];
      // Only files directly inside the tts folder are considered; subfolders are not scanned.
      var dir = Path.Combine(Constz.Folder.SoundTemp, "tts");
      if (!Directory.Exists(dir))
      {
        return;
      }

      // Files are sorted oldest first by last write time, so the oldest are deleted first.
      var files = Directory.GetFiles(dir).OrderBy(f => File.GetLastWriteTime(f)).ToArray();

      bool mustDelete = false;
      var sum = 0L;
      // 100 MB is 104,857,600 bytes; summing stops at the first file that pushes the total past
      // it.
      var max = 1024 * 1024 * 100L;//100MB
      foreach (var file in files)
      {
        var fi = new FileInfo(file);
        sum += fi.Length;
        if (sum > max)
        {
          mustDelete = true;
          break;
        }
      }
      if (mustDelete)
      {
        // Deletes a fifth of the file count, rounded down: 12 files give 2 deletions, and fewer
        // than 5 files give none even when over the limit.
        var deleteCount = files.Length / 5;//20％
        var counter = 0;
        for (int i = 0; i < deleteCount; i++)
        {
          try
          {
            // Failed deletions are ignored; only successful ones are counted and logged.
            File.Delete(files[i]);
            counter++;
          }
          catch
          { } //何かのせいで消せなくても無視する。
        }
        if (counter > 0)
        {
          Log.WriteEntry(cfgsect, $"音声合成一時ファイルを{counter}件削除しました。");
        }
      }
      return;
    }
    #endregion

    #region Disposable
    /// <summary>
    /// Guards against disposing the outputs and engines twice.
    /// </summary>
    private bool _disposed = false;

    /// <summary>
    /// アンマネージド資源を解放します。
    /// </summary>
    /// <param name="disposing">trueでマネージド資源を同時解放</param>
    protected virtual void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        // Outputs, speech engines and prompt selectors are disposed, and then the whole temporary
        // sound folder is deleted, so cached speech does not survive disposal.
        if (disposing)
        {
          foreach (var item in _outputs.Values)
          {
            // Events are unsubscribed before disposal so a disposed output no longer holds this
            // instance's handlers.
            item.ScriptPlayStart -= new ScriptPlayEventHandler(Output_ScriptPlayStart);
            item.ScriptPlayEnd -= new ScriptPlayEventHandler(Output_ScriptPlayEnd);
            item.Dispose();
          }

          foreach (var item in _textSpeeches)
          {
            item.Dispose();
          }

          foreach (var item in _promptSelectors)
          {
            item.Dispose();
          }
          //作業ファイルを抹消
          Common.SharedFunction.DeleteDirectory(Constz.Folder.SoundTemp, false);
        }

        _disposed = true;
      }
    }

    /// <summary>
    /// マネージド資源を解放します。
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
    }
    #endregion
  }
}
