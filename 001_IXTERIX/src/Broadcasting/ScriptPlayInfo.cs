/*
 * Holds one scheduled playback of a script together with its play conditions and a history of
 * results that only grows. The constructor fixes the script, priority, identifier and language
 * array. The scheduling fields (repeat count, interval, line, next play time, play count) are set
 * afterwards through properties. Each AddHistory call appends a PlayResult, and CurrentResult
 * reads the last entry, so callers see the newest state without tracking it themselves. PlayResult
 * records a result code with the time it was created, plus optional start, end and language data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
    /// <summary>
    /// 再生するスクリプト一件と、その再生条件・再生履歴
    /// </summary>
    [Serializable]
    public class ScriptPlayInfo
    {
        public ScriptPlayInfo(Script script, PlayPriority priority, Guid guid, List<string> languages)
        {
            FixedScript = script;
            Priority = priority;
            Guid = guid;
            // A null language list becomes an empty array, so FixedLanguages is not null right
            // after construction. ToArray builds a new array, so later changes to the caller's
            // list do not reach this object.
            FixedLanguages = (languages ?? new List<string>()).ToArray();
        }

        /// <summary>再生する（条件・変数を確定させる）スクリプト</summary>
        public Script FixedScript { get; set; }
        /// <summary>再生する言語</summary>
        public string[] FixedLanguages { get; set; }
        public PlayPriority Priority { get; set; }
        /// <summary>この再生の識別子</summary>
        public Guid Guid { get; set; }
        /// <summary>再生元（再生要求）の識別子</summary>
        public Guid SourceGuid { get; set; }
        public Business Business { get; set; }
        public Dictionary<string, object> UserData { get; set; }
        /// <summary>再生回数（-1は無制限）</summary>
        public int Repeat { get; set; }
        /// <summary>再生間隔（秒）</summary>
        public int Interval { get; set; }
        /// <summary>出力先の回線</summary>
        public int LineIndex { get; set; }
        /// <summary>再生した回数</summary>
        public int PlayCount { get; set; }
        /// <summary>次に再生する時刻（連続再生の対象でなければnull）</summary>
        public DateTime? NextPlay { get; set; }
        /// <summary>次のスクリプトまでの間隔（ミリ秒）</summary>
        public int ScriptIntervalMilliseconds { get; set; }

        /// <summary>再生履歴（古い順）</summary>
        public List<PlayResult> History { get; set; } = new List<PlayResult>();

        /// <summary>最新の履歴。まだ無ければ結果 None の履歴です。</summary>
        public PlayResult CurrentResult
        {
            // With no history yet, each read builds a fresh None result stamped with the current
            // time. It is not added to History, so the list stays empty until AddHistory runs.
            get { return History.LastOrDefault() ?? new PlayResult(ScriptPlayResult.None); }
        }

        public void AddHistory(ScriptPlayResult result)
        {
            // Wrapping the code here stamps Date with the moment of recording.
            AddHistory(new PlayResult(result));
        }

        public void AddHistory(PlayResult result)
        {
            History.Add(result);
        }
    }

    /// <summary>
    /// 再生履歴一件：結果、記録時刻、再生の開始・終了時刻と再生した言語
    /// </summary>
    [Serializable]
    public class PlayResult
    {
        /// <summary>
        /// Leaves Result at its default and Date, Start, End and Languages unset.
        /// </summary>
        public PlayResult()
        {
        }

        public PlayResult(ScriptPlayResult result)
        {
            Result = result;
            // Local clock time, not UTC.
            Date = DateTime.Now;
        }

        public ScriptPlayResult Result { get; set; }
        public DateTime Date { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public string[] Languages { get; set; }
    }
}
