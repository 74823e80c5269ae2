/*
 * Collects the pieces of one converted value: an ordered list of recorded prompts and TTS entries,
 * plus the concatenation of their texts, which the converter then copies onto the VariablePrompt.
 */
using System;
using System.Collections.Generic;

using IXTERIX.Common;
using IXTERIX.Scripting;

namespace Plugin.PromptConverter
{
    class ConvertPrompts
    {
        #region field
        internal List<TreeBase> RealPrompts = new List<TreeBase>();
        internal string RealText = "";
        #endregion

        #region method
        public ConvertPrompts()
        {
            RealPrompts = new List<TreeBase>();
            RealText = "";
        }

        public void AddPrompt(string key, string text)
        {
            Prompt prompt = new Prompt(key, text);
            RealPrompts.Add(prompt);
            RealText += text;
        }
        /// <summary>
        /// Same as the two-argument form, but also tags the prompt with a language.
        /// </summary>
        public void AddPrompt(string key, string text, string language)
        {
            Prompt prompt = new Prompt(key, text);
            prompt.Language = language;
            RealPrompts.Add(prompt);
            RealText += text;
        }
        public void AddTts(string xml, string lang, string talker)
        {
            Tts tts = new Tts(xml, lang, talker);
            RealPrompts.Add(tts);
            if (!string.IsNullOrEmpty(tts.Text))
            {
                // Any ^^ in the TTS text is removed before the text is appended, and a null or
                // empty text adds nothing.
                RealText += tts.Text.Replace("^^","");
            }
        }

        #endregion
    }
}
