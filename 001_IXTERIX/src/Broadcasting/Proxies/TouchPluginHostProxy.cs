/*
 * Implements ITouchPluginHost by forwarding each call to a delegate, filled from two sources. The
 * constructor supplies the UI, registration, scheduling-dialog, variable and condition delegates;
 * RegisterPlayManager later binds the playback delegates to an IPlayManagerClient's methods and
 * subscribes to its two now-playing events, which the proxy re-raises. Until that call the
 * playback methods return null, false or an empty array, or do nothing, and the same fallback
 * applies to any constructor delegate passed as null. Every null check happens at call time, so
 * binding a client later takes effect at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Broadcasting.Library.Base;
using IXTERIX.Events;
using IXTERIX.Plugin;
using IXTERIX.Scripting;
using Condition = IXTERIX.Scripting.Condition;

namespace IXTERIX.Broadcasting.Proxies {
	public class TouchPluginHostProxy : ITouchPluginHost {
		/// <summary>
		/// This nested delegate type is distinct from
		/// PlayManagerClientHostProxy.ApplyConditionDelegate despite the identical signature, so an
		/// instance of one cannot be passed as the other without wrapping; Func cannot be used
		/// because of the out parameter.
		/// </summary>
		public delegate bool ApplyConditionDelegate(Business business, Condition condition, out bool result);
#pragma warning disable IDE1006
        private Func<XamlParts> _funcGetXamlParts;
		private Func<ITouchPlugin, string, FrameworkElement, bool> _funcRegister;
		private Func<ITouchPlugin, string, FrameworkElement, bool> _funcShowRegisterd;
		private Func<ITouchPlugin, FrameworkElement, string, string, int, bool> _funcRegisterMain;
		private Func<ITouchPlugin, string, Action, FrameworkElement, bool> _funcRegisterSetting;
		private Func<ITouchPlugin, int, int, object, List<object>, bool> _funcSendInterPluginMessage;
		private Action _actExitAppAsync;
		private Action<bool> _actScheduleModeIsEnabledChange;
		/// <summary>
		/// This field and those down to _pressedStopButton are assigned only by RegisterPlayManager
		/// and stay null until it runs.
		/// </summary>
		private Func<int, ScriptPlayInfo[]> _funcGetCurrentScriptPlayInfo;
		private Func<int, ScriptPlayInfo[]> _funcGetNowPlayingScriptPlayInfo;
		private Func<int[]> _funcGetNowPlayingLineIndexes;
		private Func<int, bool> _funcIsNowPlaying;
		/// <summary>
		/// Takes userData between sourceGuid and the panel; both ShowPlayManager overloads end up
		/// calling it.
		/// </summary>
		private Action<Script[], Business, Guid, Dictionary<string, object>, System.Windows.Controls.ContentControl, Action<Business>> _actShowPlayManager;
		private Action<Script[], System.Windows.Controls.ContentControl> _delScriptPlayManager;
		private Action<bool> _changeMultiPlayMode;
		private Action<string[]> _funcSetScriptButtonKeys;
		private Action<Script, Business, int, int, string[]> _schedulePlay;
		private Action<string, Action<Script, Business>> _getScript;
		private Action<Script, string, Business, Action<List<Dictionary<string, string>>, string>> _getVariables;
		private Action<Script, string, string, Business, Action<Script, Business>> _selectVariable;
		private Action<Script, string, DateTime, Business, Action<Script, Business>> _modifyTime;
		private Action<Action<Dictionary<string, string>>> _getPlayManagerLangSetting;
		private Action<DateTime?, System.Collections.ArrayList> _getOperationTime;
		private Action<int, bool> _scheduleStop;
		private Action _pressedStopButton;
		private Action<Action<string>> _scheduleImportSelect;
		private Action<Action<Dictionary<string, List<string>>>>  _getAllVariables;
		private Action _importFinishedClose;
		private Action<string[], Action<Dictionary<string, string>>> _scheduleNameEdit;
		private Action<Dictionary<string, string>, Action<Dictionary<string, string>>> _scheduleOffsetEdit;
		private Action _actSelectScheduleTab;
		private Action<bool> _actChangeScheduleOperation;
		private Action<bool> _actNotifyImportStatus;
		private Func<IScriptSource> _funcGetScriptSource;
		private ApplyConditionDelegate _funcApplyCondition;
		private Func<Business, VariablePrompt, bool> _funcConvertVariable;
		/// <summary>
		/// Raised only after RegisterPlayManager subscribes to a client, with the client's sender
		/// and arguments passed through unchanged rather than this proxy as sender.
		/// </summary>
		public event EventHandler<NowPlayingEventArgs> NowPlayingChanged;
		public event EventHandler<NowPlayingEventArgs> NowPlayScriptChanged;
#pragma warning restore IDE1006 
        /// <summary>
        /// Stores each delegate without a null check; none of the playback delegates are parameters
        /// here, as they come from RegisterPlayManager.
        /// </summary>
        public TouchPluginHostProxy(Func<XamlParts> funcGetXamlParts, Func<IScriptSource> funcGetScriptSource, Func<ITouchPlugin, string, FrameworkElement, bool> funcRegister, Func<ITouchPlugin, string, FrameworkElement, bool> funcShowRegisterd, Func<ITouchPlugin, FrameworkElement, string, string, int, bool> funcRegisterMain, Func<ITouchPlugin, string, Action, FrameworkElement, bool> funcRegisterSetting, Func<ITouchPlugin, int, int, object, List<object>, bool> funcSendInterPluginMessage, Action actExitAppAsync, ApplyConditionDelegate funcApplyCondition, Func<Business, VariablePrompt, bool> funcConvertVariable, Action<bool> actScheduleModeIsEnabledChange, Action<Action<string>> scheduleImportSelect, Action<Action<Dictionary<string, List<string>>>> getAllVariables, Action importFinishedClose, Action<string[], Action<Dictionary<string, string>>> scheduleNameEdit, Action<Dictionary<string, string>, Action<Dictionary<string, string>>> scheduleOffsetEdit, Action actSelectScheduleTab, Action<bool> actChangeScheduleOperation, Action<bool> actNotifyImportStatus) {
            _funcGetXamlParts = funcGetXamlParts;
			_funcGetScriptSource = funcGetScriptSource;
			_funcRegister = funcRegister;
			_funcShowRegisterd = funcShowRegisterd;
			_funcRegisterMain = funcRegisterMain;
			_funcRegisterSetting = funcRegisterSetting;
			_funcSendInterPluginMessage = funcSendInterPluginMessage;
			_actExitAppAsync = actExitAppAsync;
			_funcApplyCondition = funcApplyCondition;
			_funcConvertVariable = funcConvertVariable;
			_actScheduleModeIsEnabledChange = actScheduleModeIsEnabledChange;
			_scheduleImportSelect = scheduleImportSelect;
			_getAllVariables = getAllVariables;
			_importFinishedClose = importFinishedClose;
			_scheduleNameEdit = scheduleNameEdit;
			_scheduleOffsetEdit = scheduleOffsetEdit;
			_actSelectScheduleTab = actSelectScheduleTab;
			_actChangeScheduleOperation = actChangeScheduleOperation;
			_actNotifyImportStatus = actNotifyImportStatus;
		}

		/// <summary>
		/// A null client throws at the first assignment, so no field changes. Calling this again
		/// replaces every playback delegate with the new client's, while handlers added on the
		/// earlier client stay attached, so its events still reach this proxy's subscribers;
		/// registering the same client twice makes each event fire twice.
		/// </summary>
		public void RegisterPlayManager(IPlayManagerClient playManagerClient) {
			_funcGetCurrentScriptPlayInfo = playManagerClient.GetCurrent;
			_funcGetNowPlayingScriptPlayInfo = playManagerClient.GetNowPlaying;
			_funcGetNowPlayingLineIndexes = playManagerClient.GetNowPlayingLineIndexes;
			_funcIsNowPlaying = playManagerClient.IsNowPlaying;
			_actShowPlayManager = playManagerClient.Show;
			_delScriptPlayManager = playManagerClient.DelScript;
			_changeMultiPlayMode = playManagerClient.ChangeMultiPlayMode;
			_funcSetScriptButtonKeys = playManagerClient.SetScriptButtonKeys;
			_schedulePlay = playManagerClient.SchedulePlay;
			_getOperationTime = playManagerClient.GetOperationTime;
            _scheduleStop = playManagerClient.StopPlaying;
			_pressedStopButton = playManagerClient.PressedStopButton;
			_getScript = playManagerClient.GetScript;
			_getVariables = playManagerClient.GetVariables;
			_selectVariable = playManagerClient.SelectVariable;
			_modifyTime = playManagerClient.ModifyTime;
			_getPlayManagerLangSetting = playManagerClient.GetPlayManagerLangSetting;
			playManagerClient.NowPlayingChanged += PlayManagerClient_NowPlayingChanged;
			playManagerClient.NowPlayScriptChanged += PlayManagerClient_NowPlayScriptChanged;
		}
		/// <summary>
		/// Forwards with the original sender, so handlers see the play-manager client as the
		/// source, not this proxy.
		/// </summary>
		private void PlayManagerClient_NowPlayingChanged(object sender, NowPlayingEventArgs e) {
			if (NowPlayingChanged != null)
				NowPlayingChanged(sender, e);
		}
		private void PlayManagerClient_NowPlayScriptChanged(object sender, NowPlayingEventArgs e) {
			if (NowPlayScriptChanged != null)
				NowPlayScriptChanged(sender, e);
		}
		/// <summary>
		/// The delegate is called on every read, so the value is not cached and may differ between
		/// reads.
		/// </summary>
		public XamlParts XamlParts {
			get {
				return _funcGetXamlParts != null ? _funcGetXamlParts() : null;
			}
		}

		/// <summary>
		/// Same per-read evaluation; returns null when no script-source delegate was supplied.
		/// </summary>
		public IScriptSource ScriptSource {
			get {
				return _funcGetScriptSource != null ? _funcGetScriptSource() : null;
			}
		}

		public void ExitAppAsync() {
			if (_actExitAppAsync != null)
				_actExitAppAsync();
		}

		/// <summary>
		/// Null before RegisterPlayManager; lineIndex is passed through without checks.
		/// </summary>
		public ScriptPlayInfo[] GetCurrent(int lineIndex) {
			return _funcGetCurrentScriptPlayInfo != null ? _funcGetCurrentScriptPlayInfo(lineIndex) : null;
		}

		public ScriptPlayInfo[] GetNowPlaying(int lineIndex) {
			return _funcGetNowPlayingScriptPlayInfo != null ? _funcGetNowPlayingScriptPlayInfo(lineIndex) : null;
		}

		/// <summary>
		/// Falls back to Arrays&lt;int&gt;.Empty, unlike GetCurrent and GetNowPlaying, which fall
		/// back to null.
		/// </summary>
		public int[] GetNowPlayingLineIndexes() {
			return _funcGetNowPlayingLineIndexes != null ? _funcGetNowPlayingLineIndexes() : Arrays<int>.Empty;
		}

		public bool IsNowPlaying(int lineIndex) {
			return _funcIsNowPlaying != null ? _funcIsNowPlaying(lineIndex) : false;
		}

		/// <summary>
		/// girdKey is passed on unchanged; false means either no delegate or the delegate's own
		/// refusal.
		/// </summary>
		public bool Register(ITouchPlugin plugin, string girdKey, FrameworkElement block) {
			return _funcRegister != null ? _funcRegister(plugin, girdKey, block) : false;
		}

		public bool RegisterMain(ITouchPlugin plugin, FrameworkElement block, string title, string imageKey, int sortnum) {
			return _funcRegisterMain!=null ? _funcRegisterMain(plugin, block, title, imageKey, sortnum) : false;
		}

		public bool RegisterSetting(ITouchPlugin plugin, string title, Action callbackOnSelect, FrameworkElement block) {
			return _funcRegisterSetting != null ? _funcRegisterSetting(plugin, title, callbackOnSelect, block) : false;
		}

		public bool SendInterPluginMessage(ITouchPlugin plugin, int target, int message, object data, List<object> results) {
			return _funcSendInterPluginMessage != null ? _funcSendInterPluginMessage(plugin, target, message, data, results) : false;
		}

		/// <summary>
		/// Shorter overload; supplies null as userData and reaches the play manager through the
		/// six-argument overload.
		/// </summary>
		public void ShowPlayManager(Script[] scripts, Business business, Guid sourceGuid, ContentControl panel, Action<Business> changedCallback) {
			ShowPlayManager(scripts, business, sourceGuid, null, panel, changedCallback);
		}
        public void ShowPlayManager(Script[] scripts, Business business, Guid sourceGuid, Dictionary<string, object> userData, ContentControl panel, Action<Business> changedCallback) {
            if (_actShowPlayManager != null)
                _actShowPlayManager(scripts, business, sourceGuid, userData, panel, changedCallback);
        }

		public void DelScriptPlayManager(Script[] scripts, ContentControl panel) {
			if (_delScriptPlayManager != null)
				_delScriptPlayManager(scripts, panel);
		}

		/// <summary>
		/// Same delegate signature as Register, but stored and called separately.
		/// </summary>
		public bool ShowRegisterd(ITouchPlugin plugin, string girdKey, FrameworkElement block) {
			return _funcShowRegisterd != null ? _funcShowRegisterd(plugin, girdKey, block) : false;
		}

		/// <summary>
		/// Unlike PlayManagerClientHostProxy.ConvertVariable, no parameter-key lookup happens here;
		/// the prompt goes straight to the delegate.
		/// </summary>
		public bool ConvertVariable(Business business, VariablePrompt varp) {
			return _funcConvertVariable != null ? _funcConvertVariable(business, varp) : false;
		}

		public bool ApplyCondition(Business business, Condition condition, out bool result) {
			if (_funcApplyCondition != null)
				return _funcApplyCondition(business, condition, out result);
			// The out result must be assigned on this path too, so both outputs are false when no
			// delegate exists.
			result = false;
			return false;
		}

		public void ChangeMultiPlayMode(bool mode) {
			if (_changeMultiPlayMode != null)
				_changeMultiPlayMode(mode);
		}

		public void SetScriptButtonKeys(string[] keys) {
			if (_funcSetScriptButtonKeys != null) {
				_funcSetScriptButtonKeys(keys);
			}
		}

		/// <summary>
		/// repeat, interval and langs are forwarded as given; no range checks happen here.
		/// </summary>
		public void SchedulePlay(Script script, Business business, int repeat, int interval, string[] langs) {
			if(_schedulePlay != null)
				_schedulePlay(script, business, repeat, interval, langs);
		}

		public void ChangeScheduleON(bool status) {
		}

		/// <summary>
		/// Always passes 0 and true to the client's StopPlaying; this method takes no arguments, so
		/// callers cannot choose other values through this proxy.
		/// </summary>
		public void ScheduleStop() {
			if(_scheduleStop!=null)
				_scheduleStop(0, true);
		}

		/// <summary>
		/// Bound by RegisterPlayManager; before that the callback is never invoked.
		/// </summary>
		public void GetVariables(Script script, string variableKey, Business business, Action<List<Dictionary<string, string>>, string> callback) {
			if (_getVariables != null)
				_getVariables(script, variableKey, business, callback);
		}

		/// <summary>
		/// Without a bound client neither the selection nor changedCallback happens.
		/// </summary>
		public void SelectVariable(Script script, string variableKey, string paramKey, Business business, Action<Script, Business> changedCallback) {
			if (_selectVariable != null)
				_selectVariable(script, variableKey, paramKey, business, changedCallback);
		}
		/// <summary>
		/// As with SelectVariable, nothing happens and changedCallback is not called before
		/// RegisterPlayManager.
		/// </summary>
		public void ModifyTime(Script script, string variableKey, DateTime dtValue, Business business, Action<Script, Business> changedCallback) {
			if (_modifyTime != null)
				_modifyTime(script, variableKey, dtValue, business, changedCallback);
		}
		/// <summary>
		/// Bound by RegisterPlayManager; before that the callback is never called.
		/// </summary>
		public void GetPlayManagerLangSetting(Action<Dictionary<string, string>> callback) {
			if (_getPlayManagerLangSetting != null)
				_getPlayManagerLangSetting(callback);
		}

		public void ScheduleModeIsEnabledChange(bool status) {
			if (_actScheduleModeIsEnabledChange != null)
				_actScheduleModeIsEnabledChange(status);
		}
		/// <summary>
		/// Unlike the schedule dialogs, this delegate comes from the play-manager client, so before
		/// RegisterPlayManager the callback never runs.
		/// </summary>
		public void GetScript(string scriptKey, Action<Script, Business> callback) {
			if (_getScript != null)
				_getScript(scriptKey, callback);

		}

		/// <summary>
		/// Supplied by the constructor, so it works before any play-manager client is registered.
		/// </summary>
		public void ScheduleImportSelect(Action<string> callback) {
			if (_scheduleImportSelect != null)
				_scheduleImportSelect(callback);
		}

		/// <summary>
		/// A null callback returns early, so the delegate never receives null; the other forwarding
		/// methods pass null callbacks through unchanged.
		/// </summary>
		public void GetAllVariables(Action<Dictionary<string, List<string>>> callback) {
			if (callback == null)
				return;
			if (_getAllVariables != null)
				_getAllVariables(callback);
		}

		public void ImportFinishedClose() {
			if (_importFinishedClose != null) {
				_importFinishedClose();
			}
		}

		/// <summary>
		/// The name array and callback are forwarded as is; the callback runs only if the delegate
		/// calls it.
		/// </summary>
		public void ScheduleNameEdit(string[] name, Action<Dictionary<string, string>> callback) {
			if (_scheduleNameEdit != null)
				_scheduleNameEdit(name, callback);
		}

		/// <summary>
		/// Same pattern as ScheduleNameEdit, with a string dictionary in place of the name array.
		/// </summary>
		public void ScheduleOffsetEdit(Dictionary<string, string> list, Action<Dictionary<string, string>> callback) {
			if (_scheduleOffsetEdit != null)
				_scheduleOffsetEdit(list, callback);
		}

		public void SelectScheduleTab() {
			if (_actSelectScheduleTab != null)
				_actSelectScheduleTab();
		}

		public void ChangeScheduleOperation(bool status) {
			if (_actChangeScheduleOperation != null)
				_actChangeScheduleOperation(status);
		}

		/// <summary>
		/// As with the other constructor-supplied actions, a null delegate makes this a no-op.
		/// </summary>
		public void NotifyImportStatus(bool status) {
			if (_actNotifyImportStatus != null)
				_actNotifyImportStatus(status);
		}
	}
}
