/*
 * Relays between a touch-screen WPF front end and two remote channels: the remoting host,
 * addressed with MessageCode ids, and a play agent (_sender), addressed with RemotePlayCommand
 * ids. Control events from MainControl and SettingControl become outgoing messages. Incoming
 * STATUS, INTERVALSTATUS and STOPSTATUS payloads replace the dictionaries keyed by line index that
 * the query methods and events read. Variable prompts in scripts are resolved by SetItemsTree,
 * which fills prompt text and Business.Data through play-manager host queries. The three Release
 * overloads must run before Initialize, and Setup must run before the agent is answered.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Broadcasting;
using RemoteTranceObject;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Plugin;
using IXTERIX.Scripting;
using System.Windows.Input;
using IXTERIX.Extensions;
using IXTERIX.Logs;
using IXTERIX.Events;
using IXTERIX.Net;
using IXTERIX.PubSub;
using Condition = IXTERIX.Scripting.Condition;

namespace Plugin.PlayManager.Default.Touch
{
    public class TouchPlugin : PluginBase, ITouchPlugin, IRemotingClient, IPlayManagerClient, IRemotePlayAgent, ISubscriber<string>
    {
        /// <summary>
        /// Set by Release(IRemotingClientHost). Initialize sends through it at once, so it must be
        /// assigned first.
        /// </summary>
        private IRemotingClientHost _remoteHost = null;

        /// <summary>
        /// Set by Release(ITouchPluginHost). It registers the setting and overlay controls,
        /// supplies ScriptSource for script lookups and evaluates conditions in SetItemsTree.
        /// </summary>
        private ITouchPluginHost _host = null;

        private IPlayManagerClientHost _playManagerHost = null;
        /// <summary>
        /// Obtained in Initialize by joining the "unSelectedScript" channel. It is null before
        /// Initialize runs.
        /// </summary>
        private IPublisher<string> _unSelectedScriptItem;

        /// <summary>
        /// Latest STATUS snapshot from the remoting host, keyed by line index. Each message
        /// replaces the whole dictionary rather than merging into it. Key 0 decides MainControl's
        /// now-playing state.
        /// </summary>
        private ConcurrentDictionary<int, ScriptPlayInfo[]> _playInfos = new ConcurrentDictionary<int, ScriptPlayInfo[]>();
        /// <summary>
        /// Latest INTERVALSTATUS snapshot, keyed by line index. Only its count reaches MainControl.
        /// </summary>
        private ConcurrentDictionary<int, ScriptPlayInfo[]> _playNowInfos = new ConcurrentDictionary<int, ScriptPlayInfo[]>();
        /// <summary>
        /// Play-agent link stored by Setup. Every RemoteExec reply and every pushed play status
        /// goes through its ParamTrance. The status pushes skip the call while it is null.
        /// </summary>
        private ClassFileInfo _sender = null;
        /// <summary>
        /// Latest STOPSTATUS snapshot. Only its keys are read, through GetStopPlayingLineIndexes.
        /// </summary>
        private ConcurrentDictionary<int, bool> _stoppings = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Titles stored by SetScriptButtonKeys and returned unchanged on GETBUTTONTITLES. The
        /// value is null until that call.
        /// </summary>
        private string[] _buttontitles = null;
        /// <summary>
        /// Panel that currently holds _mainControl. Show and DelScript compare against it by
        /// reference, so the control is re-parented only when the target panel changes.
        /// </summary>
        private ContentControl _lastPanel;

        /// <summary>
        /// NowPlayingChanged fires after STATUS with the playing line keys. NowPlayScriptChanged
        /// fires after INTERVALSTATUS. PlayStopped fires after STOPSTATUS, but its arguments carry
        /// the _playInfos keys.
        /// </summary>
        public event EventHandler<NowPlayingEventArgs> NowPlayingChanged;
        public event EventHandler<NowPlayingEventArgs> NowPlayScriptChanged;
        public event EventHandler<NowPlayingEventArgs> PlayStopped;

        public TouchPlugin()
            : base()
        {
        }

        /// <summary>
        /// Builds and wires the three controls, then asks the remoting host for the current state.
        /// It dereferences _host, _remoteHost and _playManagerHost, so all three Release calls must
        /// come first.
        /// </summary>
        public void Initialize()
        {
            // Dispatcher.Invoke creates the controls on the UI thread whatever thread calls
            // Initialize. Invoke blocks until the lambda finishes, so the requests below go out
            // only after the controls exist to receive the replies.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _mainControl = new MainControl(_playManagerHost);
                _mainControl.PlayStartRequest += MainControl_PlayStartRequest;
                _mainControl.ShoeEditRequest += MainControl_ShoeEditRequest;
                _mainControl.SelectedLanguageChanged += MainControl_SelectedLanguageChanged;
                _mainControl.SelectedRepeatChanged += MainControl_SelectedRepeatChanged;
                _mainControl.SelectedIntervalChanged += MainControl_SelectedIntervalChanged;
                _mainControl.PlayStatusChanged += MainControl_PlayStatusChanged;
                _mainControl.PlayStatusNowIntervalChanged += MainControl_PlayingChangedForInterval;
                _mainControl.ScriptIntervalChanged += MainControl_ScriptIntervalChanged;
                _mainControl.ScriptIntervalPitchChanged += MainControl_ScriptIntervalPitchChanged;


                _mainControl.SelectedScriptDeleted += MainControl_SelectedScriptDeleted;

                _settingControl = new SettingControl();
                _settingControl.StopBehaviorChanged += SettingControl_StopBehaviorChanged;
                // Seeds the control from the persisted stop behaviour before any remote
                // STOPBEHAVIOR value arrives.
                _settingControl.SetStopBehavior(Settings.LastStopBehavior.Value);
                _host.RegisterSetting(this, "放送停止設定", null, _settingControl);
                _settingControl.FadeOutChanged += SettingUi_FadeOutChanged;

                _editControl = new EditControl(_playManagerHost);
                _editControl.Visibility = Visibility.Hidden;
                // The edit overlay is registered hidden under "Overlay".
                // MainControl_ShoeEditRequest later fills it and shows it under the same name.
                _host.Register(this, "Overlay", _editControl);

                _unSelectedScriptItem = PubSubCenter.Join("unSelectedScript", this);
            });

            // Requests settings, play status, stop status and fade-out state. The answers come
            // back through OnRemoteCommand(ReceivedBinaryEventArgs). OnConnected sends the same
            // four requests.
            _remoteHost.SendMessage(this, (int)MessageCode.SETTINGSTATUS);
            _remoteHost.SendMessage(this, (int)MessageCode.STATUS);
            _remoteHost.SendMessage(this, (int)MessageCode.STOPSTATUS);
            _remoteHost.SendMessage(this, (int)MessageCode.SETFADEOUT);
        }

        /// <summary>
        /// Loads the script, business, key, hint and both callbacks into the shared edit control
        /// before showing it, so the overlay opens on the item that raised the request.
        /// </summary>
        private void MainControl_ShoeEditRequest(object sender, ScriptEditEventArgs e)
        {
            _editControl.Prepare(e.Script, e.Business, e.Key, e.Hint, e.ChangedCallBack, e.ClearCallBack);
            _host.ShowRegisterd(this, "Overlay", _editControl);
        }

        /// <summary>
        /// Set to the current time plus 100 ms whenever a setting change is sent from this side.
        /// </summary>
        DateTime _ignoreSettingMessageUntil;
        /// <summary>
        /// Sends the new stop behaviour as the 4 bytes of an Int32 in machine byte order. For
        /// example, 2 becomes 02 00 00 00 on little-endian hardware. An incoming STOPBEHAVIOR
        /// message is read back with BitConverter.ToInt32 at offset 0.
        /// </summary>
        private void SettingControl_StopBehaviorChanged(object sender, GenericEventArgs<int> e)
        {
            _ignoreSettingMessageUntil = DateTime.Now.AddMilliseconds(100);
            using (var ms = new MemoryStream())
            {
                ms.Write(BitConverter.GetBytes(e.Data), 0, 4);
                _remoteHost.SendBinary(this, (int)MessageCode.STOPBEHAVIOR, ms.ToArray());
            }
        }

        /// <summary>
        /// Sends the fade-out flag as the single byte from BitConverter.GetBytes(bool): 01 for
        /// true, 00 for false. The SETFADEOUT branch of OnRemoteCommand reads it back with
        /// ToBoolean at offset 0.
        /// </summary>
        private void SettingUi_FadeOutChanged(object sender, GenericEventArgs<bool> e)
        {
            _ignoreSettingMessageUntil = DateTime.Now.AddMilliseconds(100);
            using (var ms = new MemoryStream())
            {
                ms.Write(BitConverter.GetBytes(e.Data), 0, 1);
                _remoteHost.SendBinary(this, (int)MessageCode.SETFADEOUT, ms.ToArray());
            }
        }

        /// <summary>
        /// Forwards the requested play info, serialized with ToBinary, as a START message.
        /// </summary>
        private void MainControl_PlayStartRequest(object sender, ScriptPlayEventArgs e)
        {
            _remoteHost.SendBinary(this, (int)MessageCode.START, e.PlayInfo.ToBinary());
        }

        /// <summary>
        /// The repeat and interval handlers below pass their strings through as text messages in
        /// the same way.
        /// </summary>
        private void MainControl_SelectedLanguageChanged(object sender, string[] e)
        {
            _remoteHost.SendText(this, (int)MessageCode.SELECTEDLANG, e);
        }

        private void MainControl_SelectedRepeatChanged(object sender, string e)
        {
            _remoteHost.SendText(this, (int)MessageCode.SELECTEDREPEAT, e);
        }

        private void MainControl_SelectedIntervalChanged(object sender, string e)
        {
            _remoteHost.SendText(this, (int)MessageCode.SELECTEDINTERVAL, e);
        }

        /// <summary>
        /// Interval and pitch values are sent as decimal text, so 30 travels as "30".
        /// </summary>
        private void MainControl_ScriptIntervalChanged(object sender, int e)
        {
            _remoteHost.SendText(this, (int)MessageCode.INTERVALSETTING, e.ToString());
        }

        private void MainControl_ScriptIntervalPitchChanged(object sender, int e)
        {
            _remoteHost.SendText(this, (int)MessageCode.INTERVALPITCHSETTING, e.ToString());
        }

        /// <summary>
        /// Publishes the deleted script's string on the "unSelectedScript" channel, with this
        /// plugin as the sender.
        /// </summary>
        private void MainControl_SelectedScriptDeleted(object sender, string e)
        {
            _unSelectedScriptItem.Send("unSelectedScript", e, this);
        }


        /// <summary>
        /// Pushes the play state to the agent as a two-element bool array: the playing flag, then
        /// PlayWithRemote only while playing. For example, e = false always gives {false, false}.
        /// Any failure in the push is swallowed.
        /// </summary>
        private void MainControl_PlayStatusChanged(object sender, bool e)
        {
            try
            {
                if (_sender != null)
                {
                    bool[] value = { e, e ? _mainControl.PlayWithRemote : false };
                    Log.WriteEntry("MainControl_PlayStatusChanged", value[0].ToString());
                    _sender.ParamTrance((int)RemotePlayCommand.PLAYSCRIPT, value.ToBinary());
                }
            }
            catch { }
        }
        /// <summary>
        /// Pushes MainControl's interval-play count to the agent under INTERVALSTATUS. Nothing is
        /// sent while no agent is set up.
        /// </summary>
        private void MainControl_PlayingChangedForInterval(object sender, int e)
        {
            try
            {
                if (_sender != null)
                {
                    _sender.ParamTrance((int)RemotePlayCommand.INTERVALSTATUS, e.ToBinary());
                }
            }
            catch { }
        }

        /// <summary>
        /// Re-requests the same four states as Initialize, so the UI resynchronises after each
        /// reconnect.
        /// </summary>
        public void OnConnected(EventArgs e)
        {
            _remoteHost.SendMessage(this, (int)MessageCode.SETTINGSTATUS);
            _remoteHost.SendMessage(this, (int)MessageCode.STATUS);
            _remoteHost.SendMessage(this, (int)MessageCode.STOPSTATUS);
            _remoteHost.SendMessage(this, (int)MessageCode.SETFADEOUT);
        }

        public void OnDisconnected(EventArgs e)
        {
        }

        /// <summary>
        /// Returning false reports that no inter-plugin message is handled here.
        /// </summary>
        public bool OnInterPluginMessageRecieved(ITouchPlugin sender, int message, object data, List<object> results)
        {
            return false;
        }

        public void Release(IRemotingClientHost remotingHost)
        {
            // Each Release overload only stores the host it receives. Initialize is where the
            // hosts are first used.
            _remoteHost = remotingHost;
        }

        public void Release(ITouchPluginHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Handles binary replies from the remoting host, switching on the MessageCode id. Codes
        /// not listed are ignored.
        /// </summary>
        protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
        {
            var message = e.Message;

            switch (message)
            {
                case (int)MessageCode.STATUS:
                    // The whole snapshot is swapped in. A reader holding the old dictionary keeps
                    // a consistent view of the earlier state.
                    _playInfos = e.Data.FromBinary<ConcurrentDictionary<int, ScriptPlayInfo[]>>();
                    _mainControl.ChangeInNowPlaying(_playInfos.ContainsKey(0));
                    NowPlayingChanged?.Invoke(this, new NowPlayingEventArgs(_playInfos.Keys.ToList()));
                    break;
                case (int)MessageCode.INTERVALSTATUS:
                    _playNowInfos = e.Data.FromBinary<ConcurrentDictionary<int, ScriptPlayInfo[]>>();
                    _mainControl.ChangePlayingForInterval(_playNowInfos.Count);
                    NowPlayScriptChanged?.Invoke(this, new NowPlayingEventArgs(_playNowInfos.Keys.ToList()));
                    break;
                case (int)MessageCode.STOPSTATUS:
                    Log.WriteEntry("OnRemoteCommand", "MessageCode.StopStatus");
                    _stoppings = e.Data.FromBinary<ConcurrentDictionary<int, bool>>();
                    // The event carries the play snapshot's keys, not those of the stop snapshot
                    // just stored. _stoppings is read only by GetStopPlayingLineIndexes.
                    PlayStopped?.Invoke(this, new NowPlayingEventArgs(_playInfos.Keys.ToList()));
                    break;
                case (int)MessageCode.STOPBEHAVIOR:
                    // Reads the first four bytes, mirroring the format sent by
                    // SettingControl_StopBehaviorChanged.
                    _settingControl.SetStopBehavior(BitConverter.ToInt32(e.Data, 0));
                    break;
                case (int)MessageCode.SETFADEOUT:
                    // Any non-zero first byte means true.
                    var fadeOut = BitConverter.ToBoolean(e.Data, 0);
                    _settingControl.SetEnableFadeOut(fadeOut);
                    break;
            }
        }

        /// <summary>
        /// Message and text replies from the remoting host are ignored. Only binary replies carry
        /// state.
        /// </summary>
        protected override void OnRemoteCommand(ReceivedMessageEventArgs e)
        {
        }

        protected override void OnRemoteCommand(ReceivedTextEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the first non-null host. Once a host is stored, later calls leave it unchanged.
        /// </summary>
        public void Release(IPlayManagerClientHost playManagerClientHostProxy)
        {
            if (_playManagerHost == null)
            {
                _playManagerHost = playManagerClientHostProxy;
            }
        }

        /// <summary>
        /// A null panel detaches the main control and forgets the last panel. Otherwise the scripts
        /// are shown, and the control is moved into the panel if it is not already there.
        /// </summary>
        public void Show(Script[] scripts, Business business, Guid sourceGuid, Dictionary<string, object> userData, ContentControl panel, Action<Business> changedCallback)
        {
            if (panel == null)
            {
                _mainControl.LogicalRemoveFromParent();
                _lastPanel = null;
            }
            else
            {
                // Each script is wrapped together with the shared business, source id, user data
                // and callback, plus its own resolver from GetSetItemsTree.
                _mainControl.Show(scripts.Select(script => new Touch.ScriptPackage(script, business, sourceGuid, userData, changedCallback, GetSetItemsTree(script, business))));

                // Reference comparison means showing new scripts in the same panel does not detach
                // and re-attach the control.
                if (panel != _lastPanel)
                {
                    _mainControl.LogicalRemoveFromParent();
                    panel.Content = _mainControl;
                    _lastPanel = panel;
                }
            }
        }

        /// <summary>
        /// Returns a resolver closure bound to the given business. When a caller passes a non-null
        /// altBusiness, that business is used instead; for example, resolving against a copy leaves
        /// the captured business untouched. The script argument is not used by the closure.
        /// </summary>
        private Action<TreeBase, IEnumerable<VariablePrompt>, Action<string, VariablePrompt>, Action, Business> GetSetItemsTree(Script script, Business business)
        {
            var business_ = business;

            return (item, varps, regvarp, incCount, altBusiness) =>
            {
                SetItemsTree(item, altBusiness ?? business_, varps, regvarp, incCount);
            };
        }

        /// <summary>
        /// Runs on the caller's thread. The PLAYSCRIPT branch of RemoteExec marshals to the UI
        /// dispatcher before reaching PlayScript.
        /// </summary>
        public void SchedulePlay(Script script, Business business, int repeat, int interval, string[] langs)
        {
            PlayScript(script, business, repeat, interval, langs);
        }

        /// <summary>
        /// A null script is ignored. Otherwise one package is built with an empty source Guid,
        /// empty user data and no changed callback, then played through MainControl with the final
        /// flag set to true.
        /// </summary>
        private void PlayScript(Script script, Business business, int repeat, int interval, string[] langs)
        {
            if (script != null)
            {
                var script_ = script;
                var business_ = business;
                var repeat_ = repeat;
                var interval_ = interval;

                var package = new Touch.ScriptPackage(script_, business_, Guid.Empty, new Dictionary<string, object>(), null, GetSetItemsTree(script_, business_));
                _mainControl.Play(new[] { package }, repeat_, interval_, langs, true);
            }
        }

        /// <summary>
        /// Builds a fresh "Traffic" business holding the default value of every prompt whose
        /// Language is "ja". Later lookups use it as context.
        /// </summary>
        private static Business GetRawDefaultValues(IPlayManagerClientHost host, IEnumerable<VariablePrompt> vprompts)
        {
            var business = new Business { Key = "Traffic", };

            foreach (var vprompt in vprompts.Where(vp => vp.Language == "ja"))
            {
                var variableInfo = new Dictionary<string, string>()
                {
                    { "key", vprompt.Key },
                    { "hint", vprompt.Hint },
                };
                if (vprompt.InitValue != null)
                {
                    variableInfo["initvalue"] = vprompt.InitValue;
                }

                // The same business object is passed to every query. Each later prompt can
                // therefore see defaults stored for earlier prompts, in enumeration order.
                var result = host.QueryDefaultVariable(business, variableInfo);

                // If two prompts share a key, the later result overwrites the earlier one.
                business.Data[vprompt.Key] = result.Value;
            }

            return business;
        }

        /// <summary>
        /// Walks one script tree with four callbacks. Conditions go to _host.ApplyCondition against
        /// the business. Prompts and TTS items are reported as text via regvarp, and each variable
        /// prompt is resolved in place, with its value also stored in business.Data.
        /// </summary>
        private void SetItemsTree(TreeBase item, Business business, IEnumerable<VariablePrompt> others, Action<string, VariablePrompt> regvarp, Action incCount)
        {
            var host = _playManagerHost;
            // The prompt and TTS callbacks call regvarp without a null check. Only the
            // variable-prompt path checks regvarp and incCount.
            item.SetItemsTree(
                cond =>
                {
                    var result = false;
                    _host.ApplyCondition(business, cond, out result); return result;
                },
                prom => regvarp(prom.ToString(), null),
                tts => regvarp(tts.ToString(), null),
                varp =>
                {
                    // Prompts with a null Hint skip resolution entirely but are still reported and
                    // counted at the end.
                    var key = varp.Key;
                    if (varp.Hint != null)
                    {
                        // Hint comparisons are lowercased, so "Time" and "TIME" both select the
                        // time branch.
                        if (varp.Hint.ToLower() == "time")
                        {
                            // A default time is built only when the business has no non-null value
                            // for this key yet. An existing value is kept as it is.
                            var variableExist = business.Data.ContainsKey(key);
                            if (!variableExist || business.Data[key] == null)
                            {
                                // Starts from midnight on 0001-01-01, which stays the result if
                                // every parse below fails.
                                var time = new DateTime(1, 1, 1, 0, 0, 0);
                                if (varp.Text != null && varp.Text.Length > 0)
                                {
                                    // First attempt: "7:05" gives 07:05. Input such as "7" (no
                                    // minute part) or "25:00" (hour out of range) throws, the
                                    // exception is swallowed, and the value stays at midnight.
                                    try
                                    {
                                        var timePart = varp.Text.Split(new[] { ':', });

                                        time = new DateTime(1, 1, 1, Convert.ToInt32(timePart[0]), Convert.ToInt32(timePart[1]), 0);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                // Second, checked parse. InitValue is used only when Text is
                                // empty; otherwise Text is parsed again. Hours must be 0 to 23 and
                                // minutes 0 to 59, so "24:00" is rejected and the earlier value
                                // stands.
                                var h1 = 0;
                                var m1 = 0;
                                if (varp.InitValue != null && string.IsNullOrEmpty(varp.Text))
                                {
                                    var timePart = varp.InitValue.Split(new[] { ':', });
                                    if (timePart.Length >= 2 && int.TryParse(timePart[0], out h1) && int.TryParse(timePart[1], out m1) && h1 >= 0 && h1 <= 23 && m1 >= 0 && m1 <= 59)
                                    {
                                        time = new DateTime(1, 1, 1, h1, m1, 0);
                                    }
                                }
                                else if (!string.IsNullOrEmpty(varp.Text))
                                {
                                    var timePart = varp.Text.Split(new[] { ':', });
                                    if (timePart.Length >= 2 && int.TryParse(timePart[0], out h1) && int.TryParse(timePart[1], out m1) && h1 >= 0 && h1 <= 23 && m1 >= 0 && m1 <= 59)
                                    {
                                        time = new DateTime(1, 1, 1, h1, m1, 0);
                                    }
                                }

                                // The computed default is stored so that ConvertVariable sees a
                                // value for the key.
                                business.Data[key] = time;
                            }
                            // After conversion, the prompt text is rebuilt from whatever value the
                            // business now holds for the key.
                            host.ConvertVariable(business, varp);
                            if (business.Data.ContainsKey(key) && business.Data[key] != null)
                            {
                                int hour = business.Data[key].Hour;
                                int minute = business.Data[key].Minute;

                                // No zero padding is applied: 07:05 becomes "7:5", and 00:00
                                // becomes "0:0".
                                varp.Text = string.Format("{0}:{1}", hour, minute);
                            }
                        }
                        else if (varp.Hint.ToLower() == "numeric")
                        {
                            // The numeric branch converts first, then defaults empty Text to "0"
                            // and a missing Digit to "3".
                            host.ConvertVariable(business, varp);
                            if (varp.Text == null || varp.Text.Length < 1)
                            {
                                varp.Text = "0";
                            }
                            if (string.IsNullOrEmpty(varp.Digit))
                            {
                                varp.Digit = "3";
                            }

                            // Adjustment runs only when an initial value exists or the shown text
                            // differs from the real text.
                            if ((varp.InitValue != null || varp.RealText != varp.Text))
                            {
                                int digitResult = 3;
                                int initValueInt = 0;
                                // A failed TryParse sets the value to 0. For Digit this falls
                                // outside the 1 to 4 range and is reset to 3; for InitValue it
                                // stays 0, which disables the initial-value step.
                                int.TryParse(varp.Digit, out digitResult);
                                int.TryParse(varp.InitValue, out initValueInt);
                                if (digitResult < 1 || digitResult > 4)
                                {
                                    digitResult = 3;
                                }
                                // The initial value replaces Text only when RealText is empty, the
                                // value is positive and it fits the digit count. With InitValue
                                // "12" and Digit "3", Text becomes "12". With "1234", the initial
                                // value is ignored.
                                if (string.IsNullOrEmpty(varp.RealText) && initValueInt > 0 && initValueInt.ToString().Length <= digitResult)
                                {
                                    varp.Text = initValueInt.ToString();
                                }

                                // Flat "true" zero-pads to the digit count: "12" with 3 digits
                                // becomes "012", while "1234" stays as it is, since PadLeft never
                                // truncates.
                                if (varp.Flat == "true")
                                {
                                    varp.Text = varp.Text.PadLeft(Convert.ToInt32(digitResult), '0');

                                }
                            }

                            // The numeric value is stored as text, not as a number.
                            business.Data[key] = varp.Text;
                        }
                        else
                        {
                            // Every other hint is resolved by a default-value query built from the
                            // prompt's key and hint.
                            host.ConvertVariable(business, varp);
                            var variableInfo = new Dictionary<string, string>()
                            {
                                { "key", varp.Key },
                                { "hint", varp.Hint },
                            };
                            if (varp.QueryCondition != null)
                            {
                                // QueryCondition is split on spaces into key and value pairs, and
                                // at most two pairs are used. "a b c d" adds a=b and c=d. "a b c"
                                // adds only a=b, and a single token adds nothing.
                                var kvs = varp.QueryCondition.Split(new[] { ' ', });
                                if (kvs.Length >= 2)
                                {
                                    variableInfo[kvs[0]] = kvs[1];
                                    if (kvs.Length >= 4)
                                    {
                                        variableInfo[kvs[2]] = kvs[3];
                                    }
                                }
                            }

                            // Digit and InitValue are added only when they are non-null, so a null
                            // never overwrites an entry taken from QueryCondition.
                            var vis2 = new Dictionary<string, string>()
                            {
                                { "digit", varp.Digit },
                                { "initvalue", varp.InitValue },
                            };
                            foreach (var vi2 in vis2)
                            {
                                if (vi2.Value != null)
                                {
                                    variableInfo[vi2.Key] = vi2.Value;
                                }
                            }

                            // Empty text asks the host for a default. A ParamKey of exactly ""
                            // skips the query, while a null ParamKey passes this check.
                            if (varp.Text == null || varp.Text.Length < 1)
                            {
                                if (varp.ParamKey != "")
                                {
                                    var result = new KeyValuePair<string, string>("", "");
                                    // The default is looked up against a freshly built "ja"
                                    // default business, not the business being filled.
                                    result = host.QueryDefaultVariable(GetRawDefaultValues(host, others), variableInfo);
                                    varp.Text = result.Value;
                                    // The returned key is copied into ParamKey on every prompt
                                    // with the same key and hint, including this one when it
                                    // appears in others.
                                    foreach (var otherPrompt in others)
                                    {
                                        if (otherPrompt != null && otherPrompt.Key != null && otherPrompt.Hint != null && otherPrompt.Key == key && otherPrompt.Hint == variableInfo["hint"])
                                        {
                                            otherPrompt.ParamKey = result.Key;
                                        }
                                    }
                                }
                            }
                            else if (varp.Text != varp.RealText && varp.RealText != null || varp.ParamKey == null)
                            {
                                // This branch is reached when the text has diverged from a
                                // non-null RealText, or when ParamKey is null. && binds tighter
                                // than ||, so a null ParamKey alone is enough.
                                var result = new KeyValuePair<string, string>("", "");
                                // InitValue is blanked for this query, so the lookup is based on
                                // the current context rather than on the prompt's initial value.
                                variableInfo["initvalue"] = "";
                                result = host.QueryDefaultVariable(GetRawDefaultValues(host, others), variableInfo);
                                // An empty answer keeps the current text. Either way, RealText is
                                // then synchronised to Text, so the next pass sees no divergence.
                                if (!string.IsNullOrEmpty(result.Value))
                                {
                                    varp.Text = result.Value;
                                }
                                varp.RealText = varp.Text;
                                foreach (var otherPrompt in others)
                                {
                                    if (otherPrompt != null && otherPrompt.Key != null && otherPrompt.Hint != null && otherPrompt.Key == key && otherPrompt.Hint == variableInfo["hint"])
                                    {
                                        otherPrompt.ParamKey = result.Key;
                                    }
                                }
                            }

                            // The resolved text, queried or kept, is what the business stores for
                            // the key.
                            business.Data[key] = varp.Text;
                        }
                    }

                    // Every variable prompt is reported and counted, whatever its hint, including
                    // prompts with a null Hint.
                    if (regvarp != null)
                        regvarp(null, varp);
                    if (incCount != null)
                        incCount();
                }
            );
        }

        /// <summary>
        /// Removes the scripts from the main control, then moves it into the given panel if that
        /// panel differs from the current one.
        /// </summary>
        public void DelScript(Script[] scripts, ContentControl panel)
        {
            _mainControl.DelScript(scripts);

            if (panel != _lastPanel)
            {
                _mainControl.LogicalRemoveFromParent();
                panel.Content = _mainControl;
                _lastPanel = panel;
            }
        }

        public void SetScriptButtonKeys(string[] keys)
        {
            _buttontitles = keys;
        }

        /// <summary>
        /// Returns the line indexes in the latest STATUS snapshot. The array is empty until the
        /// first snapshot arrives.
        /// </summary>
        public int[] GetNowPlayingLineIndexes()
        {
            return _playInfos.Keys.ToArray();
        }

        public bool IsNowPlaying(int lineIndex)
        {
            // True only for lines present in the latest STATUS snapshot.
            return _playInfos.ContainsKey(lineIndex);
        }

        /// <summary>
        /// Returns the play infos for the line from the STATUS snapshot, or null if the line is
        /// absent.
        /// </summary>
        public ScriptPlayInfo[] GetCurrent(int lineIndex)
        {
            ScriptPlayInfo[] current;
            if (_playInfos.TryGetValue(lineIndex, out current))
            {
                return current;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup as GetCurrent, but against the INTERVALSTATUS snapshot.
        /// </summary>
        public ScriptPlayInfo[] GetNowPlaying(int lineIndex)
        {
            ScriptPlayInfo[] nowPlaying;
            if (_playNowInfos.TryGetValue(lineIndex, out nowPlaying))
            {
                return nowPlaying;
            }
            else
            {
                return null;
            }
        }

        public int[] GetStopPlayingLineIndexes()
        {
            return _stoppings.Keys.ToArray();
        }

        /// <summary>
        /// When MainControl is in remote-play mode, withRemote is forced to true; otherwise the
        /// caller's value stands.
        /// </summary>
        public void StopPlaying(int lineIndex, bool withRemote)
        {
            if (_mainControl.PlayWithRemote)
            {
                withRemote = _mainControl.PlayWithRemote;
            }
            using (var ms = new MemoryStream())
            {
                ms.Write(BitConverter.GetBytes(lineIndex), 0, 4);
                // The payload is 8 bytes: the line index, then 1 or 0. For example, StopPlaying(2,
                // false) outside remote mode sends the Int32 2 followed by the Int32 0, and makes
                // no agent call.
                ms.Write(BitConverter.GetBytes(withRemote ? 1 : 0), 0, 4);
                _remoteHost.SendBinary(this, (int)MessageCode.STOP, ms.ToArray());
                if (withRemote)
                {
                    // With remote stopping, the agent is also told that stop was pressed, as a
                    // one-element {true} array.
                    PressStopButton(new bool[] { withRemote });
                }
            }
        }

        /// <summary>
        /// Sends the bool array to the agent as a stop-button press. Null input sends nothing, and
        /// any failure is swallowed.
        /// </summary>
        private void PressStopButton(object item)
        {
            try
            {
                if (item != null)
                {
                    bool[] stopData = item as bool[];
                    _sender.ParamTrance((int)RemotePlayCommand.TOUCHIUIPRESSSTOPBUTTON, stopData.ToBinary());
                }
            }
            catch {}
        }

        #region IPlayManagerClient Members

        /// <summary>
        /// Adapts the interface call to the private GetVariables. Both the success path and the
        /// not-found path null-check the caller's callback, and the not-found path reports (null,
        /// null).
        /// </summary>
        void IPlayManagerClient.GetVariables(Script script, string variableKey, Business business, Action<List<Dictionary<string, string>>, string> callback)
        {
            GetVariables(script, variableKey, business, (list, selection) => { if (callback != null) { callback(list, selection); } }, () => { try { if (callback != null) { callback(null, null); } } catch { } });
        }

        /// <summary>
        /// The interface callback ignores the snapshot list and returns the same script and
        /// business objects it was given.
        /// </summary>
        void IPlayManagerClient.SelectVariable(Script script, string variableKey, string paramKey, Business business, Action<Script, Business> changedCallback)
        {
            SelectVariable(script, variableKey, paramKey, business, list => { if (changedCallback != null) changedCallback(script, business); });
        }

        /// <summary>
        /// The one-parameter lambda binds to the private ModifyTime overload, whose callback is
        /// Action&lt;Script&gt;, so this is not a recursive call.
        /// </summary>
        public void ModifyTime(Script script, string variableKey, DateTime dtValue, Business business, Action<Script, Business> changedCallback)
        {
            ModifyTime(script, variableKey, dtValue, business, list => { if (changedCallback != null) changedCallback(script, business); });
        }

        #endregion

        /// <summary>
        /// Created on the UI thread in Initialize. Methods that use them before Initialize will
        /// dereference null.
        /// </summary>
        private MainControl _mainControl;
        private SettingControl _settingControl;
        private EditControl _editControl;

        public void ChangeMultiPlayMode(bool mode)
        {
            _mainControl.IsMultiPlayMode = mode;
        }

        /// <summary>
        /// Messages arriving from the channel joined in Initialize are ignored.
        /// </summary>
        public void Receive(string key, string value)
        {
        }

        public bool FromPlayWithRemote()
        {
            return _mainControl.PlayWithRemote;
        }

        public void GetClockPanel(StackPanel panel)
        {
        }

        public void GetOperationTime(DateTime? time, ArrayList list)
        {
        }

        /// <summary>
        /// Disables the play-start button while schedule mode is on and re-enables it when it is
        /// off.
        /// </summary>
        public void ChangeScheduleON(bool status)
        {
            _mainControl._isScheduleON = status;
            if(_mainControl._isScheduleON)
            {
                _mainControl.PlayStart.IsEnabled = false;
            }
            else
            {
                _mainControl.PlayStart.IsEnabled = true;
            }
            // Makes WPF re-evaluate the CanExecute state of commands, so bound controls pick up
            // the change straight away.
            CommandManager.InvalidateRequerySuggested();
        }

        public void PressedStopButton()
        {
        }

        /// <summary>
        /// Hands the persisted language dictionary to the callback. A null callback does nothing.
        /// </summary>
        public void GetPlayManagerLangSetting(Action<Dictionary<string, string>> callback)
        {
            if(callback != null)
            {
                callback(Settings.Languages.Value);
            }
        }

        /// <summary>
        /// GetScript calls back only when a script is actually resolved. The wrapper adds a null
        /// check on the caller's callback.
        /// </summary>
        void IPlayManagerClient.GetScript(string scriptKey, Action<Script, Business> callback)
        {
            GetScript(scriptKey, (script, business) => { if (callback != null) callback(script, business); });
        }

        public bool IsSelectedOperationSchedule()
        {
            return false;
        }

        public void ShowImportProgressFromTouchUi()
        {
        }

        /// <summary>
        /// Command ids exchanged with the play agent. RemoteExec answers each request with the same
        /// id it received, and the status pushes use PLAYSCRIPT, INTERVALSTATUS and
        /// TOUCHIUIPRESSSTOPBUTTON.
        /// </summary>
        private enum RemotePlayCommand
        {
            GETSCRIPTKEYS = 100,
            GETSCRIPTINFO = 101,
            GETVARIABLES = 102,
            SELECTVARIABLE = 103,
            MODIFYTIME = 104,
            PLAYSCRIPT = 105,
            STOPPLAYING = 106,
            GETALLVARIABLES = 107,
            GETBUTTONTITLES = 108,
            GETCOLUMNS = 110,
            TOUCHIACTIVE = 111,
            INTERVALSTATUS = 112,
            MANUALOFF = 113,
            SCHEDULEON = 114,
            SCHEDULEEXIT = 115,
            GETLANGSETTING = 116,
            TOUCHUIREADY = 117,
            HELLOTOUCHUI = 118,

            TOUCHIUIPRESSSTOPBUTTON = 119,

            AUTHORIZESERVICE = 120,
            TOUCHILICENSE = 121,
        }

        /// <summary>
        /// Message ids exchanged with the remoting host. The same id names both a request (for
        /// example STATUS) and the binary reply that carries its data.
        /// </summary>
        private enum MessageCode
        {
            STATUS = 1,
            START = 2,
            STOPSTATUS = 3,
            STOP = 4,
            SETTINGSTATUS = 5,
            STOPBEHAVIOR = 6,
            SELECTEDLANG = 7,
            SELECTEDREPEAT = 8,
            SELECTEDINTERVAL = 9,
            SETFADEOUT = 10,
            INTERVALSETTING = 11,
            INTERVALPITCHSETTING = 12,
            INTERVALSTATUS = 13,
        }

        /// <summary>
        /// Stores the agent link that every ParamTrance call uses. It should be called before the
        /// agent sends commands.
        /// </summary>
        public void Setup(ClassFileInfo sender)
        {
            _sender = sender;
        }

        /// <summary>
        /// Dispatches one agent command. Most branches reply through ParamTrance with the same
        /// command id, and reply failures are swallowed. Commands with a payload expect a
        /// serialized ArrayList whose elements are read by position. A null param ends the branch
        /// without any reply.
        /// </summary>
        public void RemoteExec(int command, int value, string message, byte[] param)
        {
            switch (command)
            {
                case (int)RemotePlayCommand.GETBUTTONTITLES:
                    // Sends the stored titles as they are, which is null before
                    // SetScriptButtonKeys runs.
                    _sender.ParamTrance(command, _buttontitles.ToBinary());
                    break;
                case (int)RemotePlayCommand.GETSCRIPTKEYS:
                    GetScriptKeys((keys) => { try { _sender.ParamTrance(command, keys.ToBinary()); } catch { } });
                    break;
                case (int)RemotePlayCommand.GETSCRIPTINFO:
                    if (param == null)
                    {
                        break;
                    }
                    // The payload is the serialized script key. GetScript answers with a
                    // two-element list of script and business, and sends nothing when no script
                    // resolves.
                    var key = param.FromBinary<string>();
                    GetScript(key, (script, business) =>
                    {
                        ArrayList list = new ArrayList();
                        list.Add(script);
                        list.Add(business);
                        try { _sender.ParamTrance(command, list.ToBinary()); } catch { }
                    });
                    break;
                case (int)RemotePlayCommand.GETVARIABLES:
                    if (param == null)
                    {
                        break;
                    }
                    // Expected layout: [0] script, [1] variable key, [2] business. The reply is
                    // [list, selection], or a null payload when no matching prompt exists.
                    ArrayList pl = param.FromBinary<ArrayList>();

                    Script script0 = pl[0] as Script;
                    var variableKey0 = pl[1] as string;
                    Business business0 = pl[2] as Business;

                    GetVariables(script0, variableKey0, business0, (list, selection) =>
                    {
                        ArrayList param_ = new ArrayList();
                        param_.Add(list);
                        param_.Add(selection);

                        try { _sender.ParamTrance(command, param_.ToBinary()); } catch { }
                    }, () => { try { _sender.ParamTrance(command, null); } catch { } });
                    break;
                case (int)RemotePlayCommand.SELECTVARIABLE:
                    if (param == null)
                    {
                        break;
                    }
                    // Expected layout: [0] script, [1] variable key, [2] param key, [3] business.
                    // The reply echoes the script and business after the host has processed them.
                    ArrayList pl2 = param.FromBinary<ArrayList>();

                    Script script2 = pl2[0] as Script;
                    var variableKey2 = pl2[1] as string;
                    string paramKey2 = pl2[2] as string;
                    Business business2 = pl2[3] as Business;

                    SelectVariable(script2, variableKey2, paramKey2, business2, list =>
                    {
                        ArrayList param_ = new ArrayList();
                        param_.Add(script2);
                        param_.Add(business2);

                        try { _sender.ParamTrance(command, param_.ToBinary()); } catch { }
                    });
                    break;
                case (int)RemotePlayCommand.MODIFYTIME:
                    if (param == null)
                    {
                        break;
                    }
                    ArrayList pl3 = param.FromBinary<ArrayList>();

                    Script script3 = pl3[0] as Script;
                    var variableKey3 = pl3[1] as string;
                    // Element [2] is unboxed directly, so it must hold a DateTime. The reply
                    // echoes the script and business, as SELECTVARIABLE does.
                    DateTime dt = (DateTime)pl3[2];
                    Business business3 = pl3[3] as Business;
                    ModifyTime(script3, variableKey3, dt, business3, list =>
                    {
                        ArrayList param_ = new ArrayList();
                        param_.Add(script3);
                        param_.Add(business3);

                        try { _sender.ParamTrance(command, param_.ToBinary()); } catch { }
                    });
                    break;
                case (int)RemotePlayCommand.GETALLVARIABLES:
                    GetAllVariables(result => { try { _sender.ParamTrance(command, result.ToBinary()); } catch { } });
                    break;
                case (int)RemotePlayCommand.PLAYSCRIPT:
                    if (param == null)
                    {
                        break;
                    }
                    ArrayList pl4 = param.FromBinary<ArrayList>();

                    Script script4 = pl4[0] as Script;
                    Business business4 = pl4[1] as Business;
                    // Repeat and interval go through Convert.ToInt32, so any convertible number
                    // type in the list is accepted.
                    var repeat4 = Convert.ToInt32(pl4[2]);
                    var interval4 = Convert.ToInt32(pl4[3]);
                    string[] langs4 = pl4[4] as string[];
                    // Playback touches MainControl, so it is marshalled onto the UI thread and
                    // waited on.
                    Application.Current.Dispatcher.Invoke(() => PlayScript(script4, business4, repeat4, interval4, langs4));
                    break;
                case (int)RemotePlayCommand.STOPPLAYING:
                    Application.Current.Dispatcher.Invoke(() => StopPlaying(0, true));
                    break;
                case (int)RemotePlayCommand.GETCOLUMNS:
                    GetColumns(result => { try { _sender.ParamTrance(command, result.ToBinary()); } catch { } });
                    break;
                case (int)RemotePlayCommand.TOUCHIACTIVE:
                case (int)RemotePlayCommand.MANUALOFF:
                    try
                    {
                        // "Manual" answers false and "Schedule" answers true. Any other message
                        // string gets no reply.
                        if (message == "Manual")
                        {
                            bool result = false;
                            _sender.ParamTrance(command, result.ToBinary());
                        }
                        else if (message == "Schedule")
                        {
                            bool result = true;
                            _sender.ParamTrance(command, result.ToBinary());
                        }
                    }
                    catch { }
                    break;
                case (int)RemotePlayCommand.SCHEDULEON:
                    try
                    {
                        // Acknowledges with a null payload.
                        _sender.ParamTrance(command, null);
                    }
                    catch { }
                    break;
                case (int)RemotePlayCommand.GETLANGSETTING:
                    try
                    {
                        _sender.ParamTrance(command, Settings.Languages.Value.ToBinary());
                    }
                    catch { }
                    break;
                case (int)RemotePlayCommand.TOUCHUIREADY:
                    try
                    {
                        // TOUCHUIREADY and HELLOTOUCHUI both answer true unconditionally.
                        var result = true;
                        _sender.ParamTrance(command, result.ToBinary());
                    }
                    catch { }
                    break;
                case (int)RemotePlayCommand.HELLOTOUCHUI:
                    try
                    {
                        var result = true;
                        _sender.ParamTrance(command, result.ToBinary());
                    }
                    catch { }
                    break;
                case (int)RemotePlayCommand.AUTHORIZESERVICE:
                    try
                    {
                        // Answers with the configured service type as an int.
                        int result = Settings.ServiceType;
                        _sender.ParamTrance(command, result.ToBinary());
                    }
                    catch { }
                    break;
                case (int)RemotePlayCommand.TOUCHILICENSE:
                    try
                    {
                        // Echoes the received value back unchanged.
                        _sender.ParamTrance(command, value.ToBinary());
                    }
                    catch { }
                    break;
            }
        }

        /// <summary>
        /// Returns nothing to the agent unless both the callback and the play-manager host exist;
        /// the host then invokes the callback.
        /// </summary>
        private void GetColumns(Action<Dictionary<string, int>> callback)
        {
            if (callback != null)
            {
                if (_playManagerHost != null)
                {
                    _playManagerHost.GetColumns(callback);
                }
            }
        }

        /// <summary>
        /// Collects the key of every script in the host's source, in source order.
        /// </summary>
        private void GetScriptKeys(Action<string[]> callback)
        {
            if (callback != null)
            {
                var result = _host.ScriptSource.GetList().Select(script => script.Key);
                callback(result.ToArray());
            }
        }

        /// <summary>
        /// Only a non-empty key that exists in the source is looked up. The resolved prompts are
        /// written into the object returned by DeepCopy, and a "Traffic" business collects their
        /// values.
        /// </summary>
        private void GetScript(string scriptKey, Action<Script, Business> callback)
        {
            if (!string.IsNullOrEmpty(scriptKey))
            {
                Script script = null;
                var ss = _host.ScriptSource; if (ss.ContainsKey(scriptKey)) { script = ss.Get(scriptKey).DeepCopy(); }
                // The key must split into more than two parts on '_': "a_b_c" qualifies, "a_b"
                // does not, and the callback is then never called.
                if (script != null && scriptKey.Split(new[] { '_', }).Length > 2)
                {
                    var business = new Business { Key = "Traffic" };
                    // Every variable prompt in the script, across all languages, is offered as
                    // context for the default lookups.
                    var vprompts = script.EnumDescendants().OfType<VariablePrompt>().Select(vp => vp);
                    foreach (var tree in script.EnumFilterByPrimaryLanguage())
                    {
                        // No-op reporting callbacks are passed, because only the filled business
                        // and prompts are wanted here.
                        SetItemsTree(tree, business, vprompts, (text, varp) => { }, () => { });
                    }

                    if (callback != null)
                    {
                        callback(script, business);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the prompt whose key matches and asks the host for that variable's candidates. If
        /// no prompt matches, ckberror runs instead. If a prompt matches but the host is missing,
        /// neither callback runs.
        /// </summary>
        private void GetVariables(Script script, string variableKey, Business business, Action<List<Dictionary<string, string>>, string> callback, Action ckberror)
        {
            var script_ = script;
            var business_ = business;
            var variableKey_ = variableKey;

            Dictionary<string, string> searchInfo = null;
            foreach (var tree in script_.EnumFilterByPrimaryLanguage())
            {
                // Conditions all return true, so prompts in every branch of the tree are visited,
                // not only the active ones.
                Func<Condition, bool> cond_ = cond => true;
                Action<Prompt> prom_ = prom => { };
                Action<Tts> tts_ = tts => { };
                Action<VariablePrompt> varp_ = varp =>
                {
                    if (varp.Key == variableKey_)
                    {
                        // If several prompts share the key, the last one visited provides the
                        // search info.
                        searchInfo = varp.CreateSearchInfo();
                    }
                };
                tree.SetItemsTree(cond_, prom_, tts_, varp_);
            }

            if (searchInfo != null)
            {
                if (_playManagerHost != null)
                {
                    _playManagerHost.GetVariables(business_, searchInfo, callback);
                }
            }
            else
            {
                ckberror();
            }
        }

        private void SelectVariable(Script script, string variableKey, string paramKey, Business business, Action<List<Dictionary<string, string>>> changedCallback)
        {
            var script_ = script;
            var business_ = business;
            var variableKey_ = variableKey;
            var paramKey_ = paramKey;

            // The first walk collects every primary-language variable prompt, visiting all
            // branches.
            var varps = new List<VariablePrompt>();
            foreach (var tree in script_.EnumFilterByPrimaryLanguage())
            {
                Func<Condition, bool> cond_ = cond => true;
                Action<Prompt> prom_ = prom => { };
                Action<Tts> tts_ = tts => { };
                Action<VariablePrompt> varp_ = varp =>
                {
                    varps.Add(varp);
                };
                tree.SetItemsTree(cond_, prom_, tts_, varp_);
            }
            // Gives the host either the primary-language prompts or, when asked for all languages,
            // every variable prompt in the script.
            Func<bool, IEnumerable<VariablePrompt>> others_ = allLanguage =>
            {
                if (!allLanguage)
                {
                    return varps;
                }

                return script_.EnumDescendants().OfType<VariablePrompt>().Select(vp => vp);
            };

            Dictionary<string, string> searchInfo = null;
            // The second walk finds the target prompt's search info. As in GetVariables, the last
            // match wins.
            foreach (var tree in script_.EnumFilterByPrimaryLanguage())
            {
                Func<Condition, bool> cond_ = cond => true;
                Action<Prompt> prom_ = prom => { };
                Action<Tts> tts_ = tts => { };
                Action<VariablePrompt> varp_ = varp =>
                {
                    if (varp.Key == variableKey_)
                    {
                        searchInfo = varp.CreateSearchInfo();
                    }
                };
                tree.SetItemsTree(cond_, prom_, tts_, varp_);
            }

            if (searchInfo != null)
            {
                if (_playManagerHost != null)
                {
                    // Nothing is reported when no prompt matches or the host is missing.
                    _playManagerHost.SelectVariable(business_, searchInfo, paramKey_, others_, (paramKeys, freeKeys) =>
                    {
                        var freeInfos_ = new List<Dictionary<string, string>>();
                        // Builds one snapshot for each returned key that matches a collected
                        // prompt. Keys with no matching prompt are skipped.
                        foreach (var pk in paramKeys)
                        {
                            var varp = varps.FirstOrDefault(vp => vp.Key == pk.Key);
                            if (varp != null)
                            {
                                var snapshot = new Dictionary<string, string>();
                                snapshot["key"] = varp.Key;
                                snapshot["hint"] = varp.Hint;
                                snapshot["paramkey"] = varp.ParamKey;
                                // The snapshot reports RealText, not Text, as the prompt's text.
                                snapshot["text"] = varp.RealText;

                                freeInfos_.Add(snapshot);
                            }
                        }

                        changedCallback(freeInfos_);
                    });
                }
            }
        }

        /// <summary>
        /// Uses the same two walks and others_ provider as SelectVariable, then asks the host to
        /// set the matched time variable. The callback receives the original script once the host
        /// signals completion.
        /// </summary>
        private void ModifyTime(Script script, string variableKey, DateTime dtValue, Business business, Action<Script> changedCallback)
        {
            var script_ = script;
            var business_ = business;
            var variableKey_ = variableKey;

            var varps = new List<VariablePrompt>();
            foreach (var tree in script_.EnumFilterByPrimaryLanguage())
            {
                Func<Condition, bool> cond_ = cond => true;
                Action<Prompt> prom_ = prom => { };
                Action<Tts> tts_ = tts => { };
                Action<VariablePrompt> varp_ = varp =>
                {
                    varps.Add(varp);
                };
                tree.SetItemsTree(cond_, prom_, tts_, varp_);
            }
            Func<bool, IEnumerable<VariablePrompt>> others_ = allLanguage =>
            {
                if (!allLanguage)
                {
                    return varps;
                }

                return script_.EnumDescendants().OfType<VariablePrompt>().Select(vp => vp);
            };

            Dictionary<string, string> searchInfo = null;
            foreach (var tree in script_.EnumFilterByPrimaryLanguage())
            {
                Func<Condition, bool> cond_ = cond => true;
                Action<Prompt> prom_ = prom => { };
                Action<Tts> tts_ = tts => { };
                Action<VariablePrompt> varp_ = varp =>
                {
                    if (varp.Key == variableKey_)
                    {
                        searchInfo = varp.CreateSearchInfo();
                    }
                };
                tree.SetItemsTree(cond_, prom_, tts_, varp_);
            }

            if (searchInfo != null)
            {
                if (_playManagerHost != null)
                {
                    _playManagerHost.ModifyTime(business_, searchInfo, dtValue, others_, () =>
                    {
                        changedCallback(script);
                    });
                }
            }
        }

        /// <summary>
        /// Passes the callback straight to the host. Nothing happens, and the agent gets no reply,
        /// when the host is missing.
        /// </summary>
        private void GetAllVariables(Action<Dictionary<string, List<string>>> callback)
        {
            if (_playManagerHost != null)
            {
                _playManagerHost.GetAllVariables(callback);
            }
        }
    }
}
