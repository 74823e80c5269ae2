/*
 * Runs the broadcaster as a Windows service with no window. OnStart sets up constants and a daily
 * log file dispatcher, creates the Broadcaster, and starts Init on a task. Init authorises,
 * initialises the broadcaster with a single Converter plugin and starts the server clock, only
 * logging any error. OnStop waits for Init and repeatedly calls Stop until it reports done, then
 * disposes and flushes. With setDefaultStatus, OnStart does nothing and OnStop returns because
 * _broadcaster stays null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXTERIX.BroadcastServer.Authorization;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Plugin;

namespace IXTERIX.BroadcastServer.WindowsService
{
    /// <summary>
    /// 画面を出さずに放送本体を動かすWindowsサービス
    /// </summary>
    class Service : ServiceBase
    {
        private readonly bool _setDefaultStatus;
        private Broadcaster _broadcaster;
        private LogDispatcher _dispatcher;
        /// <summary>
        /// The start-up task; OnStop waits on it so stopping never overlaps initialisation.
        /// </summary>
        private Task _init;

        /// <param name="setDefaultStatus">trueのときは他のインスタンスが動いているので、放送本体を起動せずに既定の状態で動きます。</param>
        public Service(bool setDefaultStatus)
        {
            _setDefaultStatus = setDefaultStatus;
            this.ServiceName = "AIM.BroadcastServer";
            this.CanStop = true;
            this.CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            if (_setDefaultStatus)
            {
                return;
            }

            Constz.Init();
            _dispatcher = new LogDispatcher();
            // Log files are named from the assembly name, a hyphen, the date in yyyy-MM-dd form
            // and .log, and errors go to a separate .err.log. KeepDays comes from the shared log
            // setting.
            _dispatcher.AddListner(new LogFileDailyListener(Constz.Folder.Log, Constz.AssemblyInfo.Name + "-", "yyyy-MM-dd", ".log",
                                                            Path.Combine(Constz.Folder.Log, Constz.AssemblyInfo.Name + ".err.log")) {
                KeepDays = Properties.Settings.Default.LogCyclicSizeMBOrDailyKeepDays,
                Encoding = Encoding.UTF8,
                Delimiter = "\t",
                ErrorPrefix = Constz.ErrorPrefix
            });
            _dispatcher.Start();
            // The log is linked only after the dispatcher has started, so every entry from here on
            // reaches the file.
            Log.LinkDispatcher(_dispatcher);

            _broadcaster = new Broadcaster();
            // The service control manager waits for OnStart, so the start-up runs on its own.
            _init = Task.Run(new Action(this.Init));
        }

        /// <summary>
        /// MainWindow.Init と同じ手順で放送本体を初期化します。
        /// </summary>
        private void Init()
        {
            var tag = "Service.Init";
            try
            {
                Server.Authorizer = new NullAuthorizer();
                // A refusal does not stop start-up: the file server is limited, the refusal is
                // logged, and initialisation goes on.
                if (!Server.Authorizer.Request())
                {
                    Server.Remote.FileServer.IsLimited = true;
                    Log.WriteEntry(tag, string.Format("認証モジュール「{0}」により承認されなかったため、全業務をロードせずに起動しました。", Server.Authorizer.Title));
                }

                var converter = new Converter();
                var plugins = new List<IBroadcastPlugin>() { converter };
                // The callback hands the broadcaster's scripts to the converter plugin.
                _broadcaster.Initialize(plugins, (scripts) => {
                    converter.SetScripts(scripts);
                });

                Server.Clock.Start();
                Log.WriteEntry(tag, "初期化完了。");
            }
            catch (BaseException ex)
            {
                Log.WriteException(ex);
            }
            catch (Exception ex)
            {
                try
                {
                    // Unknown errors are wrapped as fatal UnknownException 1019 only so they can
                    // be logged; the service process itself keeps running.
                    throw new UnknownException(LogLevel.Fatal, 1019, "初期化できませんでした。", ex);
                }
                catch (BaseException ex2)
                {
                    Log.WriteException(ex2);
                }
            }
        }

        /// <summary>
        /// 行儀よく止め、ClosingLimitSeconds を過ぎたら強制的に止めます。
        /// </summary>
        protected override void OnStop()
        {
            if (_broadcaster == null)
            {
                return;
            }
            _init.Wait();
            Log.WriteEntry("Service.OnStop", "終了要求受付。");
            Server.Clock.Stop();
            var limit = DateTime.Now.AddSeconds(Properties.Settings.Default.ClosingLimitSeconds);
            // Stop receives false until ClosingLimitSeconds have passed and true afterwards, and
            // is retried every 250 ms until it returns true.
            while (!_broadcaster.Stop(limit.CompareTo(DateTime.Now) <= 0))
            {
                Thread.Sleep(250);
            }
            _broadcaster.Dispose();
            // Cleared so that a later OnStop or OnShutdown returns at the null check.
            _broadcaster = null;
            Log.WriteEntry("Service.OnStop", "終了。");
            _dispatcher.Flush();
        }

        protected override void OnShutdown()
        {
            // Shutdown follows the same path as a normal stop.
            this.OnStop();
        }
    }
}
