/*
 * Carries the data for a script-edit event: a Script, its Business value, a key string, a hint
 * string and two callbacks. The first callback takes a Business, two string dictionaries and a
 * flag. The second takes a Business and an action over a string and a VariablePrompt. Every field
 * is readonly and set once by the constructor, so handlers read a fixed snapshot and can report
 * back only through the callbacks.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Broadcasting;
using IXTERIX.Scripting;

namespace IXTERIX.Events
{
    /// <summary>
    /// スクリプト編集イベント用
    /// </summary>
    public class ScriptEditEventArgs : EventArgs
    {
        /// <summary>
        /// スクリプトオブジェクト
        /// </summary>
        public readonly Script Script;
        /// <summary>
        /// 放送区分
        /// </summary>
        public readonly Business Business;
        /// <summary>
        /// TempScriptKey
        /// </summary>
        public readonly string Key;
        /// <summary>
        /// 一時保存済みのスクリプト文字列
        /// </summary>
        public readonly string Hint;
        /// <summary>
        /// スクリプト作成書変更検知用
        /// </summary>
        public readonly Action<Business, Dictionary<string, string>, Dictionary<string, string>, bool> ChangedCallBack;
        /// <summary>
        /// スクリプト作成書削除用
        /// </summary>
        public readonly Action<Action<string, VariablePrompt>, Business> ClearCallBack;

        /// <param name="script">スクリプトオブジェクト</param>
        /// <param name="business">放送区分</param>
        /// <param name="key">TempScriptKey</param>
        /// <param name="hint">一時保存済みのスクリプト文字列</param>
        /// <param name="changedCallBack">スクリプト作成書変更検知用</param>
        /// <param name="clearCallBack">スクリプト作成書削除用</param>
        public ScriptEditEventArgs(Script script, Business business, string key, string hint, Action<Business, Dictionary<string, string>, Dictionary<string, string>, bool> changedCallBack, Action<Action<string, VariablePrompt>, Business> clearCallBack)
        {
            Script = script;
            Business = business;
            Key = key;
            Hint = hint;
            // The callbacks are stored as passed, with no null check, so a handler must allow for
            // either one being null before invoking it.
            ChangedCallBack = changedCallBack;
            ClearCallBack = clearCallBack;
        }
    }
}
