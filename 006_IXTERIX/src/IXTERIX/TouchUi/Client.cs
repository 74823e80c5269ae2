/*
 * Holds the program-wide clock and the remoting clients. It also finds the broadcasting server on
 * the network. Client's static constructor creates Clock. Remote's static constructor builds the
 * supervisor, file loader and script syncer clients, registers each of them with one
 * RemotingClientHost, and hands Clock to the supervisor for calibration. GetServerAddress sends a
 * UDP request, to a given host or as a broadcast, and repeats it once per attempt. It returns the
 * address of the first sender that replies and throws once all attempts are used up.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXTERIX.Broadcasting.Supervisor;
using IXTERIX.Broadcasting.FileLoader;
using IXTERIX.Broadcasting.ScriptSyncer;
using IXTERIX.Net;
using IXTERIX.Timers;
using static IXTERIX.TouchUi.Constz;
using IXTERIX.Net.Udp;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.TouchUi.Properties;

namespace IXTERIX.TouchUi
{
    internal static class Client
    {
        /// <summary>
        /// Shared by the whole UI. Remote gives the same instance to the supervisor as its
        /// calibration clock control.
        /// </summary>
        internal static readonly ClockSource Clock;

        static Client()
        {
            Clock = new ClockSource();
        }

        internal class Remote
        {
            internal static readonly RemotingClientHost Host;
            internal static readonly SupervisorClient Supervisor;
            internal static readonly FileLoaderClient FileLoader;
            internal static readonly ScriptSyncerClient ScriptSyncer;

            #region constructor

            static Remote()
            {
                // Runs on first access to any Remote member. Reading Client.Clock below makes sure
                // Client's static constructor has already run.
                Host = new RemotingClientHost();
                Supervisor = new SupervisorClient();
                FileLoader = new FileLoaderClient(Folder.TouchUi);
                ScriptSyncer = new ScriptSyncerClient();

                Host.RegisterClient(Supervisor);
                Host.RegisterClient(FileLoader);
                Host.RegisterClient(ScriptSyncer);

                Supervisor.ClockControlForCalibration = Client.Clock;
            }

            #endregion

            #region GetServerAddress
            public static string GetServerAddress(int port, Action<string> progressCallback)
            {
                // A null host means the request is always broadcast.
                return GetServerAddress(null, port, progressCallback);
            }

            /// <summary>
            /// サーバーのIPアドレスを取得します。
            /// Host引数にnull以外を指定する場合は、そのIPアドレスを返却します。
            /// Host引数にnullを指定する場合は、ブロードキャストで呼びかけて、返事があったものを使用します。
            /// </summary>
            /// <param name="host">サーバーのIPアドレス</param>
            /// <param name="port">ブロードキャストの宛先ポート番号</param>
            /// <returns>サーバーのIPアドレス</returns>
            public static string GetServerAddress(string host, int port, Action<string> progressCallback)
            {
                // Binding to port 0 lets the operating system choose a local port. Replies are
                // received on this same socket.
                var endPoint = new IPEndPoint(IPAddress.Any, 0);
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    socket.Bind(endPoint);

                    socket.EnableBroadcast = true;
                    // With a 2000 ms receive timeout, ReceiveFrom throws when no reply comes. The
                    // loop counts that as a missed attempt.
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 2000);

                    var message = IXTERIX.Net.Udp.UdpClient.GenerateMessage(0, 1);
                    IPEndPoint destination;
                    // The request is sent to the host when one is given and its address can be
                    // found. An empty host or one that cannot be resolved falls back to the
                    // broadcast address.
                    if (String.IsNullOrEmpty(host))
                    {
                        destination = new IPEndPoint(IPAddress.Broadcast, port);
                    }
                    else
                    {
                        var ipAddress = IXTERIX.Net.AddressHelper.GetIpAddress(host);
                        if (ipAddress != null)
                        {
                            destination = new IPEndPoint(ipAddress, port);
                        }
                        else
                        {
                            destination = new IPEndPoint(IPAddress.Broadcast, port);
                        }
                    }

                    // Each missed attempt costs about 3 seconds: the 2 s timeout plus a 1 s sleep.
                    // For example, a setting of 10 waits about 30 seconds before throwing. A value
                    // of 0 or less sends nothing and throws at once.
                    var globalMax = Settings.WaitForBroadcastServerInitialize;
                    for (var i=1; i <= globalMax; i++)
                    {
                        if(progressCallback != null)
                        {
                            try
                            {
                                // Exceptions from the progress callback are swallowed, so a
                                // failing display cannot stop the search.
                                if(progressCallback != null) progressCallback(string.Format("放送プログラムを探しています({0}/{1})", i, globalMax));
                            }
                            catch { }
                        }

                        socket.SendTo(message, message.Length, SocketFlags.None, destination);
                        
                        EndPoint response = new IPEndPoint(IPAddress.Any, 0);
                        var buffer = new byte[256];
                        try
                        {
                            socket.ReceiveFrom(buffer, ref response);
                            // The reply's contents are not checked. Whatever endpoint sent the
                            // first datagram becomes the server address.
                            return ((IPEndPoint)response).Address.ToString();
                        }
                        catch
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    socket.Close();
                }
                // Reached only after every attempt has timed out or failed to receive.
                throw new BaseException(LogLevel.Error, 2020, "放送プログラムを発見することができませんでした。", null);
            }
            #endregion
        }
    }
}
