/*
 * Runs the broadcast server's main window and links it to a peer UI process over two channels. The
 * constructor builds a net.tcp WCF host and wires the events. Loaded opens that host, publishes a
 * remoted receiver on an IPC server channel, sets up logging from settings, registers clock
 * timers, fills the menu, runs Init on a worker thread and then tells the peer it is ready. Peer
 * commands arrive in _receiver_OnTrance, which sets _onRemoting, replies through _sender and
 * shows, hides, converts or closes. While _onRemoting is true, closing only hides the window;
 * shutdown retries stopping the broadcaster through TimerClose.
 */
namespace IXTERIX.BroadcastServer {
    using System;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Diagnostics;
    using System.Text;
    using System.Windows.Data;
    using System.IO;
    using IXTERIX.BroadcastServer.Authorization;
    using IXTERIX.Broadcasting;
    using static IXTERIX.BroadcastServer.Constz;
    using IXTERIX.BroadcastServer.Properties;
    using IXTERIX.BroadcastServer.DataViews;
    using IXTERIX.Broadcasting.Library;
    using IXTERIX.Logs;
    using IXTERIX.Plugin;
    using IXTERIX.Scripting;
    using IXTERIX.Util;
    using IXTERIX.Exceptions;
    using IXTERIX.Events;
    using IXTERIX.Wcf;
    using IXTERIX.Wpf.Controls;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Ipc;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Lifetime;
    using System.Collections.Generic;

    /// <summary>
    /// AIMサーバのメニューフォーム
    /// </summary>
    public partial class MainWindow : Window {
        private Broadcaster _broadcaster;
        /// <summary>
        /// Assigned only after Init succeeds. BeginConvert takes it out while a conversion runs, so
        /// a null value here also means the converter is busy, and CanConvert reads it that way.
        /// </summary>
        private Converter _converter;
        private LogDispatcher _dispatcher;
        private TagList _tags;
        private AssemblyLogHelper _assemblyLogHelper;
        private ApplicationView _appView;
        private ObservableCollection<MenuItemView> _mainMenuItems;
        private DateTime _lastTick = DateTime.MinValue;
        private bool _isInitialized;
        /// <summary>
        /// Null until the first close request passes the remoting check. It then marks the start of
        /// the graceful-stop window measured against ClosingLimitSeconds.
        /// </summary>
        private DateTime? _closeStaredTime;
        /// <summary>
        /// The window state last recorded by Window_SizeChanged. WcfService_ReportEvent restores it
        /// when the window is minimized.
        /// </summary>
        private WindowState _beforeWindowState;
        private WcfService _wcfService;
        private ServiceHost _serviceHost;
        //RemoteTranceObjectクラスの開始部分
        //Remoting用の必要なオブジェクト
        //サーバ側
        private IpcServerChannel _server;
        //クライアント側
        private IpcClientChannel _client;
        /// <summary>
        /// Proxy to the peer's remoted object, created on the first handshake command. It stays
        /// null until then, so sends from Loaded and BeginConvert check it first.
        /// </summary>
        private RemoteTranceObject.ClassFileInfo _sender;
        /// <summary>
        /// Instance published under "message" on the IPC server channel. Its OnTrance event
        /// delivers every peer command.
        /// </summary>
        private RemoteTranceObject.ClassFileInfo _receiver = null;
        private ObjRef _ref = null;

        private System.Timers.Timer TimerInit = new System.Timers.Timer {
            Interval = 250,
            AutoReset = true
        };
        /// <summary>
        /// Fires every 250 and repeats until it is stopped. Each tick calls Close again so that
        /// MainWindow_Closing can retry the broadcaster stop.
        /// </summary>
        private System.Timers.Timer TimerClose = new System.Timers.Timer {
            Interval = 250,
            AutoReset = true
        };

        /// <summary>
        /// True once the client channel to the peer is set up. While set, Closing hides instead of
        /// closing, and the process check may close the window.
        /// </summary>
        private bool _onRemoting = false;
        /// <summary>
        /// Set at the end of Loaded. The receiver sends Ready on a handshake only after this, and
        /// Loaded sends Ready itself for a handshake that came earlier.
        /// </summary>
        private bool _onInitialized = false;

