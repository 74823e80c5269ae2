/*
 * Exercises the touch UI's licence client and its broadcast-server search over loopback, without
 * loading WPF types. The static constructor moves the data root to a new temp folder before any
 * test touches Client.Remote. Tests set the static Settings.WaitForBroadcastServerInitialize: with
 * 3 the first progress message reads "(1/3)", and with 1 and no server the search ends in
 * BaseException 2020.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXTERIX.Broadcasting.Supervisor;
using IXTERIX.Exceptions;
using IXTERIX.Net;
using IXTERIX.TouchUi;
using MELDARIA.AuthClient;
using Xunit;

namespace TouchUi.Tests
{
    // No test here loads a type with WPF fields or signatures (windows, AuthLicense).
    public class TouchUiTests
    {
        static TouchUiTests()
        {
            // Client.Remote files plug-ins under Constz.Folder.TouchUi, which follows the data root.
            IXTERIX.Common.Constz.Folder.OverrideProgramDataRoot(Path.Combine(Path.GetTempPath(), "tui" + Guid.NewGuid().ToString("N")));
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped once its number is
            // read.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void Licence_check_refuses_missing_and_invalid_files()
        {
            var invalid = Path.GetTempFileName();
            File.WriteAllText(invalid, "<license><info><productname>ai-200ml</productname></info><signature>eA==</signature></license>");
            // A random path that does not exist, and a file whose signature does not verify.
            foreach (var path in new[] { Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml"), invalid })
            {
                var codes = new List<ResultCode>();
                AuthClient.Authenticate(path, (code, text, info) => codes.Add(code));
                // Exactly one callback per call, and its code must not be OK.
                var code1 = Assert.Single(codes);
                Assert.NotEqual(ResultCode.OK, code1);
            }
        }

        [Fact]
        public void Finds_server_on_loopback_and_connects()
        {
            var port = FreePort();
            // Disposing the host at the end of the block stops the listener.
            using (var server = new RemotingServerHost())
            {
                server.RegisterServer(new SupervisorServer());
                server.Listen("127.0.0.1", port);
                // Three search attempts, which the progress text counts as "(1/3)" and onward.
                Settings.WaitForBroadcastServerInitialize = 3;

                var progress = new List<string>();
                var address = Client.Remote.GetServerAddress("127.0.0.1", port, progress.Add);
                Assert.Equal("127.0.0.1", address);
                Assert.Equal("放送プログラムを探しています(1/3)", progress[0]);

                var connected = false;
                Client.Remote.Host.Connected += (s, e) => connected = true;
                Client.Remote.Host.Connect(address, port);
                // Connected is raised from another thread, so this polls up to 100 times at 50 ms,
                // about 5 seconds.
                for (int i = 0; i < 100 && !connected; i++) Thread.Sleep(50);
                Assert.True(connected);
            }
        }

        [Fact]
        public void No_answer_ends_the_search_with_error_2020()
        {
            Settings.WaitForBroadcastServerInitialize = 1;
            // Nothing listens on a freshly freed port, and a null progress callback must be
            // accepted.
            var ex = Assert.Throws<BaseException>(() => Client.Remote.GetServerAddress("127.0.0.1", FreePort(), null));
            Assert.Equal(2020, ex.ID);
        }
    }
}
