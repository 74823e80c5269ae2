/*
 * Implements IPlayManagerClientHost and IPlayManagerHost by forwarding every call to a delegate
 * handed to the constructor. Any delegate may be null; the method then returns false, an empty
 * string or a pair of empty strings, or does nothing, and callback-style methods never invoke
 * their callback. ConvertVariable is the one method with logic of its own, resolving a parameter
 * key before converting. The fill-blank, select-variable and modify-time delegates take one more
 * argument than their interface methods, and the proxy supplies its own ConvertVariable there so
 * those paths convert prompts the same way.
 */
using System;
using System.Collections.Generic;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting.Proxies {
	public class PlayManagerClientHostProxy : IPlayManagerClientHost, IPlayManagerHost {
		/// <summary>
		/// A named delegate type is needed because Func cannot declare the out parameter through
		/// which ApplyCondition returns its outcome.
		/// </summary>
		public delegate bool ApplyConditionDelegate(Business business, Condition condition, out bool result);
#pragma warning disable IDE1006 
        private ApplyConditionDelegate _funcApplyCondition;
		private Func<Business, string, bool> _funcCanFillBlankBusiness;
		private Func<Business, Case, bool> _funcCanJudgeCondition;
		private Func<Business, VariablePrompt, bool> _funcConvertVariable;
		private Func<Business, Dictionary<string, string>, Func<bool, IEnumerable<VariablePrompt>>, Func<Business, VariablePrompt, bool>, System.Windows.Controls.ContentControl, Action<Dictionary<string, string>, Dictionary<string, string>>, bool> _funcShowFillBlankBusiness;
		private Func<Business, Case, System.Windows.Controls.ContentControl, Action<object>, bool> _funcShowJudgeCondition;
		private Func<Business, Dictionary<string, string>, KeyValuePair<string, string>> _funcQueryDefaultVariable;
		private Func<Business, string, string, string> _funcQueryVariableKey;
		private Action<Business, Dictionary<string, string>, Action<List<Dictionary<string, string>>, string>> _actionGetVariables;
		private Action<Business, Dictionary<string, string>, string, Func<bool, IEnumerable<VariablePrompt>>, Func<Business, VariablePrompt, bool>, Action<Dictionary<string, string>, Dictionary<string, string>>> _actionSelectVariable;
		private Action<Business, Dictionary<string, string>, DateTime, Func<bool, IEnumerable<VariablePrompt>>, Func<Business, VariablePrompt, bool>, Action> _actionModifyTime;
		private Action<Action<Dictionary<string, List<string>>>> _actionGetAllVariables;
		private Action<Action<Dictionary<string, int>>> _actionGetColumns;
#pragma warning restore IDE1006
        /// <summary>
        /// Each delegate is stored as given with no null check; every forwarding method tests its
        /// own field when called, so a host can leave any capability out by passing null.
        /// </summary>
        public PlayManagerClientHostProxy(ApplyConditionDelegate funcApplyCondition, Func<Business, string, bool> funcCanFillBlankBusiness, Func<Business, Case, bool> funcCanJudgeCondition, Func<Business, VariablePrompt, bool> funcConvertVariable, Func<Business, Dictionary<string, string>, Func<bool, IEnumerable<VariablePrompt>>, Func<Business, VariablePrompt, bool>, System.Windows.Controls.ContentControl, Action<Dictionary<string, string>, Dictionary<string, string>>, bool> funcShowFillBlankBusiness, Func<Business, Case, System.Windows.Controls.ContentControl, Action<object>, bool> funcShowJudgeCondition, Func<Business, Dictionary<string, string>, KeyValuePair<string, string>> funcQueryDefaultVariable, Func<Business, string, string, string> funcQueryVariableKey, Action<Business, Dictionary<string, string>, Action<List<Dictionary<string, string>>, string>> actionGetVariables, Action<Business, Dictionary<string, string>, string, Func<bool, IEnumerable<VariablePrompt>>, Func<Business, VariablePrompt, bool>, Action<Dictionary<string, string>, Dictionary<string, string>>> actionSelectVariable, Action<Business, Dictionary<string, string>, DateTime, Func<bool, IEnumerable<VariablePrompt>>, Func<Business, VariablePrompt, bool>, Action> actionModifyTime, Action<Action<Dictionary<string, List<string>>>> actionGetAllVariables, Action<Action<Dictionary<string, int>>> actionGetColumns) {
			_funcApplyCondition = funcApplyCondition;
			_funcCanFillBlankBusiness = funcCanFillBlankBusiness;
			_funcCanJudgeCondition = funcCanJudgeCondition;
			_funcConvertVariable = funcConvertVariable;
			_funcShowFillBlankBusiness = funcShowFillBlankBusiness;
			_funcShowJudgeCondition = funcShowJudgeCondition;
			_funcQueryDefaultVariable = funcQueryDefaultVariable;
			_funcQueryVariableKey = funcQueryVariableKey;
			_actionGetVariables = actionGetVariables;
			_actionSelectVariable = actionSelectVariable;
			_actionModifyTime = actionModifyTime;
			_actionGetAllVariables = actionGetAllVariables;
			_actionGetColumns = actionGetColumns;
		}
		#region IPlayManagerClientHost メンバ

		public bool ApplyCondition(Business business, Condition condition, out bool result) {
			if (_funcApplyCondition != null)
				return _funcApplyCondition(business, condition, out result);
			// The out parameter must be assigned on every path, so without a delegate both result
			// and the return value are false.
			result = false;
			return false;
		}
		public bool CanFillBlankBusiness(Business business, string hint) {
			return _funcCanFillBlankBusiness != null ? _funcCanFillBlankBusiness.Invoke(business, hint) : false;
		}
		public bool CanJudgeCondition(Business business, Case @case) {
			return _funcCanJudgeCondition != null ? _funcCanJudgeCondition.Invoke(business, @case) : false;
		}
		/// <summary>
		/// Key resolution runs only when both _funcConvertVariable and _funcQueryDefaultVariable
		/// are set, yet it goes through QueryVariableKey, which uses _funcQueryVariableKey and
		/// yields "" when that is null. A non-empty key overwrites varp.ParamKey before conversion:
		/// a lookup returning "abc" makes the converter see ParamKey "abc", while "" leaves
		/// ParamKey as it was. varp is dereferenced in that case, so it must not be null.
		/// </summary>
		public bool ConvertVariable(Business business, VariablePrompt varp) {
			if (_funcConvertVariable != null) {
				if (_funcQueryDefaultVariable != null) {
					var key = QueryVariableKey(business, varp.Key, varp.Hint);
					if (key.Length > 0)
						varp.ParamKey = key;
				}
				return _funcConvertVariable(business, varp);
			}
			return false;
		}
		public bool ShowFillBlankBusiness(Business business, Dictionary<string, string> searchinfo, Func<bool, IEnumerable<VariablePrompt>> getVariables, System.Windows.Controls.ContentControl panel, Action<Dictionary<string, string>, Dictionary<string, string>> changedCallback) {
			// this.ConvertVariable is passed as the converter, so prompts converted by the
			// fill-blank UI go through the key resolution above.
			return _funcShowFillBlankBusiness != null ? _funcShowFillBlankBusiness.Invoke(business, searchinfo, getVariables, this.ConvertVariable, panel, changedCallback) : false;
		}
		public bool ShowJudgeCondition(Business business, Case @case, System.Windows.Controls.ContentControl panel, Action<object> changedCallback) {
			return _funcShowJudgeCondition != null ? _funcShowJudgeCondition.Invoke(business, @case, panel, changedCallback) : false;
		}
		public KeyValuePair<string, string> QueryDefaultVariable(Business business, Dictionary<string, string> searchinfo) {
			// The fallback pair holds two empty strings, whereas a default KeyValuePair<string,
			// string> would hold nulls.
			return _funcQueryDefaultVariable != null ? _funcQueryDefaultVariable.Invoke(business, searchinfo) : new KeyValuePair<string, string>("", "");
		}
		public string QueryVariableKey(Business business, string key, string hint) {
			return _funcQueryVariableKey != null ? _funcQueryVariableKey(business, key, hint) : "";
		}
		/// <summary>
		/// With no delegate the callback is never called, so a caller waiting for the variable list
		/// gets no reply at all.
		/// </summary>
		public void GetVariables(Business business, Dictionary<string, string> searchinfo, Action<List<Dictionary<string, string>>, string> callback) {
			if(_actionGetVariables != null)
				_actionGetVariables(business, searchinfo, callback);
		}
		public void SelectVariable(Business business, Dictionary<string, string> searchinfo, string paramKey, Func<bool, IEnumerable<VariablePrompt>> getVariables, Action<Dictionary<string, string>, Dictionary<string, string>> changedCallback) {
			// As in ShowFillBlankBusiness, the proxy's own ConvertVariable is inserted between
			// getVariables and changedCallback.
			if(_actionSelectVariable != null)
				_actionSelectVariable(business, searchinfo, paramKey, getVariables, this.ConvertVariable, changedCallback);
		}
		public void ModifyTime(Business business, Dictionary<string, string> searchinfo, DateTime dtValue, Func<bool, IEnumerable<VariablePrompt>> getVariables, Action changedCallback) {
			// Same converter insertion; here changedCallback takes no arguments.
			if(_actionModifyTime != null)
				_actionModifyTime(business, searchinfo, dtValue, getVariables, this.ConvertVariable, changedCallback);
		}
		/// <summary>
		/// A missing delegate means the callback never runs; a null callback is passed through
		/// unchanged, unlike TouchPluginHostProxy.GetAllVariables.
		/// </summary>
		public void GetAllVariables(Action<Dictionary<string, List<string>>> callback) {
			if (_actionGetAllVariables != null)
				_actionGetAllVariables(callback);
		}
		public void GetColumns(Action<Dictionary<string, int>> callback) {
			if(_actionGetColumns != null)
				_actionGetColumns(callback);
		}

		#endregion

	}
}
