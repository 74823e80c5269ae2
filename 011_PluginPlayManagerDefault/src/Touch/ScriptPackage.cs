/*
 * Bundles a script with its business, a source Guid, user data and two delegates. One delegate
 * reports business changes; the other takes a tree item, its variable prompts, a per-variable
 * callback, an action and the business. The constructor only stores its arguments, and every field
 * stays public and writable.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Broadcasting;
using IXTERIX.Scripting;

namespace Plugin.PlayManager.Default.Touch
{
    /// <summary>
    /// 한 스크립트와 연관된 모든 조작의 단위
    /// </summary>
    public class ScriptPackage 
    {
        public Script _script;
        public Business _business;
        public Guid _sourceGuid;
        public Dictionary<string, object> _userData;
        public Action<Business> _changedCallback;
        public Action<TreeBase, IEnumerable<VariablePrompt>, Action<string, VariablePrompt>, Action, Business> _setItemsTree;

        public ScriptPackage(
            Script script, 
            Business business, 
            Guid sourceGuid, 
            Dictionary<string, object> userData,
            Action<Business> changedCallback, 
            Action<TreeBase, IEnumerable<VariablePrompt>, Action<string, VariablePrompt>, Action, Business> setItemsTree)
        {
            _script = script;
            _business = business;
            _sourceGuid = sourceGuid;
            _userData = userData;
            _changedCallback = changedCallback;
            _setItemsTree = setItemsTree;
        }
    }
}