        /// <summary>
        /// 本サーバのメニューフォームの新しいインスタンスを作成し初期化します。
        /// </summary>
        public MainWindow() {
            this.InitializeComponent();

            //WCFサービスのホストを作成
            this._wcfService = new WcfService();
            // Built around an existing service instance, so every WCF call reaches this
            // _wcfService and raises ReportEvent here. The host is opened in Loaded, not here.
            this._serviceHost = new ServiceHost(this._wcfService);
            var binding = new NetTcpBinding();
            this._serviceHost.AddServiceEndpoint(typeof(IWcfService), binding, "net.tcp://localhost:8098/BroadcastServer");
            this.Loaded += new RoutedEventHandler(this.MainWindow_Loaded);
            this.Closing += new CancelEventHandler(this.MainWindow_Closing);
            this.Closed += new System.EventHandler(this.MainWindow_Closed);
            this.Clock.MinuteChanged += new TickEventHandler(this.Clock_MinuteChanged);
            this.MainMenu.SelectionChanged += new SelectionChangedEventHandler(this.MainMenu_SelectionChanged);
            this._wcfService.ReportEvent += new WcfService.ReportEventEventHandler(this.WcfService_ReportEvent);
            // Keyed by this type's full name; the indexer hands out a log tag for each method name
            // used below.
            this._tags = new TagList(new string[] { this.GetType().FullName });
            this._mainMenuItems = new ObservableCollection<MenuItemView>();
            // The broadcaster gets the same collection that Loaded later binds to MainMenu.
            this._broadcaster = new Broadcaster(this._mainMenuItems);
            this._broadcaster.ScriptPlayStart += this._broadcaster_ScriptPlayStart;
            this._broadcaster.ScriptPlayEnd += this._broadcaster_ScriptPlayEnd;

            // TimerClose is started only from MainWindow_Closing.
            this.TimerClose.Elapsed += new ElapsedEventHandler(this.TimerClose_Elapsed);

            // Centers the window on the primary screen as a fallback; Loaded may replace this with
            // the saved rectangle.
            var size = new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            this.Left = (size.Width - this.Width) / 2;
            this.Top = (size.Height - this.Height) / 2;
        }

        /// <summary>ウィンドウ幅変更時のイベントハンドラです。</summary>
        /// <param name="sender">サンダー オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            this._beforeWindowState = this.WindowState;
        }

        private void _broadcaster_ScriptPlayStart(object sender, ScriptPlayEventArgs e) {
            // Shows the title of the first play entry, so PlayInfo must hold at least one item or
            // the index throws.
            this.SetStatusText(string.Format("放送中「{0}」", e.PlayInfo[0].FixedScript.Title));
            this.Indicator.On();
        }

        private void _broadcaster_ScriptPlayEnd(object sender, ScriptPlayEventArgs e) {
            this.SetStatusText("");
            this.Indicator.Off();
        }

