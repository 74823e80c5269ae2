/*
 * Renders a script tree into a TextBlock as mixed text and buttons, and opens an edit overlay when
 * a variable button is pressed. SetTextBlockItems walks the tree recursively. Language sets and
 * blocks only descend into their children, speech and prompt items add their text, and variable
 * prompts add a styled button bound to a PromptItemView. Every button shares one EditControl,
 * which Edit places on the main window's overlay grid the first time and then makes visible.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using IXTERIX.Broadcasting;
using IXTERIX.Scripting;
using IXTERIX.Wpf.Controls;
using Plugin.PlayManager.Default.Touch;
using Plugin.PlayManager.Default.Touch.DataViews;
using Block = IXTERIX.Scripting.Block;

namespace AIM.ScheduleApp
{
    public class CreateVariableButton : UserControl
    {
        private InlineCollection _textInline;
        private TextBlock _textBlock;
        private Script _script;
        private Grid _mainWindowOverlay;
        private List<ColorSelectableButton> _buttons = new List<ColorSelectableButton>();
        private EditControl _editControl = new EditControl(null);
        public CreateVariableButton(Grid mainWindowOverlay)
        {
            _mainWindowOverlay = mainWindowOverlay;
        }

        /// <summary>
        /// Output goes to textBlock.Inlines rather than the textInline argument; a null textBlock
        /// makes the call do nothing, including for child items.
        /// </summary>
        public void SetTextBlockItems(Script script, TreeBase item, InlineCollection textInline, List<Business> businessDataList, TextBlock textBlock)
        {
            if (textBlock != null)
            {
                #region 文節分岐処理
                this._textInline = textBlock.Inlines;
                this._script = script;
                if (item is LanguageSet)
                {
                    foreach (TreeBase analysis in (item as LanguageSet).SubItems)
                    {
                        SetTextBlockItems(_script, analysis, _textInline, businessDataList, textBlock);
                    }
                }
                else if (item is Block)
                {
                    foreach (TreeBase analysis in (item as Block).SubItems)
                    {
                        SetTextBlockItems(_script, analysis, _textInline, businessDataList, textBlock);
                    }
                }
                #endregion

                #region 合成音声、プロンプト、変数文節の分岐処理
                if (item is Tts)
                {//合成音声文節処理
                    Tts tts = item as Tts;
                    if (this._textInline != null)
                    {
                        this._textInline.Add(tts.ToString());
                    }
                }
                else if (item is Prompt)
                {//プロンプト文節処理
                    Prompt prompt = item as Prompt;
                    if (this._textInline != null)
                    {
                        this._textInline.Add(prompt.ToString());
                    }
                }
                else if (item is VariablePrompt)
                {//変数文節処理
                    VariablePrompt variable = item as VariablePrompt;

                    ColorSelectableButton button = new ColorSelectableButton();
                    // FindResource throws if the style key cannot be resolved from this control's
                    // resources upward.
                    button.Style = (Style)FindResource("ScriptEditVariableButtonStyle");
                    PromptItemView pview = new PromptItemView();
                    pview.Text = variable.ToString();
                    // The button's data context carries both the display text and the
                    // VariablePrompt itself.
                    pview.Variable = variable;
                    button.DataContext = pview;
                    button.Click += Edit;

                    this._textInline.Add(button);

                    _buttons.Add(button);

                }
                #endregion
            }
        }
        private void Edit(object sender, RoutedEventArgs e)
        {
            // The overlay is added only once; later clicks just make the same control visible
            // again.
            if (!_mainWindowOverlay.Children.Contains(_editControl))
            {
                // The control spans columns 0–1 and rows 0–1 of the overlay grid.
                _editControl.SetValue(Grid.ColumnProperty, 0);
                _editControl.SetValue(Grid.ColumnSpanProperty, 2);
                _editControl.SetValue(Grid.RowProperty, 0);
                _editControl.SetValue(Grid.RowSpanProperty, 2);

                _mainWindowOverlay.Children.Add(_editControl);
            }

            _editControl.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
