/*
 * Hosts the touch-screen plugins and connects them to this window's layout and to other processes.
 * Loading the window opens a single-instance service, loads the plugins, and opens IPC links to
 * the schedule application and the broadcast program. It then starts the clock and runs the first
 * licence check. Plugins call back into the window through host proxies built in the constructor,
 * which hand requests to the first matching play manager, the business resolvers and the prompt
 * converters. Requests arriving over remoting threads are moved to the UI thread before anything
 * on screen changes. Closing stops the clock and the service, notifies the broadcast program and
 * disposes the remote host.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Broadcasting;
using IXTERIX.Broadcasting.FileLoader;
using IXTERIX.Broadcasting.Library;
using IXTERIX.Broadcasting.Proxies;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Net;
using IXTERIX.Plugin;
using IXTERIX.Plugin.HostTool;
using IXTERIX.Scripting;
using IXTERIX.TouchUi.Control;
using IXTERIX.TouchUi.DataViews;
using IXTERIX.Wcf;
using RemoteTranceObject;
using Condition = IXTERIX.Scripting.Condition;

namespace IXTERIX.TouchUi
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// 放送プログラムから受け取ったタッチ用プラグインを読み込み、自分のハンドラーで作った TouchPluginHostProxy を渡して画面を配置します。
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>手動放送への切り替え確認を表示中かどうか（ManualConfirmControl が解除します）</summary>
        internal static bool _manualConfirm = false;

        /// <summary>
        /// スケジュールアプリからの要求のうち、利用者の答え（"Manual"/"Schedule"）を ManualConfirmControl で付けてから
        /// IRemotePlayAgent に渡すもの（011 の RemotePlayCommand の TOUCHIACTIVE, MANUALOFF）
        /// </summary>
        private const int TouchUiActiveCommand = 111;
        /// <summary>
        /// Checked together with the constant above in Receiver_OnTrance; either command without an
        /// answer of "Manual" or "Schedule" opens the confirmation overlay instead of reaching the
        /// agent.
        /// </summary>
        private const int ManualOffCommand = 113;
        /// <summary>スケジュールアプリの「こんにちは」（同 HELLOTOUCHUI）</summary>
        private const int HelloTouchUiCommand = 118;
        /// <summary>ライセンスの残り日数をスケジュールアプリへ送るコマンド（同 TOUCHILICENSE）</summary>
        private const int LicenseCommand = 121;

        /// <summary>
        /// Log tags are looked up by method name, for example "LoadPlugins", and passed to
        /// Log.WriteEntry.
        /// </summary>
        private TagList _tags;
        /// <summary>
        /// Filled once in LoadPlugins and then sorted with PluginComparer, so the registration
        /// passes, the version dialog and SendInterPluginMessage all follow that sorted order.
        /// </summary>
        private List<ITouchPlugin> _plugins = new List<ITouchPlugin>();
        /// <summary>
        /// Kept in registration order with no duplicates; the first entry alone serves ConvertText,
        /// while the resolver host proxy asks every entry until one returns true.
        /// </summary>
        private List<IPromptConverter> _promptConverters = new List<IPromptConverter>();
        /// <summary>
        /// Asked in order by most handlers through Any or a loop, so the first resolver that
        /// reports success answers and the later ones are not asked.
        /// </summary>
        private List<IBusinessResolverWithUi> _businessResolvers = new List<IBusinessResolverWithUi>();
        private TouchPluginHostProxy _host;
        private PlayManagerClientHostProxy _playManagerHost;
        private BusinessResolverHostProxy _businessResolverHost;
        private ScriptSourceProxy _scriptSource;
        /// <summary>
        /// Only the first plugin that implements IPlayManagerClient is kept here; later ones are
        /// still released and given the clock panel, but they get no host play requests, stop
        /// button or schedule-mode changes.
        /// </summary>
        private IPlayManagerClient _playManager;
        /// <summary>
        /// The first plugin that is an IRemotePlayAgent; while this is null the schedule link is
        /// never set up and licence days are not forwarded.
        /// </summary>
        private IRemotePlayAgent _remotePlayAgent;
        /// <summary>
        /// The one object published under "message" on the remoting side; both setup methods share
        /// it, and only SetupRemotePlayAgent subscribes it to OnTrance.
        /// </summary>
        private ClassFileInfo _receiver;
        /// <summary>
        /// Proxy to the broadcast program; it stays null if SetupBroadcastServerLink fails before
        /// assigning it, which is why MainWindow_Closed uses ?. on it.
        /// </summary>
        private ClassFileInfo _serverLink;
        /// <summary>
        /// The only grid keys that Register and ShowRegisterd accept; any other key makes them
        /// return false.
        /// </summary>
        private Dictionary<string, Grid> _grids;
        private ObservableCollection<SettingItemView> _settingItems = new ObservableCollection<SettingItemView>();
        /// <summary>
        /// Raised by one on each ShowRegisterd call and never reset, so the block shown most
        /// recently sits above the others in its grid.
        /// </summary>
        private int _zIndex = 0;
        private WcfService _wcfService;
        private ServiceHost _serviceHost;
        /// <summary>
        /// These four overlays are created hidden in the constructor and are added to the "Overlay"
        /// grid the first time ShowRegisterd shows them.
        /// </summary>
        private ExitConfirmControl _exitConfirmControl;
        private OfflineControl _offlineControl;
        private ManualConfirmControl _manualConfirmControl;
        private WarnLicenseExpirationControl _warnLicenseControl;

        /// <summary>
        /// Only builds objects and wires events; the service, the plugins, the IPC channels and the
        /// clock start later in MainWindow_Loaded.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            this._tags = new TagList(this.GetType().FullName);

            // RegisterMain のタブは sortnum 順に「放送」と「設定」の間へ入る
            this.MainTab.Tag = int.MinValue;
            this.SettingTab.Tag = int.MaxValue;
            this.SettingList.ItemsSource = this._settingItems;
            this.SettingList.SelectionChanged += this.SettingList_SelectionChanged;
            // Grid keys used by plugins in Register and ShowRegisterd.
            this._grids = new Dictionary<string, Grid> { { "Main", this.MainGrid }, { "Overlay", this.OverlayGrid }, { "SecondBar", this.SecondBarGrid } };

            this._scriptSource = new ScriptSourceProxy(Client.Remote.ScriptSyncer);
            // A prompt counts as converted when any converter returns true; the converters are
            // asked in registration order.
            this._businessResolverHost = new BusinessResolverHostProxy((varp, args) => this._promptConverters.Any(c => c.Convert(varp, args)));
            // Each resolver lambda passes ConvertText along, so resolvers translate text through
            // the first prompt converter; the key query returns the first non-empty key, or ""
            // when no resolver gives one.
            this._playManagerHost = new PlayManagerClientHostProxy(this.ApplyCondition, null, null, this.ConvertVariable,
                (business, searchinfo, getVariables, funcConvert, panel, changed) => this._businessResolvers.Any(r => r.ShowFillBlankBusiness(business, searchinfo, getVariables, funcConvert, panel, this.ConvertText, changed)),
                null, this.QueryDefaultVariable,
                (business, key, hint) => this._businessResolvers.Select(r => r.QueryVariableKey(business, key, hint, this.ConvertText)).FirstOrDefault(k => !string.IsNullOrEmpty(k)) ?? "",
                (business, searchinfo, callback) => this._businessResolvers.Any(r => r.GetVariables(business, searchinfo, this.ConvertText, callback)),
                (business, searchinfo, paramKey, getVariables, funcConvert, changed) => this._businessResolvers.Any(r => r.SelectVariable(business, searchinfo, paramKey, getVariables, funcConvert, this.ConvertText, changed)),
                (business, searchinfo, dtValue, getVariables, funcConvert, changed) => this._businessResolvers.Any(r => r.ModifyTime(business, searchinfo, dtValue, getVariables, funcConvert, this.ConvertText, changed)),
                this.GetAllVariables,
                callback => this._businessResolvers.Any(r => r.GetColumns(callback)));
            // Every plugin receives this proxy in Release, so these window methods are the
            // callbacks a plugin can reach; it also learns the first play manager later through
            // RegisterPlayManager.
            this._host = new TouchPluginHostProxy(() => XamlParts.Instance, () => this._scriptSource, this.Register, this.ShowRegisterd, this.RegisterMain, this.RegisterSetting, this.SendInterPluginMessage, this.ExitAppAsync, this.ApplyCondition, this.ConvertVariable, this.ScheduleModeIsEnabledChange, this.ScheduleImportSelect, this.GetAllVariables, this.Close, this.ScheduleNameEdit, this.ScheduleOffsetEdit, null, null, null);

            this._exitConfirmControl = new ExitConfirmControl() { Visibility = Visibility.Hidden };
            // Only this event actually closes the window after an exit request; ExitAppAsync just
            // shows the confirmation.
            this._exitConfirmControl.CloseRequest += (sender, e) => this.Close();
            // 終了をやめたとき、表示していた手動放送の確認を出し直す
            this._exitConfirmControl._manualModeCheck = () => { if (_manualConfirm) this.ShowRegisterd(null, "Overlay", this._manualConfirmControl); };
            this._offlineControl = new OfflineControl() { Visibility = Visibility.Hidden };
            this._offlineControl.CloseRequest += (sender, e) => this._offlineControl.Visibility = Visibility.Hidden;
            this._manualConfirmControl = new ManualConfirmControl(this.ActivateWindow) { Visibility = Visibility.Hidden };
            this._warnLicenseControl = new WarnLicenseExpirationControl(null) { Visibility = Visibility.Hidden };

            // 二重起動された側からの "Window.Active" を受ける
            this._wcfService = new WcfService();
            // The service event may arrive on a thread other than the UI thread, so activation is
            // posted through the Dispatcher.
            this._wcfService.ReportEvent += (sender, e) => { if (e.Message == "Window.Active") this.Dispatcher.BeginInvoke(new Action(this.ActivateWindow)); };
            this._serviceHost = new ServiceHost(this._wcfService);
            // The endpoint is only configured here; Open runs in MainWindow_Loaded, where a
            // failure is logged and startup goes on.
            this._serviceHost.AddServiceEndpoint(typeof(IWcfService), new NetTcpBinding(), "net.tcp://localhost:8099/TouchUi");

            // Does not close directly; it queues the exit confirmation overlay.
            this.ButtonExit.Click += (sender, e) => this.ExitAppAsync();
            this.ButtonStop.Click += this.ButtonStop_Click;
            this.ButtonVersion.Click += this.ButtonVersion_Click;
            // These events show or hide the offline overlay; both handlers post to the Dispatcher
            // because the events can come from another thread.
            Client.Remote.Host.Connected += this.Host_Connected;
            Client.Remote.Host.Disconnected += this.Host_Disconnected;
            this.Loaded += this.MainWindow_Loaded;
            this.Closed += this.MainWindow_Closed;
        }

        /// <summary>
        /// The order matters: plugins load first so that _remotePlayAgent is known, the schedule
        /// link runs next so that the shared _receiver is created with its OnTrance handler, and
        /// the clock starts only after that.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var tag = this._tags["MainWindow_Loaded"];
            try
            {
                this._serviceHost.Open();
            }
            catch (Exception ex)
            {
                Log.WriteEntry(tag, "WCFサービスを開始できませんでした。" + ex.Message, LogLevel.Warning);
            }

            this.LoadPlugins();
            this.SetupRemotePlayAgent();
            this.SetupBroadcastServerLink();

            Client.Clock.Register(new ProcessCheckTimer(this.ClockTimer));
            Client.Clock.Start();
            // atFirstTime is true only for this startup call; later checks come from ClockTimer
            // with false.
            this.CheckLicense(true);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // The clock is stopped first so that ClockTimer posts nothing more to a window that is
            // closing.
            Client.Clock.Stop();
            try
            {
                this._serviceHost.Close();
            }
            catch { }
            // Failures are ignored because the broadcast program may already be gone or never have
            // been linked.
            try
            {
                // 放送プログラムに終了を知らせる
                this._serverLink?.MessageTrance(ClassFileInfo.Command.Shutdown, "Shutdown");
            }
            catch { }
            Client.Remote.Host.Dispose();
        }

        #region プラグイン
        /// <summary>
        /// Constz.Folder.TouchUi\Plugins に受け取ったプラグインを読み込み、各機能を登録してから初期化します。
        /// </summary>
        private void LoadPlugins()
        {
            var tag = this._tags["LoadPlugins"];
            // A plugin that cannot be created is logged, and loading goes on with the next one.
            foreach (var info in PluginInfo<ITouchPlugin>.FindPlugins(Path.Combine(Constz.Folder.TouchUi, FileKey.Plugin)))
            {
                try
                {
                    var plugin = info.CreateInstance();
                    plugin.Release(this._host);
                    this._plugins.Add(plugin);
                }
                catch (Exception ex)
                {
                    try
                    {
                        // The exception is thrown only to be caught just below as a BaseException,
                        // so the cause is wrapped with code 2030 and written through
                        // Log.WriteException.
                        throw new PluginLoadException<ITouchPlugin>(LogLevel.Error, 2030, string.Format("プラグイン「{0}」のインスタンスを生成できませんでした。", Path.GetFileName(info.Location)), info, ex);
                    }
                    catch (BaseException bex)
                    {
                        Log.WriteException(bex);
                    }
                }
            }
            // Sorting happens before registration, so "first converter", "first play manager" and
            // "first remote agent" all mean first in PluginComparer order.
            this._plugins.Sort(new PluginComparer());

            // The second pass registers each plugin's capabilities; Initialize has not run for any
            // plugin yet.
            foreach (var plugin in this._plugins)
            {
                var converterSupport = plugin as IPromptConverterSupport;
                if (converterSupport != null)
                {
                    var converters = new List<IPromptConverter>();
                    converterSupport.RegisterRequest(converters);
                    // Skips converters that are already registered, so an instance offered by two
                    // plugins is added and initialized once.
                    foreach (var converter in converters.Where(c => !this._promptConverters.Contains(c)))
                    {
                        this._promptConverters.Add(converter);
                        converter.Initialize();
                    }
                }
                var businessSupport = plugin as IBusinessClientSupport;
                if (businessSupport != null)
                {
                    var resolvers = new List<IBusinessResolverWithUi>();
                    businessSupport.RegisterRequest(resolvers);
                    foreach (var resolver in resolvers.Where(r => !this._businessResolvers.Contains(r)))
                    {
                        this._businessResolvers.Add(resolver);
                        // Each new resolver gets the shared resolver host, whose prompt conversion
                        // asks every registered converter.
                        resolver.Release(this._businessResolverHost);
                    }
                }
                var playManager = plugin as IPlayManagerClient;
                if (playManager != null)
                {
                    playManager.Release(this._playManagerHost);
                    // 最初のプレイマネージャーがホストの再生要求を受ける（プロキシが持てるのは一つ）
                    if (this._playManager == null)
                    {
                        this._playManager = playManager;
                        this._host.RegisterPlayManager(playManager);
                    }
                }
                // Keeps the first plugin in sorted order that implements IRemotePlayAgent; the
                // cast gives null for the others, so the field stays null until one matches.
                if (this._remotePlayAgent == null)
                {
                    this._remotePlayAgent = plugin as IRemotePlayAgent;
                }
                // RegisterClient は Release(IRemotingClientHost) も呼ぶ
                if (plugin is IRemotingClient)
                {
                    Client.Remote.Host.RegisterClient((IRemotingClient)plugin);
                }
                if (plugin is IClockSupport)
                {
                    // Registered before the clock starts in MainWindow_Loaded.
                    Client.Clock.Register((IClockSupport)plugin);
                }
            }

            // The third pass initializes plugins only after every capability is registered. A
            // plugin that throws is logged with code 2031 at warning level, and the others still
            // initialize.
            foreach (var plugin in this._plugins)
            {
                try
                {
                    plugin.Initialize();
                    if (plugin is IPlayManagerClient)
                    {
                        ((IPlayManagerClient)plugin).GetClockPanel(this.ClockPanel);
                    }
                    Log.WriteEntry(tag, string.Format("プラグイン「{0}」を初期化しました。", plugin.GetType().FullName));
                }
                catch (Exception ex)
                {
                    try
                    {
                        throw new PluginException(LogLevel.Warning, 2031, string.Format("プラグイン「{0}」の初期化中にエラーが発生しました。", plugin.GetType().FullName), plugin, ex);
                    }
                    catch (BaseException bex)
                    {
                        Log.WriteException(bex);
                    }
                }
            }
        }

        /// <summary>
        /// スケジュールアプリ（005）が IRemotePlayAgent（011）に届くよう .NET Remoting (IPC) を用意します。
        /// 受信 ipc://ai200ml_from_schedule_to_ui/message、送信先 ipc://ai200ml_from_ui_to_schedule/message
        /// </summary>
        private void SetupRemotePlayAgent()
        {
            // Without an agent the schedule channels are not registered and _receiver stays null,
            // so SetupBroadcastServerLink creates a receiver with no handler.
            if (this._remotePlayAgent == null)
            {
                return;
            }
            try
            {
                // This server channel keeps the default channel name; the one in
                // SetupBroadcastServerLink sets its own name so that both can be registered
                // without a name clash.
                ChannelServices.RegisterChannel(new IpcServerChannel("ai200ml_from_schedule_to_ui"), true);
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);

                this._receiver = new ClassFileInfo();
                this._receiver.OnTrance += this.Receiver_OnTrance;
                // Publishing the receiver under "message" lets the other process call
                // MessageTrance on it, which raises OnTrance here on a remoting thread.
                RemotingServices.Marshal(this._receiver, "message", typeof(ClassFileInfo));

                this._remotePlayAgent.Setup((ClassFileInfo)Activator.GetObject(typeof(ClassFileInfo), "ipc://ai200ml_from_ui_to_schedule/message"));
                // Any failure in this chain is only logged, so the agent may be left without a
                // sender, or the confirmation control without an agent.
                this._manualConfirmControl.Attach(this._remotePlayAgent);
            }
            catch (Exception ex)
            {
                Log.WriteEntry(this._tags["SetupRemotePlayAgent"], "スケジュールアプリとの通信を準備できませんでした。" + ex.Message, LogLevel.Warning);
            }
        }

        /// <summary>
        /// 放送プログラム（008）との .NET Remoting (IPC)。受信 ipc://ai200ml_from_core_to_ui/message（受信オブジェクトは
        /// スケジュールアプリ用と共用）、送信先 ipc://ai200ml_from_ui_to_core/message。起動時に「ここにいるよ」を送ります。
        /// </summary>
        private void SetupBroadcastServerLink()
        {
            try
            {
                // The explicit name "ipc core" keeps this server channel from colliding with the
                // one registered by SetupRemotePlayAgent.
                var props = new Dictionary<string, string> { { "name", "ipc core" }, { "portName", "ai200ml_from_core_to_ui" } };
                ChannelServices.RegisterChannel(new IpcServerChannel(props, null), true);
                // The client channel may already exist from SetupRemotePlayAgent under the default
                // name "ipc client", and registering it again would throw.
                if (ChannelServices.GetChannel("ipc client") == null)
                {
                    ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                }
                // The receiver created here has no OnTrance handler, and Receiver_OnTrance also
                // returns at once when there is no agent.
                if (this._receiver == null)
                {
                    this._receiver = new ClassFileInfo();
                    RemotingServices.Marshal(this._receiver, "message", typeof(ClassFileInfo));
                }
                this._serverLink = (ClassFileInfo)Activator.GetObject(typeof(ClassFileInfo), "ipc://ai200ml_from_ui_to_core/message");
                // Announces this program to the broadcast program; if the send fails, the error is
                // logged and _serverLink stays assigned.
                this._serverLink.MessageTrance(ClassFileInfo.Command.MessageBoxKokoniIruyo, "Here");
            }
            catch (Exception ex)
            {
                Log.WriteEntry(this._tags["SetupBroadcastServerLink"], "放送プログラムとの通信を準備できませんでした。" + ex.Message, LogLevel.Warning);
            }
        }

        /// <summary>
        /// Runs on a remoting thread, so only the confirmation branch, which touches controls, is
        /// posted to the Dispatcher.
        /// </summary>
        private void Receiver_OnTrance(ClassFileInfo.ClassFileInfoEventArg e)
        {
            if (this._remotePlayAgent == null)
            {
                return;
            }
            // For example, command 111 with an empty message opens the confirmation and nothing is
            // forwarded, while 111 with "Manual" goes straight to RemoteExec; other commands are
            // always forwarded.
            if ((e.Command == TouchUiActiveCommand || e.Command == ManualOffCommand) && e.Message != "Manual" && e.Message != "Schedule")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The flag stays set until ManualConfirmControl clears it, and the exit
                    // confirmation reads it to show this overlay again.
                    _manualConfirm = true;
                    this._manualConfirmControl.SetCommand(e.Command);
                    this.ShowRegisterd(null, "Overlay", this._manualConfirmControl);
                }));
                return;
            }
            this._remotePlayAgent.RemoteExec(e.Command, e.Value, e.Message, e.Param);
            // 起動時に送った残り日数はリンク前で届かないので、スケジュールアプリの「こんにちは」に起動時と同じ確認で送り直す
            if (e.Command == HelloTouchUiCommand)
            {
                // Sends the same value as the startup check, because atFirstTime is true here as
                // well.
                this._remotePlayAgent.RemoteExec(LicenseCommand, AuthLicense.GetAuthLicense().CheckLicenseExpiration(this, DateTime.Now, true), null, null);
            }
        }
        #endregion

        #region ITouchPluginHost のハンドラー
        /// <summary>
        /// Runs on the UI thread through Invoke and returns false for a null block, a null key or
        /// an unknown key. Registering the same block again is harmless, because it is added only
        /// once.
        /// </summary>
        private bool Register(ITouchPlugin plugin, string gridKey, FrameworkElement block)
        {
            return this.Dispatcher.Invoke(() =>
            {
                Grid grid;
                if (block == null || gridKey == null || !this._grids.TryGetValue(gridKey, out grid))
                {
                    return false;
                }
                if (!grid.Children.Contains(block))
                {
                    grid.Children.Add(block);
                }
                return true;
            });
        }

        /// <summary>
        /// グリッドに置いた（未登録なら置いてから）ブロックを表示し、いちばん手前にします。
        /// </summary>
        private bool ShowRegisterd(ITouchPlugin plugin, string gridKey, FrameworkElement block)
        {
            // A block that is already a tab's content opens that tab and is never placed in a
            // grid.
            return this.Dispatcher.Invoke(() =>
            {
                // RegisterMain でタブにしたブロックはそのタブを開く（グリッドには置けない）
                var tab = this.MainTabs.Items.OfType<TabItem>().FirstOrDefault(t => t.Content == block);
                if (tab != null)
                {
                    this.MainTabs.SelectedItem = tab;
                    return true;
                }
                // Register adds the block if it is not yet in the grid, so one call both places
                // and shows it.
                if (!this.Register(plugin, gridKey, block))
                {
                    return false;
                }
                block.Visibility = Visibility.Visible;
                // Example: with _zIndex at 4, this block gets 5 and covers blocks shown earlier in
                // the same grid.
                Panel.SetZIndex(block, ++this._zIndex);
                // Main-grid blocks sit in the broadcast tab, so that tab is selected to make them
                // visible.
                if (gridKey == "Main")
                {
                    this.MainTabs.SelectedItem = this.MainTab;
                }
                return true;
            });
        }

        private bool RegisterMain(ITouchPlugin plugin, FrameworkElement block, string title, string imageKey, int sortnum)
        {
            return this.Dispatcher.Invoke(() =>
            {
                var header = new StackPanel() { Orientation = Orientation.Horizontal };
                // A missing image leaves the header as the title alone.
                var image = XamlParts.CreateInstance(imageKey);
                if (image != null)
                {
                    image.Height = 32;
                    header.Children.Add(image);
                }
                header.Children.Add(new TextBlock() { Text = title, VerticalAlignment = VerticalAlignment.Center });
                var tab = new TabItem() { Header = header, Content = block, Tag = sortnum };
                // The insert index counts tabs whose Tag is at or below sortnum. With tags
                // [MinValue, 10, MaxValue], sortnum 5 gives index 1, before the tab tagged 10, and
                // sortnum 10 gives 2, after it, so equal numbers keep registration order.
                this.MainTabs.Items.Insert(this.MainTabs.Items.OfType<TabItem>().Count(t => (int)t.Tag <= sortnum), tab);
                return true;
            });
        }

        private bool RegisterSetting(ITouchPlugin plugin, string title, Action callbackOnSelect, FrameworkElement block)
        {
            // Always returns true; items appear in the order plugins register them.
            this.Dispatcher.Invoke(() => this._settingItems.Add(new SettingItemView(title, callbackOnSelect, block)));
            return true;
        }

        private void SettingList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = this.SettingList.SelectedItem as SettingItemView;
            if (item == null)
            {
                return;
            }
            // The plugin's callback runs before its page is shown, so it can prepare the block
            // first.
            if (item.Action != null)
            {
                item.Action();
            }
            this.SettingContent.Content = item.Block;
            // ページ自身の「隠す」ボタンで隠れていても、選び直したら表示する
            if (item.Block != null)
            {
                item.Block.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// target はプラグインの Id です。
        /// </summary>
        private bool SendInterPluginMessage(ITouchPlugin plugin, int target, int message, object data, List<object> results)
        {
            // Finds the first plugin whose Id matches; with no match, or when the receiver
            // declines, the result is false and results is left untouched.
            var receiver = this._plugins.FirstOrDefault(p => p.Id == target);
            return receiver != null && receiver.OnInterPluginMessageRecieved(plugin, message, data, results);
        }

        private void ExitAppAsync()
        {
            // Returns at once; the overlay is shown later on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Hidden so the exit confirmation stands alone; _manualModeCheck shows it again if
                // the exit is cancelled.
                this._manualConfirmControl.Visibility = Visibility.Hidden;
                this.ShowRegisterd(null, "Overlay", this._exitConfirmControl);
            }));
        }

        private bool ConvertVariable(Business business, VariablePrompt varp)
        {
            // True once the first resolver converts the prompt; later resolvers are skipped.
            return this._businessResolvers.Any(r => r.ConvertVariable(business, varp));
        }

        private bool ApplyCondition(Business business, Condition condition, out bool result)
        {
            foreach (var resolver in this._businessResolvers)
            {
                // The resolver that handles the condition sets result; the loop stops there.
                if (resolver.ApplyCondition(business, condition, out result))
                {
                    return true;
                }
            }
            // どのリゾルバも扱わない条件は成立とする（放送サーバーと同じ）
            result = true;
            // false tells the caller that no resolver handled the condition, while result is still
            // true.
            return false;
        }

        /// <summary>
        /// リゾルバに渡す文言変換（最初のプロンプトコンバーター）
        /// </summary>
        private string ConvertText(string paramKey, string defaultText)
        {
            // Only the first converter in registration order is used; with none registered,
            // defaultText comes back unchanged.
            var converter = this._promptConverters.FirstOrDefault();
            return converter != null ? converter.Convert(paramKey, defaultText) : defaultText;
        }

        private KeyValuePair<string, string> QueryDefaultVariable(Business business, Dictionary<string, string> searchinfo)
        {
            foreach (var resolver in this._businessResolvers)
            {
                var pair = resolver.QueryDefaultVariable(business, searchinfo, this.ConvertText);
                if (!string.IsNullOrEmpty(pair.Key))
                {
                    return pair;
                }
            }
            // Returned when no resolver gives a non-empty key.
            return new KeyValuePair<string, string>("", "");
        }

        private void GetAllVariables(Action<Dictionary<string, List<string>>> callback)
        {
            // Any is used only to stop after the first resolver that returns true; the result is
            // discarded, so the callback may never run when no resolver handles the request.
            this._businessResolvers.Any(r => r.GetAllVariables(this.ConvertText, callback));
        }

        /// <summary>
        /// スケジュール放送中はプレイマネージャーの手動再生を止める
        /// </summary>
        private void ScheduleModeIsEnabledChange(bool status)
        {
            if (this._playManager != null)
            {
                // Runs on the UI thread; the call is ignored when no play manager was loaded.
                this.Dispatcher.Invoke(() => this._playManager.ChangeScheduleON(status));
            }
        }

        private void ScheduleImportSelect(Action<string> callback)
        {
            // ShowDialog inside Invoke blocks the calling thread until the dialog closes; the
            // callback receives whatever the dialog passes to it.
            this.Dispatcher.Invoke(() => new ImportModeSelectWindow(callback) { Owner = this }.ShowDialog());
        }

        private void ScheduleNameEdit(string[] name, Action<Dictionary<string, string>> callback)
        {
            // Both edit windows receive OpenKeyboard so they can bring up the touch keyboard.
            this.Dispatcher.Invoke(() => new Window.ScheduleNameEditWindow(name, callback, this.OpenKeyboard) { Owner = this }.ShowDialog());
        }

        private void ScheduleOffsetEdit(Dictionary<string, string> list, Action<Dictionary<string, string>> callback)
        {
            this.Dispatcher.Invoke(() => new Window.ScheduleOffsetEditWindow(list, callback, this.OpenKeyboard) { Owner = this }.ShowDialog());
        }
        #endregion

        /// <summary>
        /// タッチキーボードを開く（編集画面が Windows の自動表示設定がオンのときに呼ぶ）
        /// </summary>
        private void OpenKeyboard()
        {
            try
            {
                // Any failure to start the keyboard is ignored, so editing goes on without it.
                Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"microsoft shared\ink\TabTip.exe"));
            }
            catch { }
        }

        private void ActivateWindow()
        {
            // A minimized window comes back maximized, while other states are left as they are
            // before activation.
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Maximized;
            }
            this.Activate();
        }

        private void Host_Connected(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => this._offlineControl.Visibility = Visibility.Hidden));
        }

        private void Host_Disconnected(object sender, EventArgs e)
        {
            // Shows the offline overlay in front of the others; Host_Connected only hides it
            // again.
            this.Dispatcher.BeginInvoke(new Action(() => this.ShowRegisterd(null, "Overlay", this._offlineControl)));
        }

        /// <summary>
        /// 放送中のラインを登録したプレイマネージャーで止める（スケジュールアプリからの放送なら 011 が withRemote を付ける）
        /// </summary>
        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            if (this._playManager == null)
            {
                return;
            }
            // Stops every line the first play manager reports as playing, passing false for the
            // second argument.
            foreach (var line in this._playManager.GetNowPlayingLineIndexes())
            {
                this._playManager.StopPlaying(line, false);
            }
        }

        private void ButtonVersion_Click(object sender, RoutedEventArgs e)
        {
            // The application line comes first, then plugins in sorted order, and plugins without
            // AssemblyInfo are left out.
            var lines = new List<string>() { string.Format("{0} version {1}", Constz.AssemblyInfo.Title, Constz.AssemblyInfo.Version) };
            lines.AddRange(this._plugins.Where(p => p.AssemblyInfo != null).Select(p => string.Format("{0} version {1}", p.AssemblyInfo.Title, p.AssemblyInfo.Version)));
            new VersionWindow(string.Join(Environment.NewLine, lines)) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// 毎秒：時計を進め、日付が変わったらライセンスの期限を確かめる
        /// </summary>
        private void ClockTimer()
        {
            // The clock text is posted to the UI thread because this runs from the clock timer.
            this.Dispatcher.BeginInvoke(new Action(() => this.ClockText.Text = DateTime.Now.ToString("HH:mm:ss")));
            if (AuthLicense.GetAuthLicense().IsShouldCheck(DateTime.Now))
            {
                // CheckLicense may show an overlay or close the window, so it is posted to the UI
                // thread.
                this.Dispatcher.BeginInvoke(new Action(() => this.CheckLicense(false)));
            }
        }

        /// <summary>
        /// 残り日数をスケジュールアプリへ知らせ、90日を切ったら警告、切れていたら再認証（できなければ終了）
        /// </summary>
        private void CheckLicense(bool atFirstTime)
        {
            var license = AuthLicense.GetAuthLicense();
            // Any positive count shows the warning, so when a positive value is returned is
            // decided inside CheckLicenseExpiration; zero shows nothing.
            var days = license.CheckLicenseExpiration(this, DateTime.Now, atFirstTime);
            if (this._remotePlayAgent != null)
            {
                // Sent before the branches below, so the schedule application receives the count
                // even when it is zero or negative.
                this._remotePlayAgent.RemoteExec(LicenseCommand, days, null, null);
            }
            if (days > 0)
            {
                // For example, days = 30 fills in the text with 30 and brings the warning to the
                // front of the overlay grid.
                this._warnLicenseControl.DayValue.Text = string.Format("ライセンスの有効期限まであと{0}日です。", days);
                this.ShowRegisterd(null, "Overlay", this._warnLicenseControl);
            }
            else if (days < 0 && !license.ReAuth(this))
            {
                // Reached only when days is negative and ReAuth returns false; closing runs
                // MainWindow_Closed, which notifies the broadcast program.
                this.Close();
            }
        }
    }
}
