/*
 * Holds process-wide server objects created by static constructors: a ClockSource, an Authorizer
 * left unset here, and the remoting host with its supervisor.
 */
using IXTERIX.BroadcastServer.Authorization;
using IXTERIX.Broadcasting.FileLoader;
using IXTERIX.Broadcasting.Supervisor;
using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Net;
using IXTERIX.Timers;

namespace IXTERIX.BroadcastServer
{
    class Server
    {
        internal class Remote
        {
            internal static readonly RemotingServerHost Host;
            internal static readonly SupervisorServer Supervisor;
            internal static FileLoaderServer FileServer;

            static Remote()
            {
                Host = new RemotingServerHost();
                Supervisor = new SupervisorServer();
                Constz.Folder.AddCallbackOnInitProgramDataRoot(OnInitProgramDataRoot);
            }

            /// <summary>
            /// Runs when the program data root is initialized. The file loader is built for that
            /// folder, then both servers are registered with the host, so FileServer stays null
            /// until then.
            /// </summary>
            private static void OnInitProgramDataRoot(string folder)
            {
                FileServer = new FileLoaderServer(folder);
                Host.RegisterServer(Supervisor);
                Host.RegisterServer(FileServer);
            }
        }

        internal static readonly ClockSource Clock;
        internal static AuthorizerBase Authorizer;

        static Server()
        {
            Clock = new ClockSource();
        }
    }
}
