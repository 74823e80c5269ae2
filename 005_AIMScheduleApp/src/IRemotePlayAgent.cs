/*
 * Defines a callback-driven contract for remote script playback. Every member returns void, and
 * results arrive through caller-supplied delegates. The Script and Business pair from GetScript
 * can feed the variable, time and play calls.
 */
using System;
using System.Collections.Generic;

using IXTERIX.Scripting;
using IXTERIX.Broadcasting;

namespace AIM.ScheduleApp
{ 
    public interface IRemotePlayAgent
    {
        void GetKeys(Action<List<string>> callback);
        void GetScript(string scriptKey, Action<Script, Business> callback);
        void GetVariables(Script script, string variableKey, Business business, Action<List<Dictionary<string, string>>, string> callback);
        void SelectVariable(Script script, string variableKey, string paramKey, Business business, Action<Script, Business> callback);
        /// <summary>
        /// Like SelectVariable, this delivers a Script and Business pair through the callback
        /// rather than returning one.
        /// </summary>
        void ModifyTime(Script script, string variableKey, DateTime dtValue, Business business, Action<Script, Business> callback);
        void PlayScript(Script script, Business business, int repeat, int interval, string[] langs);
        void StopPlaying(bool result);
        void GetColumnItems(Action<Dictionary<string, int>> callback);
        /// <summary>
        /// Status reports carry two boolean flags, while the interval variant below reports a
        /// single int.
        /// </summary>
        void RegisterPlayStatusCallback(Action<bool, bool> callback);
        void RegisterPlayStatusCallbackForInterval(Action<int> callback);
    }
}
