/*
 * Host that a client play manager calls back into. It carries the UI resolver operations of
 * IBusinessResolverWithUi with fewer parameters: the string converter and the prompt-conversion
 * delegate are absent, and several methods return nothing where the resolver returns a bool.
 * Variable conversion and condition evaluation come from IPlayManagerHost.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IPlayManagerClientHost : IPlayManagerHost
	{
		bool CanFillBlankBusiness(Business business, string hint);
		bool ShowFillBlankBusiness(Business business, Dictionary<string, string> searchinfo, Func<bool, IEnumerable<VariablePrompt>> getVariables, ContentControl panel, Action<Dictionary<string, string>, Dictionary<string, string>> changedCallback);
		bool CanJudgeCondition(Business business, Case @case);
		bool ShowJudgeCondition(Business business, Case @case, ContentControl panel, Action<object> changedCallback);

		KeyValuePair<string, string> QueryDefaultVariable(Business business, Dictionary<string, string> searchinfo);

		void GetVariables(Business business, Dictionary<string, string> searchinfo, Action<List<Dictionary<string, string>>, string> callback);

		void SelectVariable(Business business, Dictionary<string, string> searchinfo, string paramKey, Func<bool, IEnumerable<VariablePrompt>> getVariables, Action<Dictionary<string, string>, Dictionary<string, string>> changedCallback);

		void ModifyTime(Business business, Dictionary<string, string> searchinfo, DateTime dtValue, Func<bool, IEnumerable<VariablePrompt>> getVariables, Action changedCallback);

		void GetAllVariables(Action<Dictionary<string, List<string>>> callback);

		void GetColumns(Action<Dictionary<string, int>> callback);
	}

}
