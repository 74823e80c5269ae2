/*
 * Acts as the window's remote play agent, sending requests out through _sender and routing the
 * replies back to callbacks. Outgoing calls pack their arguments with ToBinary and send a numeric
 * RemoteCommand, and replies come back through ReceiveMessageAndData, which decodes each payload
 * with FromBinary and hands it to the callback stored in _callTable under a RemotePlayCommand key.
 * Request-style calls register their callback before sending and skip the send while one is still
 * pending, and the reply case removes that entry so it fires once. Play-status, interval,
 * manual-off, touch-activation and ready handlers stay registered and fire on every matching
 * message. Scheduled playback starts in PlayScheduleEvent, which marks the event on air and calls
 * PlayScript; stop and license messages later update that event, _canSchedulePlay and the overlay
 * on the dispatcher thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using Microsoft.Win32;
using RemoteTranceObject;
using System.Windows.Input;
using IXTERIX;
using IXTERIX.Broadcasting;
using IXTERIX.Extensions;
using IXTERIX.Logs;
using IXTERIX.Scripting;
using System.Windows.Controls;
using AIM.ScheduleApp.Touch;
using AIM.ScheduleApp.Properties;
using System.Windows.Interop;
using System.Windows.Automation;
using AIM.ScheduleApp.DataViews;
using IXTERIX.Scheduling;
using WindowState = System.Windows.WindowState;
using MessageBox = System.Windows.MessageBox;
using Binding = System.Windows.Data.Binding;
using Timer = System.Timers.Timer;

namespace AIM.ScheduleApp
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : System.Windows.Window,INotifyPropertyChanged,IRemotePlayAgent
    {
        #region RemoteMethod
        /// <summary>
        /// Sends a play request only when a play-status callback is registered under PLAYSCRIPT;
        /// without one, nothing is sent or logged and the caller gets no error.
        /// </summary>
        public void PlayScript(Script script, Business business, int repeat, int interval, string[] langs)
        {
            try
            {
                if (_callTable.ContainsKey(RemotePlayCommand.PLAYSCRIPT))
                {
                    // The five arguments are packed by position into one ArrayList and serialized
                    // as a single payload, so their order is part of the message, as with the
                    // indexed reads of obj[0] and obj[1] in the reply cases below.
                    ArrayList obj = new ArrayList() { script, business, repeat, interval, langs };
                    this._sender.ParamTrance((int)RemoteCommand.PLAYSCRIPT, obj.ToBinary());
                    // The start is logged only after ParamTrance returns without throwing, with
                    // the operating time from _parseTime and the first sub-item of the script.
                    Log.WriteEntry("PlayScript", string.Format("[運用時刻:{0}] スクリプト「{1}」の再生を開始しました。", this._parseTime.ToLongTimeString(), script.SubItems[0].ToString()));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // If sending fails for the script that PlayScheduleEvent just marked OnAir, its
                // status is put back to None so the schedule no longer shows it as playing.
                if (this._nowPlayingScheduleEvent != null && this._nowPlayingScheduleEvent.ScriptData == script)
                    this._nowPlayingScheduleEvent.Status = ScheduleStatus.None;
            }
        }
        /// <summary>
        /// IsDelivered is cleared before anything else, so a second call while it is false does
        /// nothing; result true only adds a log line naming the stopped scheduled script.
        /// </summary>
        public void StopPlaying(bool result)
        {
            if (IsDelivered)
            {
                IsDelivered = false;
                if (result)
                {
                    if (this._nowPlayingScheduleEvent != null)
                        Log.WriteEntry("StopPlaying", string.Format("[運用時刻:{0}] スクリプト「{1}」の再生をユーザー操作により停止しました。", this._parseTime.ToLongTimeString(), this._nowPlayingScheduleEvent.ScriptData.SubItems[0].ToString()));
                }
                try
                {
                    // Uses the same gate as PlayScript: STOPSCRIPT is sent only while a
                    // play-status callback is registered. An exception from the send is written to
                    // the console, and IsDelivered stays false.
                    if (_callTable.ContainsKey(RemotePlayCommand.PLAYSCRIPT))
                    {
                        this._sender.ParamTrance((int)RemoteCommand.STOPSCRIPT);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
        /// <summary>
        /// One-shot request: when a GETCOLUMNS callback is already pending, the call is ignored and
        /// the earlier callback still receives the reply from the SENDCOLUMNS case.
        /// </summary>
        public void GetColumnItems(Action<Dictionary<string, int>> callback)
        {
            try
            {
                if (!_callTable.ContainsKey(RemotePlayCommand.GETCOLUMNS))
                {
                    // The callback is stored before sending so a reply that arrives right away
                    // already finds it in _callTable.
                    _callTable[RemotePlayCommand.GETCOLUMNS] = callback;
                    this._sender.ParamTrance((int)RemoteCommand.GETCOLUMNS);
                }
            }
            catch(System.Runtime.Remoting.RemotingException ex)
            {
                Console.WriteLine(ex.Message);
                // On a remoting failure the pending entry is removed so a later call can send the
                // request again.
                _callTable.Remove(RemotePlayCommand.GETCOLUMNS);
            }
        }
        /// <summary>
        /// Replaces any earlier handler. The PLAYSCRIPT case never removes it, so it receives every
        /// play-status message, and its presence also gates PlayScript and StopPlaying.
        /// </summary>
        public void RegisterPlayStatusCallback(Action<bool, bool> callback)
        {
            this._callTable[RemotePlayCommand.PLAYSCRIPT] = callback;
        }
        /// <summary>
        /// Stored permanently, like the play-status handler; the SENDINTERVALSTATUS case passes
        /// each decoded int to it.
        /// </summary>
        public void RegisterPlayStatusCallbackForInterval(Action<int> callback)
        {
            this._callTable[RemotePlayCommand.INTERVALSTATUS] = callback;
        }

        /// <summary>
        /// Unlike the other requests, this one is sent by message name through
        /// MessageAndParamTrance, and no callback is stored for a reply. The prompt and time travel
        /// as a two-element list.
        /// </summary>
        public void GetTimeRealText(VariablePrompt varp, DateTime args)
        {
            List<Object> obj = new List<object>();
            obj.Add(varp);
            obj.Add(args);
            try
            {
                this._sender.MessageAndParamTrance("GetTimeRealText", obj.ToBinary());
            }
            catch(System.Runtime.Remoting.RemotingException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Registers no callback itself; the SENDSCRIPTINFO2 reply goes to whatever handler is
        /// stored under GETSCRIPTINFO at that time. The four arguments are packed by position.
        /// </summary>
        public void GetScriptItems(string scriptKey,Business business,Dictionary<string, string> searchInfo,Dictionary<string, string> selectedItem)
        {
            try
            {
                ArrayList obj = new ArrayList() { scriptKey, business, searchInfo, selectedItem };
                this._sender.ParamTrance((int)RemoteCommand.GETSCRIPTINFO, obj.ToBinary());
            }
            catch(System.Runtime.Remoting.RemotingException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Same one-shot pattern as GetColumnItems: register, send GETALLVARIABLES, and remove the
        /// entry if remoting fails so the call can be retried.
        /// </summary>
        public void GetAllVariables(Action<Dictionary<string, List<string>>> callback)
        {
            try
            {
                if (!_callTable.ContainsKey(RemotePlayCommand.GETALLVARIABLES))
                {
                    _callTable[RemotePlayCommand.GETALLVARIABLES] = callback;
                    this._sender.ParamTrance((int)RemoteCommand.GETALLVARIABLES);
                }
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                Console.WriteLine(ex.Message);
                _callTable.Remove(RemotePlayCommand.GETALLVARIABLES);
            }
        }
        /// <summary>
        /// The callback is stored under GETLANGSETTING, the request goes out as GETLANGUAGE, and
        /// the reply is matched in the SENDLANGUAGE case.
        /// </summary>
        public void GetTouchUiLang(Action<Dictionary<string,string>> callback)
        {
            try
            {
                if (!_callTable.ContainsKey(RemotePlayCommand.GETLANGSETTING))
                {
                    _callTable[RemotePlayCommand.GETLANGSETTING] = callback;
                   this._sender.ParamTrance((int)RemoteCommand.GETLANGUAGE);
                }
            }
            catch (System.Runtime.Remoting.RemotingException ex)
            {
                Console.WriteLine(ex.Message);
                _callTable.Remove(RemotePlayCommand.GETLANGSETTING);
            }
        }
        #endregion 
        /// <summary>
        /// Dispatches each incoming message on its numeric command. Most cases decode Param into
        /// the type their stored callback expects and invoke it; a few act on the window directly.
        /// </summary>
        public void ReceiveMessageAndData(ClassFileInfo.ClassFileInfoEventArg e)
        {
            int cmd = e.Command;

            switch (cmd)
            {
                default:
                    break;
                // Delivers a string array to the one-shot GETBUTTONTITLES handler.
                case (int)RemoteCommand.UPDATECOLUMNS:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.GETBUTTONTITLES] != null)
                    {
                        // The as-cast yields null when the stored delegate has a different
                        // signature; the entry is then still removed but nothing is invoked.
                        Action<string[]> handler = _callTable[RemotePlayCommand.GETBUTTONTITLES] as Action<string[]>;
                        // The entry is removed before the handler runs, so the handler can
                        // register a new request of the same kind without having it deleted
                        // afterward.
                        _callTable.Remove(RemotePlayCommand.GETBUTTONTITLES);
                        if (handler != null)
                        {
                            handler(e.Param.FromBinary<string[]>());
                        }
                    }
                    break;
                case (int)RemoteCommand.SENDSCRIPTKEYS:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.GETSCRIPTKEYS] != null)
                    {
                        Action<List<string>> handler = _callTable[RemotePlayCommand.GETSCRIPTKEYS] as Action<List<string>>;
                        _callTable.Remove(RemotePlayCommand.GETSCRIPTKEYS);
                        if (handler != null)
                        {
                            // The payload is serialized as a string array and turned into a List
                            // for the handler.
                            handler(e.Param.FromBinary<string[]>().ToList());
                        }
                    }
                    break;
                case (int)RemoteCommand.SENDSCRIPTINFO2:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.GETSCRIPTINFO] != null )
                    {
                        Action<Script, Business> handler = _callTable[RemotePlayCommand.GETSCRIPTINFO] as Action<Script, Business>;
                        _callTable.Remove(RemotePlayCommand.GETSCRIPTINFO);
                        if (handler != null)
                        {
                            // The payload is an ArrayList of [Script, Business]; the as-casts pass
                            // null for an element of another type instead of throwing.
                            ArrayList obj = e.Param.FromBinary<ArrayList>();
                            Script script = obj[0] as Script;
                            Business business = obj[1] as Business;
                            handler(script, business);
                        }
                    }
                    break;
                case (int)RemoteCommand.SENDVARIABLES:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.GETVARIABLES] != null)
                    {
                        Action<List<Dictionary<string, string>>,string> handler = _callTable[RemotePlayCommand.GETVARIABLES] as Action<List<Dictionary<string, string>>,string >;
                        _callTable.Remove(RemotePlayCommand.GETVARIABLES);
                        if (handler != null)
                        {
                            // Element 0 is the variable list and element 1 the default value
                            // string, read by position.
                            ArrayList obj = e.Param.FromBinary<ArrayList>();
                            List<Dictionary<string, string>> vList = obj[0] as List<Dictionary<string, string>>;
                            string defaultValue = obj[1] as string;
                            handler(vList,defaultValue);
                        }
                    }
                    break;
                // Same [Script, Business] payload as SENDSCRIPTINFO2, delivered to the one-shot
                // SELECTVARIABLE handler.
                case (int)RemoteCommand.RECEIVEVARIABLE:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.SELECTVARIABLE] != null)
                    {
                        Action<Script, Business> handler = _callTable[RemotePlayCommand.SELECTVARIABLE] as Action<Script, Business>;
                        _callTable.Remove(RemotePlayCommand.SELECTVARIABLE);
                        if (handler != null)
                        {
                            ArrayList obj = e.Param.FromBinary<ArrayList>();
                            Script script = obj[0] as Script;
                            Business business = obj[1] as Business;
                            handler(script, business);
                        }
                    }
                    break;
                // Same [Script, Business] layout again, answering a pending MODIFYTIME request.
                case (int)RemoteCommand.SENDTIMERESULT:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.MODIFYTIME] != null)
                    {
                        Action<Script, Business> handler = _callTable[RemotePlayCommand.MODIFYTIME] as Action<Script, Business>;
                        _callTable.Remove(RemotePlayCommand.MODIFYTIME);
                        if (handler != null)
                        {
                            ArrayList obj = e.Param.FromBinary<ArrayList>();
                            Script script = obj[0] as Script;
                            Business business = obj[1] as Business;
                            handler(script, business);
                        }
                    }
                    break;
                // Play-status messages carry a two-element bool array, passed to the persistent
                // handler in order; the entry is kept for later messages.
                case (int)RemoteCommand.PLAYSCRIPT:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.PLAYSCRIPT] != null)
                    {
                        Action<bool,bool> handler = _callTable[RemotePlayCommand.PLAYSCRIPT] as Action<bool,bool>;
                        if (handler != null)
                        {
                            bool[] res = e.Param.FromBinary<bool[]>();
                            handler(res[0], res[1]);
                        }
                    }
                    break;
                case (int)RemoteCommand.SENDCOLUMNS:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.GETCOLUMNS] != null)
                    {
                        Action<Dictionary<string, int>> handler = _callTable[RemotePlayCommand.GETCOLUMNS] as Action<Dictionary<string, int>>;
                        _callTable.Remove(RemotePlayCommand.GETCOLUMNS);
                        if (handler != null)
                        {
                            Dictionary<string, int> obj = e.Param.FromBinary<Dictionary<string, int>>();
                            handler(obj);
                        }
                    }
                    break;
                // A touch-activation handler, when registered, takes the decoded flag; otherwise
                // the window handles it itself through CallbackActiveWindow.
                case (int)RemoteCommand.SWITCHAIM:
                    if (e.Param != null)
                    {
                        bool trigger = e.Param.FromBinary<bool>();
                        if (_callTable.ContainsKey(RemotePlayCommand.TOUCHIACTIVE) && _callTable[RemotePlayCommand.TOUCHIACTIVE] != null)
                        {
                            Action<bool> handler = _callTable[RemotePlayCommand.TOUCHIACTIVE] as Action<bool>;
                            if (handler != null)
                            {
                               handler(trigger);
                            }
                        }
                        else
                        {
                           this.CallbackActiveWindow(trigger);
                        }
                       
                    }
                    break;
                // The interval handler is persistent and receives the decoded int on every
                // message.
                case (int)RemoteCommand.SENDINTERVALSTATUS:
                    if (_callTable[RemotePlayCommand.INTERVALSTATUS] != null)
                    {
                        Action<int> handler = _callTable[RemotePlayCommand.INTERVALSTATUS] as Action<int>;
                        if (handler != null)
                        {
                            int param = e.Param.FromBinary<int>();
                            handler(param);
                        }
                    }
                    break;
                // The manual-off callback is not removed, so each MANUALOFF message reaches it
                // with the decoded flag.
                case (int)RemoteCommand.MANUALOFF:
                    if (_callTable[RemotePlayCommand.MANUALOFF] != null)
                    {
                        System.Action<bool> callback = _callTable[RemotePlayCommand.MANUALOFF] as Action<bool>;
                        if (callback != null)
                        {
                            bool flag = e.Param.FromBinary<bool>();
                            callback(flag);
                        }
                    }
                    break;
                // BeginInvoke queues the UI work onto the window's dispatcher thread because WPF
                // elements may only be changed there. The catch covers only the queuing;
                // exceptions inside the lambda surface later on the dispatcher.
                case (int)RemoteCommand.SWITCHTOUCHUI:
                    try
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Any open version window is closed and the field cleared before the
                            // resume-confirmation control and overlay are shown and the window is
                            // maximized.
                            if (this._versionWindow != null)
                            {
                                this._versionWindow.Close();
                                this._versionWindow = null;
                            }
                            _resumeSchesuleConfimUserControl.Visibility = Visibility.Visible;
                            MainWindowOverlay.Visibility = Visibility.Visible;
                            this.Visibility = Visibility.Visible;
                            this.WindowState = System.Windows.WindowState.Maximized;
                            // Keyboard focus is moved to the window through UI Automation, using
                            // its native handle.
                            IntPtr parentHWND = new WindowInteropHelper(this).Handle;
                            AutomationElement element = AutomationElement.FromHandle(parentHWND);
                            if (element != null)
                            {
                                element.SetFocus(); 
                            }
                            Log.WriteEntry("ReceiveMessageAndData", string.Format("自動放送へ移動のボタンが押されました。"));
                        }));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    break;
                // Answers GetAllVariables; removing the entry lets the next GetAllVariables call
                // send again.
                case (int)RemoteCommand.GETALLVARIABLES:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.GETALLVARIABLES] != null)
                    {
                        Action<Dictionary<string, List<string>>> handler = _callTable[RemotePlayCommand.GETALLVARIABLES] as Action<Dictionary<string, List<string>>>;
                        _callTable.Remove(RemotePlayCommand.GETALLVARIABLES);
                        if (handler != null)
                        {
                            Dictionary<string, List<string>> obj = e.Param.FromBinary<Dictionary<string, List<string>>>();
                            handler(obj);
                        }
                    }
                    break;
                // Answers GetTouchUiLang with a string dictionary and frees the GETLANGSETTING
                // slot for the next request.
                case (int)RemoteCommand.SENDLANGUAGE:
                    if ((e.Param != null) && _callTable[RemotePlayCommand.GETLANGSETTING] != null)
                    {
                        Action<Dictionary<string,string>> handler = _callTable[RemotePlayCommand.GETLANGSETTING] as Action<Dictionary<string,string>>;
                        _callTable.Remove(RemotePlayCommand.GETLANGSETTING);
                        if (handler != null)
                        {
                            Dictionary<string, string> obj = e.Param.FromBinary<Dictionary<string, string>>();
                            handler(obj);
                        }
                    }
                    break;
                // Ready and hello handlers are both kept after use, and both receive a single
                // decoded bool.
                case (int)RemoteCommand.RECEIVETOUCHUIREADY:
                    if (e.Param != null && this._callTable.ContainsKey(RemotePlayCommand.TOUCHUIREADY) && this._callTable[RemotePlayCommand.TOUCHUIREADY] != null)
                    {
                        Action<bool> handler = _callTable[RemotePlayCommand.TOUCHUIREADY] as Action<bool>;
                        if (handler != null)
                        {
                            bool result = e.Param.FromBinary<bool>();
                            handler(result);
                        }
                    }
                    break;
                case (int)RemoteCommand.HELLOTOUCHUI:
                    if (e.Param != null && this._callTable.ContainsKey(RemotePlayCommand.HELLOTOUCHUI) && this._callTable[RemotePlayCommand.HELLOTOUCHUI] != null)
                    {
                        Action<bool> handler = _callTable[RemotePlayCommand.HELLOTOUCHUI] as Action<bool>;
                        if (handler != null)
                        {
                            bool result = e.Param.FromBinary<bool>();
                            handler(result);
                        }
                    }
                    break;
                case (int)RemoteCommand.SENDSTOPSCRIPT:
                    if (e.Param != null)
                    {
                        bool[] res = e.Param.FromBinary<bool[]>();
                        // The playing event is reset and annotated as stopped by the user only
                        // while _canSchedulePlay is false; the expired-license branch below is one
                        // place that sets it false.
                        if (this._nowPlayingScheduleEvent != null && !this._canSchedulePlay)
                        {
                            this._nowPlayingScheduleEvent.Status = ScheduleStatus.None;
                            this._nowPlayingScheduleEvent.Notify = "ユーザー操作による停止";
                        }
                    }
                    break;
                // One-shot authorization reply: the stored handler receives the decoded int once
                // and is then removed.
                case (int)RemoteCommand.AUTHORIZESERVICE:
                    if (e.Param != null && _callTable[RemotePlayCommand.AUTHORIZESERVICE] != null)
                    {
                        Action<int> handler = _callTable[RemotePlayCommand.AUTHORIZESERVICE] as Action<int>;
                        _callTable.Remove(RemotePlayCommand.AUTHORIZESERVICE);
                        if (handler != null)
                        {
                            int result = e.Param.FromBinary<int>();
                            handler(result);
                        }
                    }
                    break;
                // The decoded int picks the branch: positive shows a renewal warning with the day
                // count, negative handles expiry, and zero does nothing. For example, 30 produces
                // the text ending in あと30日です.
                case (int)RemoteCommand.LICENSECHECK:
                    if (e.Param != null)
                    {
                        int result = e.Param.FromBinary<int>();
                        if (result > 0)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (this._startupSelectScheduleUserControl != null)
                                {
                                    // The startup schedule selector is hidden while the warning
                                    // shows; callbackFromWarnLicense, passed to the control, can
                                    // bring it back.
                                    this._startupSelectScheduleUserControl.Visibility = Visibility.Hidden;
                                }
                                _warnLicenseUserControl = new Touch.WarnLicenseUserControl(null,this.callbackFromWarnLicense);
                                _warnLicenseUserControl.AttentionMessage.Text = "ライセンスを更新してください。" + Environment.NewLine;
                                _warnLicenseUserControl.DayValue.Text = "ライセンスの有効期限まであと" + result.ToString() + "日です";
                                _warnLicenseUserControl.Visibility = Visibility.Visible;
                                this.MainWindowOverlay.Children.Add(_warnLicenseUserControl);
                                this.MainWindowOverlay.Visibility = Visibility.Visible;
                            }));
                        }
                        else if (result < 0)
                        {
                            // Set before the UI work is queued, so the SENDSTOPSCRIPT branch above
                            // sees the new value even before the overlay changes.
                            this._canSchedulePlay = false;
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Every existing overlay child is hidden first, so the expiry
                                // warning added afterward is the only visible overlay element.
                                UIElementCollection elements = MainWindowOverlay.Children;
                                for (int i = 0; i < elements.Count; i++)
                                {
                                    elements[i].Visibility = Visibility.Hidden;
                                }
                                if (this._versionWindow != null)
                                {
                                    this._versionWindow.Close();
                                    this._versionWindow = null;
                                }
                                if (_importModeSelectWindow != null)
                                {
                                    this._importModeSelectWindow.Close();
                                    this._importModeSelectWindow = null;
                                }
                                // Dialog results still at None are set to Cancel, so code waiting
                                // on a file or folder selection sees a cancellation.
                                if (this._importFileSelectionDialog == System.Windows.Forms.DialogResult.None)
                                {
                                    this._importFileSelectionDialog = System.Windows.Forms.DialogResult.Cancel;
                                }
                                if (this._importFolderSelectionDialog == System.Windows.Forms.DialogResult.None)
                                {
                                    this._importFolderSelectionDialog = System.Windows.Forms.DialogResult.Cancel;
                                }
                                // This warning is built with FromImportProgressScheduleApp_Exit
                                // instead of the renewal callback, and its text says the
                                // application will close.
                                _warnLicenseUserControl = new Touch.WarnLicenseUserControl(this.FromImportProgressScheduleApp_Exit,null);
                                _warnLicenseUserControl.AttentionMessage.Text = "ライセンスの有効期限が切れています。" + Environment.NewLine;
                                _warnLicenseUserControl.DayValue.Text = "アプリケーションを終了します。";
                                _warnLicenseUserControl.Visibility = Visibility.Visible;
                                this.MainWindowOverlay.Children.Add(_warnLicenseUserControl);
                                this.MainWindowOverlay.Visibility = Visibility.Visible;
                            }));
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Shows the startup schedule selector again after the renewal warning, but only when no
        /// schedule title is set yet and the selector exists.
        /// </summary>
        private void callbackFromWarnLicense()
        {
            if (
                string.IsNullOrEmpty(this.ScheduleTitle)
                && this._startupSelectScheduleUserControl != null
                )
            {
                this._startupSelectScheduleUserControl.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Starts a scheduled event only when nothing is playing and the event has script data;
        /// otherwise the call does nothing.
        /// </summary>
        private void PlayScheduleEvent(ScheduleInfoView siv)
        {
            if (siv != null && !this.IsPlaying && siv.ScriptData != null && !this.IsPlaying)
            {
                // The event is stored and marked OnAir before sending, so a failure inside
                // PlayScript can find it and reset its status.
                this._nowPlayingScheduleEvent = siv;
                this._nowPlayingScheduleEvent.Status = ScheduleStatus.OnAir;
                this._nowPlayingScript = siv.ScriptData;
                // The speaker indicator is shown through the dispatcher, so this method can be
                // called from a thread other than the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.HeaderSpeakerView.Visibility = Visibility.Visible;
                }));
                this.PlayScript(siv.ScriptData, siv.BusinessData, siv.Repeat, siv.TimeSpan, siv.LangList);
            }
        }
    }
}
