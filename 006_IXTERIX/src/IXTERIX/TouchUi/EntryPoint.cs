/*
 * Starts the touch UI process. It resolves the data folder and then allows one instance per
 * executable name and Port setting, using a global named mutex. A second instance only sends
 * "Window.Active" over WCF to the running one and exits. The license is checked before the WPF App
 * is created, so a failed check ends the process without a main window. Startup exceptions and
 * unhandled exceptions on other threads are wrapped, logged and end with exit code 1 or an
 * application shutdown. The mutex is released in finally on every path out of Main.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using IXTERIX.Wcf;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using static IXTERIX.Common.Constz;
using IXTERIX.TouchUi.Properties;

namespace IXTERIX.TouchUi
{
    internal static class EntryPoint
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var dataPath = IXTERIX.TouchUi.Properties.Settings.Default.DataFolderPath;
            if (!Directory.Exists(dataPath))
            {
                // Used only when the configured folder is missing. The first argument equal to
                // "/datapath", in any letter case, is matched, and the argument after it becomes
                // the path. A trailing "/datapath" with no value is ignored.
                var list = args.Select(arg => arg.ToLower()).Select((arg, index) => new { arg, index }).FirstOrDefault(obj => obj.arg == "/datapath");
                if (list != null)
                {
                    if (args.Length > list.index + 1)
                    {
                        dataPath = args[list.index + 1];
                    }
                }
            }

            // If neither the setting nor the argument names an existing folder, an empty string is
            // passed on to OverrideProgramDataRoot.
            if (!Directory.Exists(dataPath)) dataPath = "";
            Folder.OverrideProgramDataRoot(dataPath);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // For example, with an executable named app.exe and a Port setting of 5000, the mutex
            // is named Global\app.exe5000.ui. With no Port setting, the name ends in ".ui"
            // directly after the executable name.
            var processName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName).ToLower();
            var mutex = CreateMutex(string.Format("Global\\{0}{1}.ui", processName, GetSettingNetPort(string.Empty)));

            try
            {
                // WaitOne with a zero timeout does not block. False means another process already
                // owns the mutex.
                if (!mutex.WaitOne(0, false))
                {
                    SendWcfMessage("Window.Active");
                    return;
                }

                // A false result returns here, and the finally block still releases the mutex.
                if (!AuthLicense.GetAuthLicense().Auth())
                {
                    return;
                }

                var app = new App();
                app.InitializeComponent();
                app.Run();
            }
            catch (Exception e)
            {
                try
                {
                    // The wrapper is thrown and caught only so that Log.WriteException records it
                    // with the original exception as its inner exception.
                    throw new UnknownException(LogLevel.Fatal, 2001, "起動時にエラーが発生しました。", e);
                }
                catch (BaseException be)
                {
                    Log.WriteException(be);
                }
                Environment.ExitCode = 1;
            }
            finally
            {
                DeleteMutex(mutex);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var tempEx = (Exception)e.ExceptionObject;
            // A BaseException is logged as it is. It is then cleared so the wrapper below does not
            // carry it a second time.
            if (tempEx is BaseException)
            {
                Log.WriteException((BaseException)tempEx);
                tempEx = null;
            }

            try
            {
                throw new UnknownException(LogLevel.Fatal, 2002, "別スレッドでハンドルされないエラーが発生しました。アプリケーションは終了します。", tempEx);
            }
            catch (BaseException ex)
            {
                Log.WriteException(ex);
            }

            // Shutdown runs on the UI thread through the dispatcher when a WPF application exists.
            // Otherwise the process exits with code 1.
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
            }
            else
            {
                Environment.Exit(1);
            }
        }

        private static string GetSettingNetPort(string @default)
        {
            try
            {
                var xml = XElement.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                // Finds the value of the setting named Port that is stored as a String anywhere
                // under applicationSettings in the process's config file.
                var element = xml.XPathSelectElement("applicationSettings/descendant::setting[@name=\"Port\"][@serializeAs=\"String\"]/value");

                // Casting a missing element to string gives null, which becomes the default. A
                // missing or unreadable file reaches the catch below and also returns the default.
                return ((string)element) ?? @default;
            }
            catch
            {
                return @default;
            }
        }

        #region Mutex
        public static Mutex CreateMutex(string mutexName)
        {
            var mutexSecurity = new MutexSecurity();
            // Grants the World SID Modify and Synchronize rights, so processes under other
            // accounts can open and wait on the same Global mutex.
            var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
            mutexSecurity.AddAccessRule(rule);

            bool createNew;
            return new Mutex(false, mutexName, out createNew, mutexSecurity);
        }

        private static void DeleteMutex(Mutex mutex)
        {
            if (mutex == null) return;

            try
            {
                // Any exception from releasing or closing is swallowed, so a failure here cannot
                // escape Main's finally block.
                mutex.ReleaseMutex();
                mutex.Close();
                mutex = null;
            }
            catch { }
        }
        #endregion



        /// <summary>
        /// A single call to the running instance's local endpoint. Any failure is ignored, so the
        /// second instance still exits quietly.
        /// </summary>
        private static void SendWcfMessage(string message)
        {
            var endpoint = new NetTcpBinding();
            var uri = "net.tcp://localhost:8099/TouchUi";
            var factory = new ChannelFactory<IWcfService>(endpoint, uri);
            var service = factory.CreateChannel();

            try
            {
                service.Report(message);
            }
            catch { }
        }
    }
}
