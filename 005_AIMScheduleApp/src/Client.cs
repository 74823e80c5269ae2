/*
 * Holds the application's shared clock and its remoting client proxies, and finds the
 * touch-operation program on the network over UDP. The nested Remote class creates its host and
 * three clients in a static constructor on first use. It registers them with the host and gives
 * the supervisor the shared clock for calibration. GetServerAddress sends a discovery datagram
 * repeatedly and returns the address of whichever endpoint answers first, or throws after the
 * configured number of attempts.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;

using IXTERIX.Broadcasting;
using IXTERIX.Broadcasting.FileLoader;
using IXTERIX.Broadcasting.Supervisor;
using IXTERIX.Broadcasting.ScriptSyncer;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Net;
using IXTERIX.Net.Tcp;
using IXTERIX.Net.Udp;
using IXTERIX.Timers;
using IXTERIX.Util;
using IXTERIX.Xml;

namespace AIM.ScheduleApp
{
    internal static class Client
    {
        /// <summary> クロック生成モジュール </summary>
        internal static readonly ClockSource Clock = new ClockSource();

        /// <summary>
        /// 遠隔クライアント用プロキシを含む下位モジュールの起動/停止処理を実施します。
        /// </summary>
        internal class Remote
        {
            #region Fields

            internal static readonly RemotingClientHost Host;
            internal static readonly SupervisorClient Supervisor;
            internal static readonly FileLoaderClient FileLoader;
            internal static readonly ScriptSyncerClient ScriptSyncer;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// 実装クラスのコンストラクタを初期化し、初期設定を行います。
            /// </summary>
            static Remote()
            {
                // Runs once, on the first access to any Remote member, so all four fields are set
                // together.
                Host = new RemotingClientHost();
                Supervisor = new SupervisorClient();
                FileLoader = new FileLoaderClient(Constz.Folder.Schedule);
                ScriptSyncer = new ScriptSyncerClient();

                Host.RegisterClient(Supervisor);
                Host.RegisterClient(FileLoader);
                Host.RegisterClient(ScriptSyncer);

                // The supervisor's clock calibration acts on the same ClockSource exposed as
                // Client.Clock.
                Supervisor.ClockControlForCalibration = Client.Clock;
            }

            #endregion Constructors

            /// <summary>
            /// タッチ操作プログラムのIPアドレスを取得する
            /// </summary>
            /// <param name="port">通信に使用するポート</param>
            /// <param name="progressCallback">進捗を通知するコールバック</param>
            /// <returns>タッチ操作プログラムのIPアドレス</returns>
            public static string GetServerAddress(int port, Action<string> progressCallback)
            {
                // Passing a null host makes the other overload send to the broadcast address.
                return GetServerAddress(null, port, progressCallback);
            }
            /// <summary>
            /// タッチ操作プログラムのIPアドレスを取得する
            /// </summary>
            /// <param name="host">タッチ操作プログラムのホスト</param>
            /// <param name="port">通信に使用するポート</param>
            /// <param name="progressCallback">進捗を通知するコールバック</param>
            /// <returns>タッチ操作プログラムのIPアドレス</returns>
            public static string GetServerAddress(string host, int port, Action<string> progressCallback)
            {
                // Port 0 lets the operating system pick a free local port, and replies come back
                // to it.
                var bindEp = new IPEndPoint(IPAddress.Any, 0);

                using (var sck = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    sck.Bind(bindEp);
                    sck.EnableBroadcast = true;
                    // Each ReceiveFrom waits at most 2000 ms before throwing, and that exception
                    // drives the retry loop.
                    sck.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 2000);

                    var sendBuffer = IXTERIX.Net.Udp.UdpClient.GenerateMessage(
                        (int)InnerCommand.Code.OpenCloseControl,
                        1);

                    IPEndPoint sendEp;

                    if (string.IsNullOrEmpty(host))
                    {
                        sendEp = new IPEndPoint(IPAddress.Broadcast, port);
                    }
                    else
                    {
                        // A host that does not resolve falls back to broadcast rather than
                        // failing.
                        IPAddress ipaddr = AddressHelper.GetIpAddress(host);
                        if (ipaddr != null)
                        {
                            sendEp = new IPEndPoint(ipaddr, port);
                        }
                        else
                        {
                            sendEp = new IPEndPoint(IPAddress.Broadcast, port);
                        }
                    }

                    // Example: a setting of 10 allows 10 attempts, each about 2 s of waiting plus
                    // a 1 s pause, roughly 30 s in all; 0 or less skips the loop and throws at
                    // once.
                    int maxcount = Settings.WaitForTouchiUiInitialize;
                    for (int count = 1; count <= (int)maxcount; count++)
                    {
                        if (progressCallback != null)
                        {
                            // Callback exceptions are swallowed so that progress reporting cannot
                            // stop discovery.
                            try
                            {
                                if (progressCallback != null)
                                {
                                    progressCallback.Invoke(string.Format("タッチ操作プログラムの起動を待機しています({0}/{1})", count, maxcount));
                                }
                            }
                            catch { }
                        }

                        sck.SendTo(sendBuffer, sendBuffer.Length, SocketFlags.None, sendEp);
                        EndPoint receiveEp = new IPEndPoint(IPAddress.Any, 0);
                        var receiveBuffer = new byte[256];

                        try
                        {
                            // Any datagram received counts as an answer; its content is not
                            // checked, and its sender's address is returned.
                            sck.ReceiveFrom(receiveBuffer, ref receiveEp);

                            return ((IPEndPoint)receiveEp).Address.ToString();
                        }
                        catch
                        {
                            // Timeouts and other socket errors alike lead to a 1 s pause and the
                            // next attempt.
                            Thread.Sleep(1000);
                            continue;
                        }
                    }
                }
                throw new BaseException(LogLevel.Error, (int)Error.AppCommon.UNABLE_TO_LOCATE_TOUCHI, "タッチ操作プログラムを発見することができませんでした。");
            }
        }
    }
}
