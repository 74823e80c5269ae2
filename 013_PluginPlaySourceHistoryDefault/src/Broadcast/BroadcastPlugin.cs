/*
 * Writes one indented JSON history file per played script line when the host raises its
 * script-play-session-end event, and serves those files back to remote clients on request. The
 * host is handed in through Release before Initialize, which creates the history folder and
 * subscribes to that event. A RequestHistory command carries a timestamp; OnRemoteCommand moves it
 * forward one millisecond, GetHistories loads the files whose name-encoded time is at or after
 * that point, and the reply returns that list with the newest date read, so the client can ask
 * again from there. _lastFileDate lets a request end early when nothing newer has been written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using IXTERIX.Broadcasting;
using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Plugin;

namespace Plugin.PlaySource.History.Default.Broadcast
{
    /// <summary>
    /// History Plug-in Default の Broadcast Plugin。
    /// </summary>
    public class BroadcastPlugin : PluginBase, IBroadcastPlugin, IRemotingServer
    {
        /// <summary>
        /// Set by Release(IBroadcastPluginHost); Initialize subscribes to an event on it, so
        /// Release must be called first.
        /// </summary>
        private IBroadcastPluginHost _host = null;
        private IRemotingServerHost _remoteHost = null;
        private bool _isInitialized = false;
        /// <summary>
        /// Date of the latest file written by this instance; it starts as null, so until something
        /// is written every request scans the folder.
        /// </summary>
        private DateTime? _lastFileDate = null;

        public bool IsInitialized { get { return this._isInitialized; } }

        /// <summary>
        /// 起動時の準備を行います
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>
        /// 閉じる前に実行されます。
        /// アプリケーションが強制終了された場合は実行されません。
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            return true;
        }

        /// <summary>
        /// Core の起動(JSON 読み込み)後に実行される初期化
        /// Broadcast プラグインのインスタンスは起動時にすべて作成されますが、有効設定でなければ本メソッドは呼び出されません。
        /// </summary>
        public void Initialize()
        {
            // Folders
            SharedFunction.CreateFolderCaseNotExists(Constz.Folder.History);

            // Events
            _host.ScriptPlaySessionEnd += Host_ScriptPlaySessionEnd;

            this._isInitialized = true;
        }

        /// <summary>
        /// Only the first PlayInfo entry is checked for null; each entry is then saved only when
        /// its first history record has a start time.
        /// </summary>
        private void Host_ScriptPlaySessionEnd(object sender, ScriptPlayEventArgs e)
        {
            // OnAir 中に再生したスクリプトがあり、実際の再生を含む場合に保存
            if (e.PlayInfo[0] == null)
            {
                return;
            }
            foreach (ScriptPlayInfo info in e.PlayInfo)
            {
                // History の記録が存在すれば処理
                if (info.History.Count > 0 && info.History[0].Start.HasValue)
                {
                    HistoryInfo historyInfo = new HistoryInfo(info);

                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(historyInfo, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(
                        Path.Combine(Constz.Folder.History,
                                     string.Format("{0:yyyyMMdd-HHmmss.fffffff}@{1}.json", historyInfo.Date, info.LineIndex)),
                        json);

                    // Lets GetHistories skip the directory scan when the requested time is already
                    // past this.
                    _lastFileDate = historyInfo.Date;
                }
            }
        }

        /// <summary>
        /// 指定した日時以降の履歴ファイルを一覧します。
        /// <para>since に指定した日時(ファイル名の日時部分と比較)以降のファイルを探します。例: 2021-01-01T00:00:00.0000000+09:00</para>
        /// </summary>
        /// <param name="since">含む</param>
        /// <param name="until">出力された最新の Date 日時</param>
        /// <returns></returns>
        private List<HistoryInfo> GetHistories(DateTime since, out DateTime until)
        {
            List<HistoryInfo> result = new List<HistoryInfo>();

            // ファイルが取得されていない
            until = since;

            // 渡された since が最後に保存した日時以降なら、得られる新しいデータはない。終わる。
            if (_lastFileDate != null && since >= _lastFileDate)
            {
                // Nothing newer exists, so an empty list is returned and until stays equal to
                // since.
                return result;
            }

            // そうでないときは、Since 以降のレコードを送る。
            var strings = Directory.GetFiles(Constz.Folder.History, "*.json");
            foreach (var str in strings)
            {
                // Files whose name does not match the write pattern are ignored; since is
                // inclusive.
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(str).Split('@')[0],
                                           "yyyyMMdd-HHmmss.fffffff",
                                           CultureInfo.InvariantCulture,
                                           DateTimeStyles.None,
                                           out DateTime time) &&
                    since <= time)
                {
                    try
                    {
                        string value = SharedFunction.ReadAllText(str, Encoding.UTF8);
                        HistoryInfo h = Newtonsoft.Json.JsonConvert.DeserializeObject<HistoryInfo>(value);
                        if (h != null)
                        {
                            result.Add(h);
                            // until ends as the Date of the last file loaded in enumeration order,
                            // or stays at since when none loads.
                            until = h.Date;
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // The read failure is wrapped in a FileException and logged through
                            // the catch below, so one unreadable file is skipped and the remaining
                            // files still load.
                            throw new FileException(LogLevel.Error,
                                                    1003011,
                                                    string.Format("履歴ファイル「{0}」の読み込みに失敗しました。この履歴項目は使用できません。", Path.GetFileName(str)),
                                                    str,
                                                    ex);
                        }
                        catch (BaseException be)
                        {
                            Log.WriteException(be);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// クライアントが接続したときに実行されます
        /// </summary>
        /// <param name="e"></param>
        public void OnClientAccept(ServerEventArgs e)
        {

        }

        /// <summary>
        /// クライアントが切断したときに実行されます
        /// </summary>
        /// <param name="e"></param>
        public void OnClientDisconnected(ServerEventArgs e)
        {

        }

        /// <summary>
        /// プラグイン間通信で他のプラグインからメッセージを受信したときに実行されます
        /// </summary>
        /// <param name="sender">メッセージを送信したプラグインのインスタンス。不明の場合はnull。</param>
        /// <param name="message">メッセージの値</param>
        /// <param name="data">メッセージの付加データ</param>
        /// <param name="results">結果を詰めるList</param>
        /// <returns></returns>
        public bool OnInterPluginMessageRecieved(IBroadcastPlugin sender, int message, object data, List<object> results)
        {
            // No inter-plugin messages are handled; false is returned for every message.
            return false;
        }

        /// <summary>
        /// 準備
        /// </summary>
        public void Prepare()
        {

        }

        /// <summary>
        /// ホストを設定します
        /// </summary>
        /// <param name="host"></param>
        public void Release(IBroadcastPluginHost host)
        {
            // Must run before Initialize, which uses this host.
            _host = host;
        }

        /// <summary>
        /// リモーティングホストを設定します
        /// </summary>
        /// <param name="remotingHost"></param>
        public void Release(IRemotingServerHost remotingHost)
        {
            _remoteHost = remotingHost;
        }

        /// <summary>
        /// リモートコマンド受信時
        /// </summary>
        /// <param name="e"></param>
        protected override void OnRemoteCommand(ReceivedTextEventArgs e)
        {
            switch ((MessageCode)e.Message)
            {
                // Text1 is the since timestamp; the reply is sent as a History message.
                case MessageCode.RequestHistory:
                    {
                        // 引数の since 日時は、onairutility plugin のほうでちゃんと一致する前提なので ms 追加で超を作る
                        System.DateTime temp = DateTime.ParseExact(e.Texts[0], "yyyy-MM-dd'T'HH:mm:ss.ffffffzzz", CultureInfo.InvariantCulture);
                        // Makes the lower bound exclusive of the time the client already has, e.g.
                        // 12:00:00.123456+09:00 becomes 12:00:00.124456, so a file stamped
                        // 12:00:00.1234560 is not sent again.
                        DateTime dateTime = temp.AddMilliseconds(1);

                        List<HistoryInfo> histories = GetHistories(dateTime, out DateTime until);

                        // Written with six fractional digits and an offset, the same format parsed
                        // above, so the client can send it back unchanged as its next since.
                        string untilStr = until.ToString("yyyy-MM-dd'T'HH:mm:ss.ffffffzzz");
                        string historiesJson = Newtonsoft.Json.JsonConvert.SerializeObject(histories);
                        // Text1 carries the until date and Text2 the history list as JSON.
                        e.Client.SendText(RemotingId, (int)MessageCode.History, new string[] { untilStr, historiesJson });
                    }
                    break;
            }
        }
    }
}
