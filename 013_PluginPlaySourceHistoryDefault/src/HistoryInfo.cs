/*
 * A record of one finished playback, copied from a ScriptPlayInfo or left empty by the
 * parameterless constructor.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Broadcasting;

namespace Plugin.PlaySource.History.Default
{
    /// <summary>
    /// 履歴一件。放送サーバーで JSON ファイルに書かれ、タッチパネルに送られて再放送に使われる。
    /// </summary>
    public class HistoryInfo
    {
        public HistoryInfo()
        {
        }

        /// <summary>
        /// 再生を終えたプレイ情報から作る。Date は記録した日時（ファイル名にもなる）。
        /// </summary>
        public HistoryInfo(ScriptPlayInfo info)
        {
            // Local time, not UTC.
            Date = DateTime.Now;
            // Taken from FixedScript, so the key is the one that was actually played.
            ScriptKey = info.FixedScript.Key;
            Business = info.Business;
            UserData = info.UserData;
            Repeat = info.Repeat;
            Interval = info.Interval;
            // Holds the play results of the finished playback.
            History = info.History;
        }

        public DateTime Date { get; set; }
        public string ScriptKey { get; set; }
        public Business Business { get; set; }
        public Dictionary<string, dynamic> UserData { get; set; }
        public int Repeat { get; set; }
        public int Interval { get; set; }
        public List<PlayResult> History { get; set; }
    }
}