        /// <summary>
        /// Polled through the ProcessCheckTimer registered on Server.Clock. It only acts while
        /// linked to the peer, and closes the window once neither of the two watched process names
        /// is running.
        /// </summary>
        private void timer() {
            if (this._onRemoting == true) {
                var processes    = System.Diagnostics.Process.GetProcessesByName("AIM.TouchUi");
                var processVshost = System.Diagnostics.Process.GetProcessesByName("AIM.TouchUi.vshost");
                if (processes.Count() == 0 && processVshost.Count() == 0) {

                    //BSが稼働中で、TUが落ちたらBSも落とす
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        // The flag is cleared inside the same dispatched action before Close,
                        // because MainWindow_Closing would otherwise just hide the window.
                        this._onRemoting = false;
                        this.Close();
                    }));
                }
            }
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e) {
            var tag = this._tags["MainWindow_Loaded"];

            // Opened before the IPC setup and outside its try, so a failure here ends Loaded
            // before logging is set up.
            this._serviceHost.Open();

            // Any failure in the IPC setup is swallowed. Startup then continues, but no peer
            // commands can arrive.
            try {
                //サーバチャネルの新しいクラスのインスタンスを構築。
                //引数はIPCチャネル名
                this._server = new IpcServerChannel("ai200ml_from_ui_to_core");
                //サーバチャネルを登録する
                ChannelServices.RegisterChannel(this._server, true);

                this._receiver = new RemoteTranceObject.ClassFileInfo();
                this._receiver.OnTrance += this._receiver_OnTrance;
                // Publishes the receiver instance at URI "message" on the server channel; the
                // returned ObjRef is kept in _ref.
                this._ref = RemotingServices.Marshal(this._receiver, "message", typeof(RemoteTranceObject.ClassFileInfo));
            } catch (Exception) { }

            // Upgrade settings from appl. installations.
            if (Properties.Settings.Default.IsFirstTime) {
                try {
                    // Upgrade pulls in user settings from an earlier installed version. Its errors
                    // are ignored and the flag is cleared anyway, so the attempt happens only on
                    // the first run.
                    Properties.Settings.Default.Upgrade();
                } catch {
                }

                Properties.Settings.Default.IsFirstTime = false;
            }

            var rect = Properties.Settings.Default.MainWindowRect;
            // The default "0,0,0,0" fails the size test. A saved rectangle is used only if it lies
            // wholly inside the work area; for example, one from a monitor that is no longer
            // present is ignored and the centered position stays.
            if (rect.Width > 0 && rect.Height > 0) {
                var workingArea = SystemParameters.WorkArea;
                if (workingArea.Contains(rect)) {
                    this.Top = rect.Top;
                    this.Left = rect.Left;
                    this.Width = rect.Width;
                    this.Height = rect.Height;
                }
            }

            this._dispatcher = new LogDispatcher();
            this._dispatcher.AddListner(new LogWpfUiListener(this.TextBoxLog, this.Indicator));
            // Compared case-insensitively, so the default "Daily" picks the dated files. Any other
            // value, including null through ?., picks the cyclic files, where the same setting
            // means megabytes rather than days (default 30).
            if (Properties.Settings.Default.LogMethod?.ToLower() != "daily") {
                this._dispatcher.AddListner(new LogFileCyclicListener(Path.Combine(Folder.Log, Constz.AssemblyInfo.Name + ".log"), 
                                                                      Path.Combine(Folder.Log, Constz.AssemblyInfo.Name + ".back.log"), 
                                                                      Path.Combine(Folder.Log, Constz.AssemblyInfo.Name + ".err.log")) {
                    CyclicSizeMB = Properties.Settings.Default.LogCyclicSizeMBOrDailyKeepDays,
                    Encoding = Encoding.UTF8,
                    Delimiter = "\t",
                    ErrorPrefix = "BCS"
                });
            } else {
                this._dispatcher.AddListner(new LogFileDailyListener(Folder.Log, Constz.AssemblyInfo.Name + "-", "yyyy-MM-dd", ".log",
                                                                      Path.Combine(Folder.Log, Constz.AssemblyInfo.Name + ".err.log")) {
                    KeepDays = Properties.Settings.Default.LogCyclicSizeMBOrDailyKeepDays,
                    Encoding = Encoding.UTF8,
                    Delimiter = "\t",
                    ErrorPrefix = "BCS"
                });
            }
            this._dispatcher.FlushInterval = 500;
            this._dispatcher.Start();

            // From here on, static Log calls go to this dispatcher, so no Log call comes earlier
            // in Loaded.
            Log.LinkDispatcher(this._dispatcher);
            this._assemblyLogHelper = new AssemblyLogHelper(Constz.AssemblyInfo);
            // Snapshots the loaded assemblies now. MainWindow_Closed refreshes again and logs
            // those added since.
            this._assemblyLogHelper.Refresh();
            Log.WriteEntry(tag, "起動。", this._assemblyLogHelper.Logdata);
            Log.WriteEntry(tag, string.Format("実行時の.NET Frameworkランタイムバージョンは「{0}」です。", Environment.Version.ToString()), this._assemblyLogHelper.LogdataGac);

            // The clock only starts in Init, after the broadcaster is initialized, so neither
            // registered timer ticks before then.
            Server.Clock.Register(this.Clock);
            //異常ログ出力用
            Server.Clock.Register(new ProcessCheckTimer(this.timer));

            Server.Authorizer = new NullAuthorizer();
            // Supplies the default image only when the authorizer has none.
            if (Server.Authorizer.Image == null) Server.Authorizer.Image = XamlParts.CreateInstanceByXaml(IXTERIX.BroadcastServer.Properties.Resources.ImageAuth);

            // Gives the bound menu collection a lock of its own so it can be changed from non-UI
            // threads, such as the worker running Init.
            BindingOperations.EnableCollectionSynchronization(this._mainMenuItems, new object());
            this._appView = new ApplicationView(Constz.AssemblyInfo) {
                Image = XamlParts.CreateInstanceByXaml(IXTERIX.BroadcastServer.Properties.Resources.ImageHome),
                ExecuteDate = Constz.EventDate.Execute,
                SyncDate = Constz.EventDate.Sync
            };
            this._mainMenuItems.Add(new MenuItemView("全般", ContentType.App, true, this._appView));
            this._mainMenuItems.Add(new MenuItemView("ログ", ContentType.Log));

            // Indices 0 and 1 depend on the order of the two Add calls just above.
            this.ContentApp.Content = this._mainMenuItems[0].Content; // 全般
            this.ContentAuth.Content = this._mainMenuItems[1].Content;
            this.MainMenu.ItemsSource = this._mainMenuItems;
            // Setting the index raises MainMenu_SelectionChanged, which shows ContentApp and
            // collapses the other hosts.
            this.MainMenu.SelectedIndex = 0;

            // Init runs on the thread pool. Its status updates reach the UI through SetStatusText,
            // which marshals to the dispatcher.
            await Task.Run(() => {
                this.Init();
            });

            //実行中のインスタンスを探す
            if (this._sender != null) {
                // Covers a handshake that arrived before _onInitialized was set, when the receiver
                // did not send Ready.
                this._sender.MessageTrance(RemoteTranceObject.ClassFileInfo.Command.MessageBoxReady, "Ready");
            }

            this._onInitialized = true;

        }

        //受信メソッド
        void _receiver_OnTrance(RemoteTranceObject.ClassFileInfo.ClassFileInfoEventArg e) {

            // Commands arrive as ints and are compared with the enum cast. Unlisted values fall
            // through with no reply.
            switch (e.Command) {
                case (int)RemoteTranceObject.ClassFileInfo.Command.MessageBoxKokoniIruyo:
                // None is handled the same way as the presence announcement.
                case (int)RemoteTranceObject.ClassFileInfo.Command.None: {

                    // 以前の起動時に、ここにいるよを応答したが、
                    // TUから切断要求を受け取らずにBSが強制終了された場合、  
                    // メモリ上にTUへの接続情報が残ったままになってしまう。  
                    // そうなると再起動してもTUへは切断されず、  
                    // 2回目の起動通知（010）が受け取れずに、  
                    // 今起動したTUを終了するのも無理ということになる。  
                    // そこで、何度でも応答を返す。  

                    if (this._onRemoting == false) {
                        //クライアントチャネルの新しいクラスのインスタンスを構築。
                        this._client = new IpcClientChannel();
                        //クライアントチャネルを登録。
                        ChannelServices.RegisterChannel(this._client, true);

                        //サーバオブジェクトを作る
                        this._sender = Activator.GetObject(typeof(RemoteTranceObject.ClassFileInfo), "ipc://ai200ml_from_core_to_ui/message") as RemoteTranceObject.ClassFileInfo;

                        //実行中のインスタンスを探す
                        if (this._sender != null) {
                            this._sender.MessageTrance(RemoteTranceObject.ClassFileInfo.Command.HelloWorld, "Hello, this is BroadcastServer.");
                        }
                        this._onRemoting = true;
                    }

                    // Ready is repeated on every handshake once initialized; before that, Loaded
                    // sends it.
                    if (this._onInitialized == true) {
                        this._sender.MessageTrance(RemoteTranceObject.ClassFileInfo.Command.MessageBoxReady, "Ready");
                    }
                    break;
                }

                case (int)RemoteTranceObject.ClassFileInfo.Command.MessageBoxTouchUiNonyukoutei:
                    // The receiver runs off the UI thread, so the reply is sent directly and the
                    // window change is queued to the dispatcher.
                    this._sender.MessageTrance(RemoteTranceObject.ClassFileInfo.Command.Hidden, "Hidden");
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        this.ShowInTaskbar = false;
                        this.Visibility = Visibility.Hidden;
                    }));
                    break;

                case (int)RemoteTranceObject.ClassFileInfo.Command.MessageBoxTouchUiNyukoutei:
                    // Replies first, then restores the window on the UI thread.
                    this._sender.MessageTrance(RemoteTranceObject.ClassFileInfo.Command.Shown, "Shown");
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        this.Visibility = Visibility.Visible;
                        this.WindowState = WindowState.Normal;

                        //Windowを最前面に表示させる
                        var hwnd = new WindowInteropHelper(this).Handle;
                        // Uses UI Automation on the window handle to move focus to it. SetFocus is
                        // skipped if no element is found.
                        var automationElement = AutomationElement.FromHandle(hwnd);
                        if (automationElement != null) {
                            automationElement.SetFocus();
                        }
                    }));
                    break;

                //生きていることを知らせる
                case (int)RemoteTranceObject.ClassFileInfo.Command.MessageBoxIkiteruyo:
                    try {
                        // The reply itself runs later on the UI thread; the try covers only the
                        // queuing call.
                        this.Dispatcher.BeginInvoke(new Action(() => {
                            this._sender.MessageTrance(RemoteTranceObject.ClassFileInfo.Command.MessageBoxIkiteruyo, "I am living");
                        }));
                    } catch (Exception) { }
                    break;
                case (int)RemoteTranceObject.ClassFileInfo.Command.BeginConvert: {
                    try {
                        // Splits on single spaces and takes the second token as the output path.
                        // For example, "convert D:\out.db" gives "D:\out.db"; a path containing
                        // spaces is cut at its first space. Fewer than two tokens does nothing.
                        string[] messageList = e.Message.Split(' ');
                        if (messageList.Length >= 2) {
                            BeginConvert(messageList[1]);
                        }
                    } catch (Exception) { }
                    break;
                }
                case (int)RemoteTranceObject.ClassFileInfo.Command.Shutdown: {
                    //TUに終了可を応答する
                    this._onRemoting = false;
                    this.Dispatcher.BeginInvoke(new Action(this.Close));
                    break;
                }
            }
        }

        private void Init() {
            // Uses the indexer to get a log tag for the entries below.
            var tag = this._tags["MainWindow_Closed"];
            try {
                this.Indicator.On();
                // When the authorizer refuses, startup continues with the file server marked
                // limited and a log entry.
                if (!Server.Authorizer.Request()) {
                    Server.Remote.FileServer.IsLimited = true;
                    Log.WriteEntry(tag, string.Format("認証モジュール「{0}」により承認されなかったため、全業務をロードせずに起動しました。", Server.Authorizer.Title));
                }

                var converter = new Converter();
                // 変換プラグインで必須なので、追加する
                var plugins = new List<IBroadcastPlugin>() { converter };
                this._broadcaster.Initialize(plugins, (scripts) => {
                    converter.SetScripts(scripts);
                });

                Server.Clock.Start();
                this.SetStatusText("初期化完了");
                Log.WriteEntry(tag, "初期化完了。");

                // Assigned last, so any earlier exception leaves _converter null and conversion
                // stays disabled.
                this._converter = converter;
            } catch (BaseException ex) {
                this.SetStatusText("初期化失敗");
                Log.WriteException(ex);
            } catch (Exception ex) {
                this.SetStatusText("初期化失敗");
                try {
                    // Wraps an unexpected exception as a fatal UnknownException with code 1019. It
                    // is thrown and caught at once only so that it can be logged as a
                    // BaseException.
                    throw new UnknownException(LogLevel.Fatal, 1019, "初期化できませんでした。", ex);
                } catch (BaseException ex2) {
                    Log.WriteException(ex2);
                }
            } finally {
                // Runs on success and failure, balancing the On call at the start of the try.
                this.Indicator.Off();
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e) {

            // While linked to the peer, closing only hides the window; the peer's Shutdown command
            // or the process check clears the flag first.
            if (this._onRemoting == true) {
                this.Visibility = Visibility.Hidden;
                e.Cancel = true;
                return;
            }

            // On the first request, the clock is stopped and a graceful stop is tried. If it
            // succeeds, the close goes ahead; if not, it is cancelled and TimerClose starts
            // calling Close every 250.
            if (this._closeStaredTime == null) {
                var tag = this._tags["MainWindow_Closed"];
                Log.WriteEntry(tag, "終了要求受付。");
                Server.Clock.Stop();
                if (!this._broadcaster.Stop(false)) {
                    e.Cancel = true;
                    this.TimerClose.Start();
                }
                this._closeStaredTime = DateTime.Now;
            } else {
                var limit = this._closeStaredTime.Value.AddSeconds(Properties.Settings.Default.ClosingLimitSeconds);
                // CompareTo greater than zero means the limit is still ahead. With
                // ClosingLimitSeconds at 10, this gives about 40 graceful retries, and each
                // successful retry stops the timer and lets the close proceed.
                if (limit.CompareTo(DateTime.Now) > 0) {
                    if (!this._broadcaster.Stop(false)) {
                        e.Cancel = true;
                    } else {
                        this.TimerClose.Stop();
                    }
                } else {
                    // Past the limit, Stop(true) is used; if even that reports failure, the close
                    // stays cancelled and the timer keeps retrying.
                    if (!this._broadcaster.Stop(true)) {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Elapsed fires on a pool thread, so CloseByCode moves the call onto the UI thread.
        /// </summary>
        private void TimerClose_Elapsed(object sender, ElapsedEventArgs e) {
            this.CloseByCode();
        }

        /// <summary>
        /// Detaches the handlers, disposes the broadcaster and logs assemblies loaded after
        /// startup. The log is flushed last so that these final entries are written.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e) {
            var tag = this._tags["MainWindow_Closed"];
            this.Loaded -= new RoutedEventHandler(this.MainWindow_Loaded);
            this.Closing -= new CancelEventHandler(this.MainWindow_Closing);
            this.Closed -= new System.EventHandler(this.MainWindow_Closed);
            this.Clock.MinuteChanged -= new TickEventHandler(this.Clock_MinuteChanged);
            this.MainMenu.SelectionChanged -= new SelectionChangedEventHandler(this.MainMenu_SelectionChanged);
            this._broadcaster.Dispose();
            this._assemblyLogHelper.Refresh();
            if (this._assemblyLogHelper.CountAll > 0) {
                Log.WriteEntry(tag, "起動時にロードされていなかった、後からロードされたアセンブリを列挙します。", this._assemblyLogHelper.GetLogdataAll());
            }
            Log.WriteEntry(tag, "終了。");

            this._dispatcher.Flush();
        }

        private void MainMenu_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var menuItem = (MenuItemView) this.MainMenu.SelectedItem;
            ContentControl cc = null;
            // Plugin and Custom each reuse one host and swap in the selected item's content.
            // ContentAuth is never chosen here, so this handler always collapses it.
            switch (menuItem.ContentType) {
                case ContentType.App:
                    cc = this.ContentApp;
                    break;
                case ContentType.Log:
                    cc = this.ContentLog;
                    break;
                case ContentType.Plugin:
                    cc = this.ContentPlugin;
                    this.ContentPlugin.Content = menuItem.Content;
                    break;
                case ContentType.Custom:
                    cc = this.ContentCustom;
                    this.ContentCustom.Content = menuItem.Content;
                    break;
            }
            if (cc != null) {
                cc.Visibility = Visibility.Visible;
            }
            var ccAll = new ContentControl[] {
                this.ContentApp,
                this.ContentAuth,
                this.ContentLog,
                this.ContentPlugin,
                this.ContentCustom,
            };
            foreach (var c in ccAll) {
                if (c != cc) {
                    c.Visibility = Visibility.Collapsed;
                }
            }
        }

        private async void BeginConvert(string outputDBPath) {
            // Exchange takes the converter and leaves null in its place. A second request while
            // one runs, or any request before Init succeeds, returns at once, and CanConvert
            // disables the command meanwhile.
            var converter = System.Threading.Interlocked.Exchange(ref this._converter, null);
            if (converter == null) {
                return;
            }

            try {
                await Task.Run(() => {
                    // The progress callback runs on the worker thread and forwards each message to
                    // the peer.
                    converter.Begin(outputDBPath, (message) => {
                        if (this._sender != null) {
                            this._sender.MessageTrance(RemoteTranceObject.ClassFileInfo.Command.ConvertProgressed, message);
                        }
                    });
                });

                if (this._sender != null) {
                    this._sender.MessageTrance(RemoteTranceObject.ClassFileInfo.Command.ConvertCompleted, "Done");
                }
            } catch (Exception ex) {
                // A failure is only logged, and the peer gets no ConvertCompleted.
                Log.WriteEntry(this._tags["BeginConvert"], "変換に失敗しました。" + ex.Message);
            } finally {
                // Puts the converter back in every outcome, re-enabling the convert command.
                this._converter = converter;
            }
        }
        
        private void BeginConvert(object sender, ExecutedRoutedEventArgs e) {
            // The command path always writes to the fixed file mp3\MBS.db under Folder.SoundUser.
            BeginConvert(Path.Combine(Folder.SoundUser, "mp3\\MBS.db"));
        }
        
        private void CanConvert(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = this._converter != null;
        }
        
        private void Clock_MinuteChanged(object sender, TickEventArgs e) {
            // Refreshes the home view on each minute tick of the window clock.
            this._appView.Refresh();
        }

        #region Methods
        private MessageBoxResult ShowMessageBoxInUiThread(string messageBoxText) {
            // Each shorter overload fills the remaining arguments with OK, None and None and
            // delegates to the full version.
            return this.ShowMessageBoxInUiThread(messageBoxText, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        private MessageBoxResult ShowMessageBoxInUiThread(string messageBoxText, string caption) {
            return this.ShowMessageBoxInUiThread(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
        }

        private MessageBoxResult ShowMessageBoxInUiThread(string messageBoxText, string caption, MessageBoxButton button) {
            return this.ShowMessageBoxInUiThread(messageBoxText, caption, button, MessageBoxImage.None, MessageBoxResult.None);
        }

        private MessageBoxResult ShowMessageBoxInUiThread(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) {
            return this.ShowMessageBoxInUiThread(messageBoxText, caption, button, icon, MessageBoxResult.None);
        }

        private MessageBoxResult ShowMessageBoxInUiThread(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult) {
            // Off the UI thread, the call re-enters itself through the synchronous
            // Dispatcher.Invoke, so the caller still receives the user's choice. A null caption
            // falls back to the window title.
            if (!this.CheckAccess()) {
                return this.Dispatcher.Invoke<MessageBoxResult>(() => {
                    return this.ShowMessageBoxInUiThread(messageBoxText, caption, button, icon, defaultResult);
                });
            } else {
                return MessageBox.Show(this, messageBoxText, caption ?? this.Title, button, icon, defaultResult);
            }
        }

        private void SetStatusText(string s) {
            if (!this.CheckAccess()) {
                // Queued asynchronously, so the text may appear after the caller moves on.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.SetStatusText(s);
                }));
                return;
            }
            else {
                this.TextStatus.Text = s;
            }
        }

        private void CloseByCode() {
            if (!this.CheckAccess()) {
                // Invoke waits, so the timer thread blocks until Close and its Closing handler
                // have finished.
                this.Dispatcher.Invoke(new Action(() => {
                    this.CloseByCode();
                }));
            } else {
                this.Close();
            }
        }
        #endregion

        private void Application_OnClose(object sender, ExecutedRoutedEventArgs e) {

            this.Close();
        }

        /// <summary>リモートでレポートを受けた場合のイベントハンドラです。</summary>
        /// <param name="sender">イベント ソース</param>
        /// <param name="e">イベント引数</param>
        private void WcfService_ReportEvent(object sender, ReportEventArgs e) {
            // Restores the state last recorded by Window_SizeChanged before the window is focused
            // and activated.
            if (this.WindowState == WindowState.Minimized) {
                this.WindowState = this._beforeWindowState;
            }
            this.Focus();
            this.Activate();
        }
    }
}
