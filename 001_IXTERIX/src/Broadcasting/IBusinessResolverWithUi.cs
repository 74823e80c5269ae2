/*
 * Resolver that can also edit a Business in WPF. Besides yes/no checks, its Show methods draw into
 * a supplied ContentControl and report edits through callbacks. Most members take a converter from
 * two strings to a string and a search-info dictionary. Several also take delegates that list
 * variable prompts and convert one, so the resolver can reach back into its caller. Lookups answer
 * through callbacks or return values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IBusinessResolverWithUi : IBusinessResolver
	{
		bool CanFillBlankBusiness(Business business, string hint);

		bool ShowFillBlankBusiness(Business business, Dictionary<string, string> searchinfo, Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, ContentControl panel, Func<string, string, string> converter, Action<Dictionary<string, string>, Dictionary<string, string>> changedCallback);

		bool CanJudgeCondition(Business business, Case @case);

		bool ShowJudgeCondition(Business business, Case @case, ContentControl panel, Action<object> changedCallback);

		/// <summary>
		/// Returns one key-value pair directly, unlike the callback-based lookups below.
		/// </summary>
		KeyValuePair<string, string> QueryDefaultVariable(Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter);

		string QueryVariableKey(Business business, string key, string hint, Func<string, string, string> converter);

		bool GetVariables(Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter, Action<List<Dictionary<string, string>>, string> callback);

		bool SelectVariable(Business business, Dictionary<string, string> searchinfo, string paramKey, Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, Func<string, string, string> converter, Action<Dictionary<string, string>, Dictionary<string, string>> changedCallback);
		
		bool ModifyTime(Business business, Dictionary<string, string> searchinfo, DateTime dtValue, Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, Func<string, string, string> converter, Action changedCallback);

		bool GetAllVariables(Func<string, string, string> converter, Action<Dictionary<string, List<string>>> callback);

		bool GetColumns(Action<Dictionary<string, int>> callback);
	}
}
