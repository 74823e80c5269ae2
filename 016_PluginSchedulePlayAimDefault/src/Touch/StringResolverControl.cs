/*
 * Builds a touch panel of selectable buttons, one per entry of a variable list, with an optional
 * free-text editor above them. Prepare reads the "key", "hint" and "textedit" entries of
 * searchinfo, creates the buttons through the converter and works out each caption's phonetic
 * reading through the Japanese IME COM interface. LoadVariables lays the buttons out in rows of
 * Grid. Typing in the editor either narrows the rows to captions whose reading starts with the
 * typed text, or, in free edit mode, clears every button selection and reports the raw text.
 * Pressing a button deselects the others and reports that button's key, so both paths share
 * _buttons, _rowpanels and _freeEditMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXTERIX.Wpf.Controls;
using System.Text;
using System.Windows.Input;
using System.Windows.Automation;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Plugin.SchedulePlay.AimDefault.Touch
{
    /// <summary>
    /// StringResolverControl.xaml の相互作用ロジック
    /// </summary>
    public partial class StringResolverControl : UserControl
    {
        /// <summary>
        /// Stays null unless "textedit" parses to a value above zero.
        /// </summary>
        private FreeTextEditor _freeTextEditor;
        /// <summary>
        /// When true, editor text is reported as free input instead of filtering buttons; mode 1
        /// sets it, and the mode 3 toggle switches it.
        /// </summary>
        private bool _freeEditMode = false;
        /// <summary>
        /// Every button in creation order; LoadVariables places the subset that passes the current
        /// filter.
        /// </summary>
        private List<ColorSelectableButton> _buttons = new List<ColorSelectableButton>();
        /// <summary>
        /// Row grids currently inside m_panel, kept so the next layout can detach them and their
        /// buttons.
        /// </summary>
        private List<Grid> _rowpanels = new List<Grid>();
        /// <summary>
        /// Maps a button caption to its reading, used as the prefix-filter key; filled once per
        /// distinct caption.
        /// </summary>
        private Dictionary<string, string> _dicYomigana = new Dictionary<string, string>();
        private int _textEditMode = 0;
        /// <summary>
        /// Set in Prepare only when the variable list has entries, so it stays 0 when there are no
        /// buttons to place.
        /// </summary>
        private int _columnNum = 0;

        public StringResolverControl()
        {
            InitializeComponent();
            m_panel.CanVerticallyScroll = true;
        }

        /// <summary>
        /// The factory sets the caption from converter(key, ""), stores the VariableParam in Tag
        /// for the press handler, and gives every button the same result callback.
        /// </summary>
        private Func<int, VariableParam, ColorSelectableButton> GetCreateButton(
            Func<string, string, string> converter,
            Action<string, Dictionary<string, string>> resultCallback
        )
        {
            return (int width, VariableParam param) =>
            {
                var button = new ColorSelectableButton();
                button.Style = this.FindResource("ScriptEditVariableButtonStyle") as Style;
                button.Width = width;
                if (converter != null)
                {
                    button.Content = converter(param.Key, "");
                }
                button.Tag = param;
                button.IsPressedChanged += GetButton_IsPressedChanged(resultCallback);
                return button;
            };
        }

        /// <summary>
        /// Compares the converted caption of each entry with the value and yields the first match's
        /// index, or -1 when none matches.
        /// </summary>
        private static Func<List<VariableParam>, string, int> GetFindIndex(Func<string, string, string> converter)
        {
            return (list, value) =>
            {
                return list.FindIndex(element =>
                    converter(element.Key, "") == value
                );
            };
        }

        /// <summary>
        /// searchinfo must hold "key" and "hint"; the indexers throw KeyNotFoundException
        /// otherwise.
        /// </summary>
        public void Prepare(
            IXTERIX.Broadcasting.Business business,
            Dictionary<string, string> searchinfo,
            Func<string, string, string> converter,
            Action<string, Dictionary<string, string>> resultCallback
            )
        {

            string initTextValue = "";
            string varName = searchinfo["key"];
            string hint = searchinfo["hint"];
            Func<int, VariableParam, ColorSelectableButton> createButton = GetCreateButton(converter, resultCallback);
            Func<List<VariableParam>, string, int> findIndex = GetFindIndex(converter);

            //■初期値
            VariableContainer vc = VariableContainer.GetInstance();
            List<VariableParam> list = vc.GetVariableList(business, searchinfo, converter);
            // A stored value goes into the text box only when no button caption equals it, so
            // free-typed input is restored as text while a value matching a caption is preselected
            // by LoadVariables instead.
            if (business.Data.ContainsKey(varName))
            {
                if (business.Data[varName] != null && list != null && findIndex(list, business.Data[varName]) < 0)
                {
                    initTextValue = business.Data[varName];
                }
            }
            
            if(searchinfo.ContainsKey("textedit"))
            {
                int ipref_int;
                // A non-numeric "textedit" leaves the mode at 0, so no editor is created.
                if (int.TryParse(searchinfo["textedit"], out ipref_int))
                {
                    _textEditMode = ipref_int;
                }

                if(_textEditMode >0)
                {
                    // The editor is added to m_panel before any button row, which keeps it at the
                    // top of the panel.
                    _freeTextEditor = CreateFreeWordEditor(hint, "ja", resultCallback, initTextValue, _textEditMode);

                }
            }

            if (vc.IsIncludedInVariable(hint))
            {

                List<VariableParam> variableList = vc.GetVariableList(business, searchinfo, converter);
                if (variableList.Count > 0)
                {
                    _columnNum = vc.GetColumn(hint);
                    // A column count below 1 falls back to 5 columns.
                    if (_columnNum < 1)
                    {
                        _columnNum = 5;
                    }
                    foreach (VariableParam param in variableList)
                    {

                        // Integer width division over a fixed 750: 5 columns give 150 each, 4 give
                        // 187.
                        var item = createButton(750 / _columnNum, param);
                        _buttons.Add(item);
                        string text1 = item.Content.ToString();
                        if (!_dicYomigana.ContainsKey(text1))
                        {
                            // Buttons that share a caption share one reading and one IME lookup.
                            _dicYomigana[text1] = GetReverseConversion(text1);
                        }
                    }

                    // The initial filter is the restored free text, so a stored free value only
                    // shows buttons whose reading starts with it; an empty value shows all.
                    string target = "";
                    if (_freeTextEditor != null)
                    {
                        target = _freeTextEditor.textBox.Text;
                    }
                    LoadVariables(target, _columnNum, business.Data.ContainsKey(varName) ? business.Data[varName] : "");
                }
            }
        }

        /// <summary>
        /// Searches every descendant of the root for an element whose AutomationId matches the
        /// name, ignoring case.
        /// </summary>
        private AutomationElement FindElement(AutomationElement rootElement, string name)
        {
            return rootElement.FindFirst(
                TreeScope.Children | TreeScope.Descendants,
                new PropertyCondition(AutomationElement.AutomationIdProperty, name, PropertyConditionFlags.IgnoreCase));

        }

        /// <summary>
        /// Adds the editor to m_panel and strips its parts by mode: 0 removes label1, modeButton
        /// and label2; 1 removes label1 and modeButton; 2 removes modeButton and label2; 3 keeps
        /// all three and wires the toggle.
        /// </summary>
        private FreeTextEditor CreateFreeWordEditor(string hint, string lang, Action<string, Dictionary<string, string>> resultCallback, string initTextValue, int editMode)
        {
            FreeTextEditor fte = new FreeTextEditor();
            fte.textBox.Text = initTextValue;
            fte.textBox.TextChanged += GetTextBox_IsEditChanged(lang, resultCallback);

            // For a hint like "a_b" this appends ": b" to label2; only the second segment is used,
            // so "a_b_c" also gives ": b".
            Action changeLabel = () => {
                if (!string.IsNullOrWhiteSpace(hint))
                {
                    string[] list = hint.Split('_');
                    if (list.Length > 1)
                    {
                        fte.label2.Content += ": " + list[1];
                    }
                }
            };
            m_panel.Children.Add(fte);
            switch (editMode)
            {
                case 0:
                    fte.m_panel.Children.Remove(fte.label1);
                    fte.m_panel.Children.Remove(fte.modeButton);
                    fte.m_panel.Children.Remove(fte.label2);
                    break;
                case 1:
                    //label1はなし
                    fte.m_panel.Children.Remove(fte.label1);
                    fte.m_panel.Children.Remove(fte.modeButton);
                    changeLabel();

                    // Mode 1 starts in free edit mode, so typing reports text and never filters
                    // the buttons.
                    _freeEditMode = true;

                    //文字入力ペインの活性化を試みる
                    Task.Run(()=>
                    {
                        System.Threading.Thread.Sleep(10);
                        // The focus attempt runs on a pool thread after a 10 ms pause, then goes
                        // back to the UI thread through the dispatcher, because the window handle
                        // and UI Automation lookup need UI-thread access.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            WindowInteropHelper interop = new WindowInteropHelper(Window.GetWindow(fte.textBox));
                            if (interop != null)
                            {
                                var rootElement = AutomationElement.FromHandle(interop.Handle);
                                if (rootElement != null)
                                {
                                    // The text box's Name is matched as its AutomationId, and
                                    // focus is only set when the element reports it can take
                                    // keyboard focus.
                                    AutomationElement element = FindElement(rootElement, fte.textBox.Name);
                                    if (element != null)
                                    {
                                        if (element.Current.IsKeyboardFocusable)
                                        {
                                            element.SetFocus();
                                        }
                                    }
                                }
                            }
                        }));
                    });

                    break;
                case 2:
                    //label2はなし
                    fte.m_panel.Children.Remove(fte.modeButton);
                    fte.m_panel.Children.Remove(fte.label2);
                    break;
                case 3:
                    // IsChecked is assigned before the handlers are attached, so setting the
                    // initial state does not run them.
                    fte.modeButton.IsChecked = _freeEditMode;
                    fte.modeButton.Checked += new RoutedEventHandler(ModeButton_Checked);
                    fte.modeButton.Unchecked += new RoutedEventHandler(ModeButton_Unchecked);
                    changeLabel();
                    break;
            }

            return fte;
        }

        /// <summary>
        /// The flag is cleared before Clear, so the TextChanged raised by Clear filters with empty
        /// text; the explicit call then shows every button again with none preselected.
        /// </summary>
        private void ModeButton_Unchecked(object sender, RoutedEventArgs e)
        {
            _freeEditMode = false;
            _freeTextEditor.textBox.Clear();
            LoadVariables("", _columnNum, "");
        }

        /// <summary>
        /// The flag is set before Clear, so the TextChanged raised by Clear reports empty free text
        /// through the callback rather than relaying out rows; the rows are then taken out of the
        /// panel.
        /// </summary>
        private void ModeButton_Checked(object sender, RoutedEventArgs e)
        {
            _freeEditMode = true;
            _freeTextEditor.textBox.Clear();
            foreach(Grid panel in _rowpanels)
            {
                m_panel.Children.Remove(panel);
            }
        }

        /// <summary>
        /// The handler deselects every other button, then reports the pressed button's key with a
        /// null dictionary, leaving the free-text result empty.
        /// </summary>
        ColorSelectableButton.IsPressedChangedEventHandler GetButton_IsPressedChanged(Action<string, Dictionary<string, string>> callback)
        {
            return (sender, e) =>
            {
                var targetButton = sender as ColorSelectableButton;

                foreach(ColorSelectableButton button in _buttons.Where(button => button != targetButton))
                {
                    button.IsSelected = false;
                }
                VariableParam param = targetButton.Tag as VariableParam;
                if (param != null)
                {
                    callback(param.Key, null);
                }
            };
        }

        /// <summary>
        /// Rebuilds the rows from scratch: old grids are emptied before removal so each button
        /// loses its parent, since a WPF element added to a new Grid while still a child of another
        /// throws.
        /// </summary>
        private void LoadVariables(string target, int columnNum, string initTextValue)
        {
            //パネルの一旦クリア
            foreach (Grid panel in _rowpanels)
            {
                //ボタン削除
                panel.Children.Clear();
                m_panel.Children.Remove(panel);
            }
            _rowpanels.Clear();

            int i = 0;
            Grid row = null;
            //パネルにボタン・文字のセットを追加
            foreach (ColorSelectableButton button in _buttons)
            {
                string text = button.Content.ToString();
                // A blank target shows every button; otherwise the reading must begin with the
                // target, e.g. a reading "とうきょう" passes for "とう" but not for "きょう".
                if (String.IsNullOrWhiteSpace(target) || 
                    (_dicYomigana[text].Length>=target.Length && _dicYomigana[text].Substring(0, target.Length) == target))
                {
                    // i counts only the buttons that pass the filter, so 7 matches with 5 columns
                    // give one full row and one row of 2.
                    if (i % columnNum == 0)
                    {
                        // A row goes into the panel only when the next one starts; the last,
                        // possibly partial, row is added after the loop.
                        if(row != null)
                        {
                            m_panel.Children.Add(row);
                            _rowpanels.Add(row);
                        }
                        row = new Grid();
                        row.Margin = new Thickness(0, 6, 0, 6);
                        for (int j = 0; j < columnNum; j++)
                        {
                            ColumnDefinition col = new ColumnDefinition();
                            row.ColumnDefinitions.Add(col);
                        }
                        RowDefinition rowDef1 = new RowDefinition();
                        row.RowDefinitions.Add(rowDef1);
                    }
                    if (row != null)
                    {
                        Grid.SetColumn(button, i % columnNum);
                        Grid.SetRow(button, 0);
                        row.Children.Add(button);
                    }

                    //init Select
                    if(text == initTextValue)
                    {
                        button.IsSelected = true;
                    }
                    i++;
                }
            }
           
            if(row != null)
            {
                m_panel.Children.Add(row);
                _rowpanels.Add(row);
            }
        }

        /// <summary>
        /// Outside free edit mode every keystroke relays out the buttons filtered by the typed
        /// text; inside it, all buttons are deselected and the text is reported under the lang key
        /// with a null key argument.
        /// </summary>
        private TextChangedEventHandler GetTextBox_IsEditChanged(string lang, Action<string, Dictionary<string,string>> callback)
        {
            return (sender, e) =>
            {
                var textBox = sender as TextBox;

                if (!_freeEditMode)
                {
                    LoadVariables(textBox.Text, _columnNum, "");
                }
                else
                {
                  
                    foreach (ColorSelectableButton button in _buttons)
                    {
                       button.IsSelected = false;
                    }
                    if (textBox.Text !=null)
                    {
                        Dictionary<string, string> result = new Dictionary<string, string>();
                        result[lang] = textBox.Text;
                        callback(null, result);
                    }
                }
            };
        }

        //■ふりがな取得
        private static Encoding sjisEnc = Encoding.GetEncoding("Shift_JIS");

        /// <summary>
        /// True when the character takes two bytes in Shift_JIS, such as kanji or full-width kana;
        /// ASCII and half-width katakana take one byte.
        /// </summary>
        public static bool isZenkaku(char chr)
        {
            return StringResolverControl.sjisEnc.GetByteCount(new char[]
            {
                chr
            }) == 2;
        }

        /// <summary>
        /// Copies leading single-byte characters unchanged and asks the IME for the reading of
        /// everything from the first double-byte character on, so "AB東京" gives "AB" plus the
        /// reading of "東京". An empty source, a failed Open or GetPhonetic, or any exception yields
        /// "".
        /// </summary>
        public static string GetReverseConversion(string source)
        {
            try
            {
                string str = "";
                int index = 0;
                while (index < source.Length)
                {
                    if (isZenkaku(source[index]))
                        break;
                    str = str + source[index++].ToString();
                }
                // All characters were single-byte, so the text is its own reading and no IME
                // instance is created.
                if (index >= source.Length)
                {
                    return str;
                }
                if (index < source.Length)
                {
                    // The IME is created from the "MSIME.Japan" ProgID; a missing registration
                    // throws, and the catch turns that into "".
                    StringResolverControl.IFELanguage ifeLanguage = Activator.CreateInstance(Type.GetTypeFromProgID("MSIME.Japan")) as StringResolverControl.IFELanguage;
                    if (ifeLanguage.Open() == 0)
                    {
                        if (ifeLanguage.GetPhonetic(source.Substring(index), 1, -1, out var result) == 0)
                        {
                            ifeLanguage.Close();
                            return str + result;
                        }
                        ifeLanguage.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// COM interop declaration used for reading lookup; with InterfaceIsIUnknown the method
        /// order must follow the native vtable, and PreserveSig returns each HRESULT as an int
        /// where 0 means success.
        /// </summary>
        [ComImport, Guid("019F7152-E6DB-11D0-83C3-00C04FDDB82E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IFELanguage
        {
            [PreserveSig]
            int Open();
            [PreserveSig]
            int Close();
            [PreserveSig]
            int GetJMorphResult(uint dwRequest, uint dwCMode, int cwchInput, [MarshalAs(UnmanagedType.LPWStr), In] string pwchInput, IntPtr pfCInfo, out object ppResult);
            [PreserveSig]
            int GetConversionModeCaps(ref uint pdwCaps);
            [PreserveSig]
            int GetPhonetic([MarshalAs(UnmanagedType.BStr), In] string @string, int start, int length, [MarshalAs(UnmanagedType.BStr)] out string result);
            [PreserveSig]
            int GetConversion([MarshalAs(UnmanagedType.BStr), In] string @string, int start, int length, [MarshalAs(UnmanagedType.BStr)] out string result);
        }
    }
}
