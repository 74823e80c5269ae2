/*
 * Starts the process either as a Windows service or as a desktop WPF app, with one of each per
 * application name and Port setting. A UI mutex and a service mutex are tried without waiting. The
 * outcome decides whether to run, to ask a running instance to activate its window over WCF, or to
 * exit. Command-line switches are applied first, and both mutexes are released in the finally
 * block on every path.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Xml.Linq;
using System.Xml.XPath;
using IXTERIX.BroadcastServer.WindowsService;
using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace IXTERIX.BroadcastServer
{
    static class EntryPoint
    {
        /// <summary>
        /// メイン エントリポイント
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Registered first so that failures on any thread from here on, including the WPF
            // thread started below, are logged.
            currentDomain.UnhandledException += CurrentDomain_UnhandledException;

            string appName = currentDomain.SetupInformation.ApplicationName.ToLower();
            string settingNetPort = GetSettingNetPort(string.Empty);
            // The Port setting in the names keeps differently configured instances apart, and the
            // Global prefix lets the service and desktop sessions share each mutex.
            string uiMutexString = string.Format(@"Global\{0}.{1}.ui", appName, settingNetPort);
            string svMutexString = string.Format(@"Global\{0}.{1}.sv", appName, settingNetPort);

            Mutex uiMutex = CreateMutex(uiMutexString);
            Mutex svMutex = CreateMutex(svMutexString);

            var commands = new System.Collections.Generic.Dictionary<string, Func<int, Action>>();

            Constz.Folder.OverrideProgramDataRoot("");
            // Each handler gets the switch's index in args and applies the next argument in its
            // original case. A trailing switch with no value does nothing, and the root set just
            // above stays in effect unless /datapath replaces it.
            commands["/datapath"] = index =>
            {
                return () =>
                {
                    if (args.Length > index + 1)
                    {
                        var arg = args[index + 1];
                        Console.WriteLine(arg);
                        Constz.Folder.OverrideProgramDataRoot(arg);
                    }
                };
            };
            commands["/format"] = index =>
            {
                return () =>
                {
                    if (args.Length > index + 1)
                    {
                        var arg = args[index + 1];
                        Console.WriteLine(arg);
                        Constz.SoundFileFormat = arg;
                    }
                };
            };

            // Lookup is case-insensitive because args are lowercased, and handlers run in argument
            // order, so a repeated switch's last value wins.
            args.Select(arg => arg.ToLower()).Select((arg, index) => (arg, index)).Where(obj => commands.ContainsKey(obj.arg)).Select(obj => commands[obj.arg](obj.index)).ToList().ForEach(result => result());

            try
            {
                string parentProcessName = Util.Process.GetParentProcessName().ToLower();
                OverlappedMutex mutexResult = DetectionOverlap(uiMutex, svMutex);

                // A parent named services means the service control manager launched this process.
                if (parentProcessName == "services")
                {
                    // True when either mutex was already held elsewhere.
                    bool setDefaultStatus = mutexResult != OverlappedMutex.No;

                    // The service never shows a window, so it gives up the UI mutex for a desktop
                    // instance.
                    DeleteMutex(uiMutex);

                    if (mutexResult == OverlappedMutex.Ui)
                    {
                        SendWcfMessage("Window.Active");
                    }

                    ServiceBase.Run(new ServiceBase[] { new Service(setDefaultStatus) });
                }
                else
                {
                    switch (mutexResult)
                    {
                        case OverlappedMutex.No:
                            {
                                // Only the UI runs here, so the service mutex is freed for a
                                // service instance.
                                DeleteMutex(svMutex);

                                Thread t = new Thread(() =>
                                {
                                    var app = new App();
                                    app.InitializeComponent();
                                    app.Run();
                                });

                                // Main is MTA but WPF needs STA; Join keeps Main, and the UI
                                // mutex, held until the app exits.
                                t.SetApartmentState(ApartmentState.STA);
                                t.Start();
                                t.Join();
                            }
                            break;
                        // An Sv result has no case, so while another process holds the service
                        // mutex a desktop launch just exits.
                        case OverlappedMutex.Ui:
                            {
                                SendWcfMessage("Window.Active");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    throw new UnknownException(LogLevel.Error, 1001, "起動時にエラーが発生しました。", ex);
                }
                catch (BaseException ex2)
                {
                    Log.WriteException(ex2);
                }

                Environment.ExitCode = 1;
            }
            finally
            {
                // DeleteMutex swallows the error from releasing an unowned mutex, so both calls
                // run on every path.
                DeleteMutex(uiMutex);
                DeleteMutex(svMutex);
            }
        }

        /// <summary>
        /// 各スレッドでハンドルされない例外発生時
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            if (ex is BaseException)
            {
                Log.WriteException((BaseException)ex);
                ex = null;
            }

            try
            {
                throw new UnknownException(LogLevel.Error, 1002, "別スレッドでハンドルされないエラーが発生しました。アプリケーションは終了します。", ex);
            }
            catch (BaseException ex2)
            {
                Log.WriteException(ex2);
            }

            // Shutdown goes through the WPF dispatcher when an application exists; otherwise, as
            // in service mode, the process exits with code 1.
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Application.Current.Shutdown);
            }
            else
            {
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// 設定ファイルからNetPort値の取得
        /// </summary>
        private static string GetSettingNetPort(string @default)
        {
            try
            {
                // A missing Port element casts to null and any load or XPath error is caught, and
                // both cases yield the default.
                return (string)XElement.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).XPathSelectElement(@"applicationSettings/descendant::setting[@name=""Port""][@serializeAs=""String""]/value")
                     ?? @default;
            }
            catch
            {
                return @default;
            }
        }

        /// <summary>
        /// Creates or opens the mutex unowned and grants the world SID Synchronize and Modify, so
        /// processes under other accounts can wait on it and release it.
        /// </summary>
        public static Mutex CreateMutex(string mutexName)
        {
            //MutexSecurity インスタンス生成
            MutexSecurity mutexSecurity = new MutexSecurity();

            //アクセス許可(MutexAccessRule)を作成
            MutexAccessRule mutexAccessRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow);

            //MutexSecurity にアクセス許可を設定
            mutexSecurity.AddAccessRule(mutexAccessRule);

            //ミューテックスハンドル
            bool result;
            return new Mutex(false, mutexName, out result, mutexSecurity);
        }

        /// <summary>
        /// ミューテックスによる2重起動のチェック
        /// </summary>
        private static OverlappedMutex DetectionOverlap(Mutex uiMutex, Mutex svMutex)
        {
            // The service mutex is tried first, so Sv wins when both are held; a Ui result leaves
            // this process owning the service mutex.
            if (!svMutex.WaitOne(0, false))
            {
                return OverlappedMutex.Sv;
            }

            if (!uiMutex.WaitOne(0, false))
            {
                return OverlappedMutex.Ui;
            }

            return OverlappedMutex.No;
        }

        /// <summary>
        /// ミューテックス削除
        /// </summary>
        private static void DeleteMutex(Mutex mutex)
        {
            if (mutex != null)
            {
                try
                {
                    // Throws when the thread does not own the mutex, and the catch then skips
                    // Close as well.
                    mutex.ReleaseMutex();
                    mutex.Close();
                    mutex = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// BroadcastServerにメッセージの送信
        /// </summary>
        private static void SendWcfMessage(string message)
        {
            // A failure to reach a running instance is ignored.
            System.ServiceModel.ChannelFactory<Wcf.IWcfService> factory = new System.ServiceModel.ChannelFactory<Wcf.IWcfService>(new System.ServiceModel.NetTcpBinding(), "net.tcp://localhost:8098/BroadcastServer");
            var proxy = factory.CreateChannel();

            try
            {
                proxy.Report(message);
            }
            catch
            {
                // メッセージの送信に失敗
            }
        }

        /// <summary>
        /// 多重起動の判定結果
        /// </summary>
        enum OverlappedMutex : byte
        {
            /// <summary>
            /// 多重起動なし
            /// </summary>
            No = 0,

            /// <summary>
            /// UIの多重起動
            /// </summary>
            Ui = 1,

            /// <summary>
            /// WindowsServiceの多重起動
            /// </summary>
            Sv = 2,
        }
    }
}
