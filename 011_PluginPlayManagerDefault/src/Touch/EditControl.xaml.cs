/*
 * Builds an editable view of a script: its primary-language items become text runs in
 * ScriptContents, and each variable prompt becomes a selectable button. Prepare creates closures
 * over the business and two key dictionaries, rebuilds the buttons, and selects one so that the
 * host's fill-in editor opens in EditorHolder. Edits reported by that editor are merged into the
 * dictionaries, refresh the button texts and set _modified, which enables Save. Save and Cancel
 * pass the dictionaries to the caller's callback with a commit flag and hide the control. Clear
 * empties the business data and re-invokes the selected button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using IXTERIX.Broadcasting;
using IXTERIX.Scripting;
using IXTERIX.Wpf.Controls;
using Plugin.PlayManager.Default.Touch.DataViews;


namespace Plugin.PlayManager.Default.Touch
{
    /// <summary>
    /// EditControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EditControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// Buttons for the variable prompts currently shown, in script order; SetItemsTree gives
        /// each one a PromptItemView as its DataContext.
        /// </summary>
        List<ColorSelectableButton> _buttons = new List<ColorSelectableButton>();
        private IPlayManagerClientHost _host;
        /// <summary>
        /// Built by Prepare; passing true commits and passing false cancels.
        /// </summary>
        private Action<bool> _handlerExecuted = null;
        private Action _clearCallback = null;
        /// <summary>
        /// Set by an edit or a clear after Prepare; Save_CanExecute reads it to enable Save.
        /// </summary>
        private bool _modified = false;

        public EditControl(IPlayManagerClientHost playManagerClientHostProxy)
        {
            InitializeComponent();
            _host = playManagerClientHostProxy;
        }

        public void Prepare(Script script, Business business, string key, string hint, 
            Action<Business, Dictionary<string, string>, Dictionary<string, string>, bool> changedCallback, 
            Action<Action<string, VariablePrompt>, Business> clearCallback )
        {

            Dictionary<string, string> paramKeys = new Dictionary<string, string>();//추가된 파라미터
            Dictionary<string, string> freeKeys = new Dictionary<string, string>();//제거된 파라미터
            // Both dictionaries are shared by this handler and the business-changed handler, so
            // the keys gathered from editor edits are what Save or Cancel sends to
            // changedCallback.
            _handlerExecuted = GetHandlerExecuted(business, paramKeys, freeKeys, changedCallback);
            _clearCallback = GetClearCallbackFunc(clearCallback, business);
            _modified = false;
            var handlerButtonClicked = new System.Windows.RoutedEventHandler(
                GetHandlerParamButtonClicked(business, GetFuncGetVariables(script), GetHandlerBusinessChanged(paramKeys, freeKeys)));
			// Detaches and unbinds the previous session's buttons before the inline content is
			// rebuilt.
			foreach (var button in _buttons)
			{
                button.Click -= handlerButtonClicked;
                button.DataContext = null;
			}
            _buttons.Clear();
            ScriptContents.Inlines.Clear();
            EditorHolder.Content = null;
			// Each item appends its text runs and buttons to ScriptContents in order.
			foreach (var item in script.EnumFilterByPrimaryLanguage())
			{
                SetItemsTree(item, business, _buttons, handlerButtonClicked);
			}
            ColorSelectableButton target = null;
			// A non-empty hint picks the button whose variable matches both key and hint, so a
			// prompt with the same key but a different hint is skipped.
			if(hint.Length > 0)
			{
                target = _buttons.FirstOrDefault(obj =>
                {
                    PromptItemView pivew = obj.DataContext as PromptItemView;
                    VariablePrompt vp = pivew.Variable;
                    if (vp.Key == key && vp.Hint == hint)
                    {
                        return true;
                    }
                    return false;
                });
            }
			// Falls back to the first button; with no variable prompts nothing is selected and the
			// editor stays empty.
			if(target == null && _buttons.Count> 0)
			{
                target = _buttons.ElementAtOrDefault(0);
			}
			if(target != null)
			{
                target.IsSelected = true;
                // Opening the editor is queued on the dispatcher, so it runs after Prepare returns
                // and the rebuilt content is in place.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnButtonClick(target, business, GetFuncGetVariables(script), GetHandlerBusinessChanged(paramKeys, freeKeys));
                }));
			}
        }

        /// <summary>
        /// With false, returns the variables of the shown buttons; with true, every VariablePrompt
        /// among the script's descendants. The query is lazy, so it reflects _buttons when it is
        /// enumerated.
        /// </summary>
        private Func<bool, IEnumerable<VariablePrompt>> GetFuncGetVariables(Script script)
        {
            return new Func<bool, IEnumerable<VariablePrompt>>((bool allLanguage) =>
            {
                if(!allLanguage)
                {
                    return _buttons.Where(btn => (btn.DataContext as PromptItemView) != null).Select(btn => new { btn = btn, pv = btn.DataContext as PromptItemView }).Select(e => e.pv.Variable);
                }
                return script.EnumDescendants().OfType<VariablePrompt>().Select(vp => vp);
            });

        }

        #region EVENTS ON BUTTON
        /// <summary>
        /// Keeps a single selection by deselecting every other button. It then asks the host to
        /// render the editor for the clicked variable into EditorHolder, and passes callback so
        /// that edits come back through GetHandlerBusinessChanged.
        /// </summary>
        private void OnButtonClick(System.Windows.Controls.Button target, Business business, Func<bool, IEnumerable<VariablePrompt>> getVariables, Action<Dictionary<string, string>, Dictionary<string, string>> callback)
        {
			foreach (var button in _buttons)
			{
				if(button != target)
				{
                    button.IsSelected = false;
                }
			}
            EditorHolder.Content = null;
            ColorSelectableButton csb = target as ColorSelectableButton;
            if(csb != null)
            {
                PromptItemView cmp = (csb.DataContext as PromptItemView);
                var variable = cmp.Variable;
                _host.ShowFillBlankBusiness(business, variable.CreateSearchInfo(), getVariables, EditorHolder, callback);
            }
        }

        /// <summary>
        /// Wraps OnButtonClick as a Click handler; any exception is caught and discarded, so it
        /// does not leave the click event.
        /// </summary>
        private Action<object, System.Windows.RoutedEventArgs> GetHandlerParamButtonClicked(Business business, Func<bool, IEnumerable<VariablePrompt>> getVariables, Action<Dictionary<string, string>, Dictionary<string, string>> callback)
        {
            return new Action<object, System.Windows.RoutedEventArgs>((sender, e) =>
            {
                try
                {
                    OnButtonClick(sender as System.Windows.Controls.Button, business, getVariables, callback);
                }
                catch(Exception)
                {
                }
            });
        }

        /// <summary>
        /// 편집모드 변경 처리  - newKeys delKeys
        /// </summary>
        private Action<Dictionary<string, string>, Dictionary<string, string>> GetHandlerBusinessChanged(Dictionary<string, string> masterKeys, Dictionary<string, string> freeKeys)
        {
            // Later reports overwrite earlier values for the same key, and null arguments are
            // skipped. Every button's text is then refreshed from its variable, and _modified
            // becomes true only when at least one button exists.
            return new Action<Dictionary<string, string>, Dictionary<string, string>>((newKeys, delKeys) =>
            {
                if(newKeys != null)
                {
			        foreach (var k in newKeys)
			        {
                        masterKeys[k.Key] = k.Value;
			        }
                }
                if (delKeys != null)
                {
                    foreach (var v in delKeys)
                    {
                        freeKeys[v.Key] = v.Value;
                    }
                }
                foreach (ColorSelectableButton btn in _buttons)
                {
                    var pv = btn.DataContext as PromptItemView;
                    var variable = pv.Variable;
                    pv.Text = variable.ToString();
                    _modified = true;
                }
            });
        }

        #endregion


        /// <summary>
        /// 소속된 Script를 TextBlock에 출력 가능하도록 준비
        /// - 파라미터 버튼입력 처리
        /// - 조건 처리
        /// </summary>
        private void SetItemsTree(TreeBase item, Business business, List<ColorSelectableButton> buttons, System.Windows.RoutedEventHandler handlerButtonClicked)
        {
            // The first delegate decides conditions through the host; the others receive prompt,
            // tts and variable items as the tree is walked.
            item.SetItemsTree(condition => 
            {
                bool applied;
                _host.ApplyCondition(business, condition, out applied);
                return applied;
            },
                prompt => 
                {
                    ScriptContents.Inlines.Add(prompt.ToString());
                },
                tts => 
                {
                    ScriptContents.Inlines.Add(tts.ToString());
                },
                varp =>
                {
                    // The host converts the variable for this business before its text is taken
                    // for the button label.
                    _host.ConvertVariable(business, varp);

                    ColorSelectableButton btn = new ColorSelectableButton();
                    btn.Style = (System.Windows.Style)this.FindResource("ScriptEditVariableButtonStyle");
                    btn.DataContext = new PromptItemView() { Text = varp.ToString(), Variable = varp };
                    btn.Click += handlerButtonClicked;
                    ScriptContents.Inlines.Add(btn);
                    buttons.Add(btn);
                });
        }

        /// <summary>
        /// Save is enabled only after a change since the last Prepare.
        /// </summary>
        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _modified;
        }
        /// <summary>
        /// Calls the caller's callback with the gathered dictionaries and the commit flag, hides
        /// the control, then empties paramKeys so that they are not sent again; freeKeys is not
        /// cleared here.
        /// </summary>
        private Action<bool> GetHandlerExecuted(Business business, Dictionary<string, string> paramKeys, Dictionary<string, string> freeKeys, Action<Business, Dictionary<string, string>, Dictionary<string, string>, bool> callback)
        {
            return new Action<bool>(commit =>
            {
                if (callback != null)
                    callback(business, paramKeys, freeKeys, commit);

                this.Visibility = System.Windows.Visibility.Hidden;

                paramKeys.Clear();
            });
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_handlerExecuted != null)
                _handlerExecuted(true);
        }

        /// <summary>
        /// Uses the same handler with false, so the callback still runs and the control still
        /// hides.
        /// </summary>
        private void Cancel_Executed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_handlerExecuted != null)
                _handlerExecuted(false);
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_clearCallback != null)
                _clearCallback();
        }


        /// <summary>
        /// Passed to the caller's clear callback; when it names a variable shown here, that
        /// button's text is refreshed. Null variables and variables not shown are ignored.
        /// </summary>
        private void onClear(string str, VariablePrompt varp)
        {
            if(varp != null)
            {
                PromptItemView pivew = _buttons.Where(btn => btn.DataContext is PromptItemView).Select(btn => btn.DataContext as PromptItemView ).FirstOrDefault(piv => piv.Variable == varp);
                if(pivew != null)
                {
                    pivew.Text = varp.ToString();
                }
            }
        }

        /// <summary>
        /// Does nothing if the callback or the business is null. Otherwise it empties the business
        /// data, lets the caller restore prompts through onClear, and re-invokes the selected
        /// button so the editor reopens on the cleared data.
        /// </summary>
        private Action GetClearCallbackFunc(Action<Action<string, VariablePrompt>, Business> clearCallback, Business business)
        {
            return new Action(() =>
            {
                if (clearCallback != null && business != null)
                {
                    business.Data.Clear();
                    clearCallback(onClear, business);
                    _modified = true;
                    ColorSelectableButton target = _buttons.FirstOrDefault(btn => btn.IsSelected);
                    if(target != null)
                    {
                        UIElementPerform(target);
                    }
                }
            });
        }


        /// <summary>
        /// Raises a click through the automation Invoke pattern, which fires the button's Click
        /// event and so the handler attached in SetItemsTree.
        /// </summary>
        private void UIElementPerform(System.Windows.UIElement element)
        {
            UIElementAutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(element) as UIElementAutomationPeer;
            if (peer != null)
            {
                IInvokeProvider invokeProvider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                if (invokeProvider != null)
                    invokeProvider.Invoke();
            }
        }

    }
}
