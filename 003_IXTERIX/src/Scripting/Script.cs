/*
 * Parses a <script> element into a node tree. Its attributes fill key, title, log, language and
 * talker, all attributes plus the known names go to SetFutureParams, and the language and talker
 * are then passed to ApplyLanguageAndTalker. Child elements become typed nodes by element name,
 * recursing into node kinds that hold children. The tree can then be narrowed to its primary
 * language set, filled one variable combination at a time by repeated ApplyVariables calls, and
 * rendered by joining the ToString of each top-level node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace IXTERIX.Scripting
{
	/// <summary>
	/// 放送スクリプト（&lt;script key title log&gt;）。MessageTree の各ノードの根です。
	/// </summary>
	[Serializable]
	public class Script : TreeBase
	{
		private static readonly string[] DEFINED_PARMS = new string[] { "key", "title", "log", "lang", "talker" };

		public string Key;
		public string Title;
		/// <summary>
		/// "OFF" ならスクリプトテキストのログを書かない
		/// </summary>
		public string Log;

		public List<TreeBase> SubItems { get { return _subItems; } }

		public Script()
		{
			_subItems = new List<TreeBase>();
		}
		public Script(XElement elem)
			: this()
		{
			// A null element gives an empty script with no key and no children.
			if (elem == null) return;
			Key = (string)elem.Attribute("key");
			Title = (string)elem.Attribute("title");
			Log = (string)elem.Attribute("log");
			Language = (string)elem.Attribute("lang");
			Talker = (string)elem.Attribute("talker");
			SetFutureParams(elem.Attributes(), DEFINED_PARMS);
			_subItems.AddRange(ParseChildren(elem));
			ApplyLanguageAndTalker(Language, Talker);
		}

		/// <summary>
		/// 子要素を要素名に応じたノードにします。
		/// </summary>
		private static IEnumerable<TreeBase> ParseChildren(XElement parent)
		{
			foreach (XElement child in parent.Elements())
			{
				TreeBase node;
				switch (child.Name.LocalName)
				{
					case "languageset": node = new LanguageSet(child); break;
					case "block":
					case "sentence": node = new Block(child); break;
					case "condition": node = new Condition(child); break;
					case "prompt": node = new Prompt(child); break;
					case "tts": node = new Tts(child); break;
					case "silence": node = new Silence(child); break;
					case "variable": node = new VariablePrompt(child); break;
					default: node = new Unknown(child); break;
				}
				// Only languageset, block or sentence, condition and unknown elements have their
				// children parsed here. Prompt, tts, silence and variable children are not.
				var container = (node is LanguageSet) ? ((LanguageSet)node).SubItems
					: (node is Block) ? ((Block)node).SubItems
					: (node is Condition) ? ((Condition)node).SubItems
					: (node is Unknown) ? ((Unknown)node).SubItems
					: null;
				if (container != null)
				{
					container.AddRange(ParseChildren(child));
				}
				// This is a lazy iterator, so the AddRange in the constructor is what runs the
				// whole parse.
				yield return node;
			}
		}

		/// <summary>
		/// 言語セットの言語（重複なし、出現順）
		/// </summary>
		public string[] GetLanguages()
		{
			// Only top-level language sets count. Sets with languages ja, en, ja and "" give [ja,
			// en].
			return _subItems.OfType<LanguageSet>().Select(ls => ls.Language)
				.Where(lang => !string.IsNullOrEmpty(lang)).Distinct().ToArray();
		}

		/// <summary>
		/// 主言語（ja優先、無ければ先頭の言語）の言語セットを列挙します。言語セットが無ければ直下のノードすべてです。
		/// </summary>
		public IEnumerable<TreeBase> EnumFilterByPrimaryLanguage()
		{
			// When ChoicePrimary gives null, all top-level nodes are returned, including
			// non-language-set ones. Otherwise only language sets in that language are returned,
			// and other top-level nodes are dropped.
			string primary = IXTERIX.Language.DisplayLanguage.ChoicePrimary(GetLanguages());
			if (primary == null)
			{
				return _subItems;
			}
			return _subItems.Where(item => item is LanguageSet && item.Language == primary);
		}

		/// <summary>
		/// 変数に値の組み合わせを一つ当てはめます。valueMap はヒント（"numeric"、"time"、変数名）ごとの
		/// (キー, 表示テキスト) の一覧で、使った先頭の値は取り除かれます。sourceValueMap には変数キーごとに
		/// (ヒント, キー) が入ります。まだ次の値が残っていればtrueを返します。
		/// </summary>
		public bool ApplyVariables(Dictionary<string, List<KeyValuePair<string, string>>> valueMap,
			Dictionary<string, KeyValuePair<string, string>> sourceValueMap)
		{
			if (valueMap == null)
			{
				return false;
			}
			var usedHints = new HashSet<string>();
			// Every variable prompt in the whole tree is visited, and prompts that share a hint
			// all take the same first value in one call.
			foreach (VariablePrompt varp in EnumDescendants().OfType<VariablePrompt>())
			{
				if (string.IsNullOrEmpty(varp.Key) || string.IsNullOrEmpty(varp.Hint)) continue;
				// Any hint starting with numeric shares the single numeric value list.
				string hint = varp.Hint.StartsWith("numeric") ? "numeric" : varp.Hint;
				List<KeyValuePair<string, string>> values;
				// Prompts whose hint has no list, or an empty one, keep their previous RealText.
				if (!valueMap.TryGetValue(hint, out values) || values == null || values.Count == 0) continue;

				var value = values[0];
				varp.RealText = value.Value;
				// sourceValueMap must not be null once any prompt matches. Later prompts with the
				// same key overwrite earlier entries.
				sourceValueMap[varp.Key] = new KeyValuePair<string, string>(hint, value.Key);
				usedHints.Add(hint);
			}
			bool hasNext = false;
			// Lists shift only after all prompts are filled, and a list never shrinks below one
			// value, so its last value is reused. Example: numeric [1, 2] returns true and leaves
			// [2]. The next call uses 2, leaves [2] and returns false.
			foreach (string hint in usedHints)
			{
				var values = valueMap[hint];
				if (values.Count > 1)
				{
					values.RemoveAt(0);
					hasNext = true;
				}
			}
			return hasNext;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (TreeBase subitem in _subItems)
				sb.Append(subitem.ToString());
			return sb.ToString();
		}
		public override bool HasMissingPrompt()
		{
			// Returns true as soon as any top-level node reports a missing prompt.
			foreach (TreeBase subitem in _subItems)
				if (subitem.HasMissingPrompt()) return true;
			return false;
		}
	}
}
