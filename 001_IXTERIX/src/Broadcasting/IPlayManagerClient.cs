/*
 * Client-side play manager working inside WPF panels. It shows and removes scripts, schedules
 * plays with a repeat count, interval and languages, and fills clock and operation-time views.
 * Release hands it the client host. Data queries such as GetScript, GetVariables and the language
 * setting answer through callbacks rather than return values. Play-line state and events come from
 * IPlayManagerCore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public interface IPlayManagerClient : IPlayManagerCore
	{
		void Release(IPlayManagerClientHost playManagerClientHostProxy);

		void Show(Script[] scripts, Business business, Guid sourceGuid, Dictionary<string, object> userData, ContentControl panel, Action<Business> changedCallback);
		
		void ChangeMultiPlayMode(bool mode);

		void DelScript(Script[] scripts, ContentControl panel);
		
		void SetScriptButtonKeys(string[] keys);

		void SchedulePlay(Script script, Business business, int repeat, int interval, string[] langs);

		void GetClockPanel(StackPanel panel);

		void GetOperationTime(DateTime? time, ArrayList list);

		void ChangeScheduleON(bool status);

		void PressedStopButton();

		void GetScript(string scriptKey, Action<Script, Business> callback);

		void GetVariables(Script script, string variableKey, Business business, Action<List<Dictionary<string, string>>, string> callback);

		void SelectVariable(Script script, string variableKey, string paramKey, Business business, Action<Script, Business> changedCallback);

		void ModifyTime(Script script, string variableKey, DateTime dtValue, Business business, Action<Script, Business> changedCallback);

		void GetPlayManagerLangSetting(Action<Dictionary<string, string>> callback);

		bool IsSelectedOperationSchedule();

		void ShowImportProgressFromTouchUi();
	}
}
