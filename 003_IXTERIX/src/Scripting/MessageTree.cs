/*
 * Builds a message tree from XML elements and reads it back as text. Each node derives from
 * TreeBase, which holds an optional child list, a language and talker pair, and any attributes the
 * node does not map to fields ("future params"). Container nodes (Block, LanguageSet, Condition,
 * Unknown, VariablePrompt) build their ToString and HasMissingPrompt results from their children,
 * while Prompt, Tts and Silence decide for themselves. SetItemsTree walks the tree and hands leaf
 * nodes to callbacks, entering a Condition only when its callback agrees. ApplyLanguageAndTalker
 * pushes language and talker settings down to children that leave them empty or set to "*".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using IXTERIX.Common;
using IXTERIX.Extensions;

namespace IXTERIX.Scripting
{
	[Serializable]
	public class Block : TreeBase
	{
		/// <summary>
		/// Attributes listed here are read into fields, so SetFutureParams leaves them out of
		/// FutureParams.
		/// </summary>
		private static readonly string[] DEFINED_PARMS = new string[] { "lang", "talker" };

		public BlockType Type;

		public List<TreeBase> SubItems { get { return _subItems; } }

		public Block()
		{
			_subItems = new List<TreeBase>();
		}
		public Block(XElement elem)
			: this()
		{
			// Any element other than "sentence" leaves Type as Block, the enum's first value.
			if (elem.Name.LocalName == "sentence")
			{
				Type = BlockType.Sentence;
			}
			Language = (string)elem.Attribute("lang");
			Talker = (string)elem.Attribute("talker");
			SetFutureParams(elem.Attributes(), DEFINED_PARMS);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			foreach (TreeBase subitem in _subItems)
				sb.Append(subitem.ToString());

			return sb.ToString();
		}
		/// <summary>
		/// Returns true as soon as any child reports a missing prompt; an empty block gives false.
		/// </summary>
		public override bool HasMissingPrompt()
		{
			foreach (TreeBase subitem in _subItems)
				if (subitem.HasMissingPrompt()) return true;
			return false;
		}
	}
	[Serializable]
	public class Silence : TreeBase
	{
		private static readonly string[] DEFINED_PARMS = new string[] { "millisec" };

		public int Duration;

		public Silence()
		{
		}
		public Silence(int duration)
		{
			// Negative durations are clamped, e.g. -50 becomes 0.
			Duration = Math.Max(0, duration);
		}
		public Silence(XElement elem)
		{
			if (elem == null) return;
			// An element with any other name leaves Duration at 0 and stores no future params.
			if (elem.Name.LocalName == "silence")
			{
				int? duration = (int?)elem.Attribute("millisec");
				Duration = Math.Max(0, duration ?? 0);
				SetFutureParams(elem.Attributes(), DEFINED_PARMS);
			}
		}
		public override bool HasMissingPrompt()
		{
			return false;
		}
		/// <summary>
		/// Silence adds no text when a parent concatenates its children.
		/// </summary>
		public override string ToString()
		{
			return string.Empty;
		}
	}
	/// <summary>
	/// Holds an element whose kind the tree does not map; its name is kept, and its text is kept
	/// only when it has no child elements.
	/// </summary>
	[Serializable]
	public class Unknown : TreeBase
	{
		private static readonly string[] DEFINED_PARMS = new string[] { };

		public readonly string Name;
		public string Text;

		public List<TreeBase> SubItems { get { return _subItems; } }

		public Unknown()
		{
			_subItems = new List<TreeBase>();
		}
		public Unknown(string name)
			: this()
		{
			Name = name;
		}
		public Unknown(XElement elem)
			: this()
		{
			if (elem == null) return;
			Name = elem.Name.LocalName;
			if (!(elem.HasElements))
			{
				Text = (string)elem;
			}
			SetFutureParams(elem.Attributes(), DEFINED_PARMS);
		}
		/// <summary>
		/// Children take precedence: Text is used only when the child list is empty.
		/// </summary>
		public override string ToString()
		{
			if (_subItems.Count == 0) return Text ?? "";

			StringBuilder sb = new StringBuilder();
			foreach (TreeBase tb in _subItems)
			{
				sb.Append(tb.ToString());
			}
			return sb.ToString();
		}
		/// <summary>
		/// Children are not checked, so prompts under an Unknown never make a parent report a
		/// missing prompt.
		/// </summary>
		public override bool HasMissingPrompt()
		{
			return false;
		}
	}
	[Serializable]
	public class Condition : TreeBase
	{
		private static readonly string[] DEFINED_PARMS = new string[] { "if" };

		private static readonly char[] DELIMITER_CHARS = "|".ToCharArray();
		private static readonly char[] WHITE_SPACE = " ".ToCharArray();

		public List<TreeBase> SubItems { get { return _subItems; } }

		public CaseCollection Cases = new CaseCollection();

		public Condition()
		{
			_subItems = new List<TreeBase>();
		}
		public Condition(XElement elem)
			: this()
		{
			// when
			string when = (string)elem.Attribute("if");
			if (!string.IsNullOrEmpty(when))
			{
				// Runs of spaces collapse to one space, so "not   ja-*" and "not ja-*" give the
				// same case; the string is then split on '|'.
				when = string.Join(" ", when.Split(WHITE_SPACE, StringSplitOptions.RemoveEmptyEntries));
				string[] when_matches = when.Split(DELIMITER_CHARS);
				foreach (string wm in when_matches)
				{
					// Cases are trimmed and lowercased, e.g. "ja | Not EN" gives a plain case "ja"
					// and an inverted case "en". A bare "not" stays a plain key "not", because
					// Trim removes the trailing space. Empty pieces such as those from "ja||en"
					// are skipped.
					string wm_str = wm.Trim().ToLower();
					if (wm_str.StartsWith("not ") && wm_str.Length > 4)
					{
						Cases.Add(new Case(wm_str));
					}
					else if (wm_str.Length > 0)
					{
						Cases.Add(new Case(wm_str));
					}
				}
			}
			SetFutureParams(elem.Attributes(), DEFINED_PARMS);
		}
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (TreeBase tb in _subItems)
			{
				sb.Append(tb.ToString());
			}
			return sb.ToString();
		}
		public override bool HasMissingPrompt()
		{

			foreach (TreeBase subitem in _subItems)
				if (subitem.HasMissingPrompt()) return true;
			return false;
		}
	}
	[Serializable]
	public class Case
	{
		//exp. "not ja-**"
		public string Key { get; set; }
		public bool Invert { get; set; }
		public Case()
		{
		}
		/// <summary>
		/// The "not " prefix check is case-sensitive, which is why Condition lowercases first; "not
		/// en" gives Invert true and Key "en". param must not be null.
		/// </summary>
		public Case(string param)
		{
			if (param.StartsWith("not "))
			{
				Invert = true;
				Key = param.Substring(4);
			}
			else
			{
				Key = param;
			}
		}
	}
	[Serializable]
	public class CaseCollection : List<Case>
	{
		/// <summary>
		/// Returns the first case whose key matches ignoring case, or null when none does; Invert
		/// is not considered.
		/// </summary>
		public Case TryGet(string key)
		{
			foreach (Case c in this)
			{
				if (string.Equals(key, c.Key, StringComparison.OrdinalIgnoreCase))
				{
					return c;
				}
			}
			return null;
		}
		/// <summary>
		/// Hides List&lt;Case&gt;.Contains and matches only non-inverted cases: with cases {not
		/// en}, Contains("en") is false and Contains("en", true) is true.
		/// </summary>
		public new bool Contains(string key)
		{
			return Contains(key, false);
		}
		public bool Contains(string key, bool invert)
		{
			foreach (Case c in this)
			{
				if (string.Equals(key, c.Key, StringComparison.OrdinalIgnoreCase)
					&& invert == c.Invert)
				{
					return true;
				}
			}
			return false;
		}
	}
	[Serializable]
	public class LanguageSet : TreeBase
	{
		private static readonly string[] DEFINED_PARMS = new string[] { "lang", "talker", "title", "summary", "appsec" };

		public int? ApproxSeconds;
		public string Title;
		public string Summary;

		public List<TreeBase> SubItems { get { return _subItems; } }

		public LanguageSet()
		{
			_subItems = new List<TreeBase>();
		}
		public LanguageSet(XElement elem)
			: this()
		{
			Language = (string)elem.Attribute("lang");
			Talker = (string)elem.Attribute("talker");
			Title = (string)elem.Attribute("title");
			Summary = (string)elem.Attribute("summary");
			// The explicit int? conversion yields null when "appsec" is absent and throws a
			// FormatException when it is not an integer.
			ApproxSeconds = (int?)elem.Attribute("appsec");
			SetFutureParams(elem.Attributes(), DEFINED_PARMS);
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
			foreach (TreeBase subitem in _subItems)
				if (subitem.HasMissingPrompt()) return true;
			return false;
		}
	}
	[Serializable]
	public class Tts : TreeBase
	{
		private static readonly string[] DEFINED_PARMS = new string[] { "lang", "talker" };

		public string Text;
		public string Xml;

		public Tts() { }
		public Tts(string xml)
			: this(xml, null, null) { }
		public Tts(string xml, string lang, string talker)
		{
			if (!string.IsNullOrEmpty(xml))
			{
				Language = lang;
				Talker = talker;
				Xml = xml;
				// Wrapping the text in one root lets fragments with several top-level nodes parse;
				// "^^" is removed first, and Value strips the markup, e.g. "a<b/>c" gives Text
				// "ac". Malformed XML throws. A null or empty xml leaves every field null.
				Text = XElement.Parse("<wrap>" + xml.Replace("^^", "") + "</wrap>").Value;
			}
		}
		public Tts(XElement elem)
		{
			// A self-closing element with no content leaves every field null.
			if (elem == null || elem.IsEmpty) return;
			if (elem.Name.LocalName == "tts")
			{
				Text = elem.Value.Replace("^^", "");
				Xml = elem.ReadInnerXml();
				Language = (string)elem.Attribute("lang");
				Talker = (string)elem.Attribute("talker");
				SetFutureParams(elem.Attributes(), DEFINED_PARMS);
			}
		}
		public override string ToString()
		{
			return Text ?? "";
		}
		/// <summary>
		/// A Tts always counts as missing, so any container that reaches one reports a missing
		/// prompt.
		/// </summary>
		public override bool HasMissingPrompt()
		{
			return true;
		}
	}
	[Serializable]
	public class VariablePrompt : TreeBase
	{
		/// <summary>
		/// Lets XmlSerializer write the items of RealPrompts as either Prompt or Tts elements.
		/// </summary>
		[System.Xml.Serialization.XmlArrayItem(typeof(Prompt))]
		[System.Xml.Serialization.XmlArrayItem(typeof(Tts))]
		public List<TreeBase> RealPrompts { get { return _subItems; } }

		public string RealText { get; set; }

		public string Key;
		public string Text;
		public string Hint;
		public string ParamKey;
		public string QueryCondition;
		public string Digit;
		public string InitValue;
		public string Selected;
		public string UseTextEditor;
		public string Flat;

		public VariablePrompt()
		{
			_subItems = new List<TreeBase>();
		}
		public VariablePrompt(string key, string text, string hint)
			: this()
		{
			if (string.IsNullOrEmpty(key)) return;
			Key = key.ToLower();
			Text = text;
			Hint = hint;
		}
		public VariablePrompt(string key, string text, string hint, string querycond, string digit, string initvalue, string selected)
			: this()
		{
			if (string.IsNullOrEmpty(key)) return;
			Key = key.ToLower();
			Text = text;
			Hint = hint;
			QueryCondition = querycond;
			Digit = digit;
			InitValue = initvalue;
			Selected = selected;
		}
		public VariablePrompt(XElement elem) : this()
		{
			if (elem == null) return;
			string k = (string)elem.Attribute("key");
			if (string.IsNullOrEmpty(k)) return;
			Key = k.ToLower();
			Text = elem.Value;
			Hint = (string)elem.Attribute("hint");
			QueryCondition = (string)elem.Attribute("querycondition");
			Digit = (string)elem.Attribute("digit");
			// A Digit that fails to parse becomes 0 and is then replaced: "5" gives "3", an absent
			// attribute gives "3", and "2" stays "2". Only this constructor normalises Digit; the
			// others store it as given.
			int digit = 3;
			int.TryParse(Digit, out digit);
			if (digit < 1 || digit > 4) digit = 3;
			Digit = digit.ToString();
			InitValue = (string)elem.Attribute("initvalue");
			Selected = (string)elem.Attribute("selected");
			Language = (string)elem.Attribute("lang");
			Talker = (string)elem.Attribute("talker");
			Flat = (string)elem.Attribute("flat");
		}
		public override string ToString()
		{
			// RealText takes precedence over the Text read from the element.
			return RealText ?? Text ?? "";
		}
		public override bool HasMissingPrompt()
		{
			foreach (TreeBase subitem in _subItems)
				if (subitem.HasMissingPrompt()) return true;
			return false;
		}

		/// <summary>
		/// Builds a lookup map in which "key" and "hint" are always present, possibly with null
		/// values. QueryCondition is read as space-separated name/value pairs, and only the first
		/// two pairs are used: "type a ref x|y" adds type=a and ref=x|y. Non-null digit, initvalue
		/// and textedit values are added last and overwrite any pair with the same name.
		/// </summary>
		public Dictionary<string, string> CreateSearchInfo()
		{
			var ret = new Dictionary<string, string>();
			ret["key"] = Key;
			ret["hint"] = Hint;

			if (QueryCondition != null)
			{
				string[] kv = QueryCondition.Split(' ');
				if (kv.Length >= 2)
				{
					ret[kv[0]] = kv[1];
					if (kv.Length >= 4)
					{
						ret[kv[2]] = kv[3];
					}
				}
			}
			var xml_attr = new Dictionary<string, string>();
			xml_attr["digit"] = Digit;
			xml_attr["initvalue"] = InitValue;
			xml_attr["textedit"] = UseTextEditor;
			foreach (var item in xml_attr)
			{
				if (item.Value != null)
				{
					ret[item.Key] = item.Value;
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns the map only when the query pairs contain "ref" and the second '|' part of that
		/// value equals source["key"] lowercased. For example, "ref a|greet" with a source key of
		/// "GREET" returns {hint, ref=a|greet}. QueryCondition must be non-null, and source must
		/// contain "key".
		/// </summary>
		public Dictionary<string, string> CreateSearchInfo(Dictionary<string, string> source)
		{
			var ret = new Dictionary<string, string>();
			ret["hint"] = Hint;
			string[] kv = QueryCondition.Split(' ');
			if (kv.Length >= 2)
			{
				ret[kv[0]] = kv[1];
				if (kv.Length >= 4)
				{
					ret[kv[2]] = kv[3];
				}
			}
			if (ret.ContainsKey("ref"))
			{
				string[] refer = ret["ref"].Split('|');
				if (refer.Length >= 2 && refer[1] == source["key"].ToLower())
				{
					return ret;
				}
			}
			else
			{
				return null;
			}
			return null;
		}
	}
	[Serializable]
	public class Prompt : TreeBase
	{
		private static readonly string[] DEFINED_PARMS = new string[] { "key", "lang", "talker" };

		/// <summary>
		/// Finds "l.&lt;lang&gt;.&lt;talker&gt;" starting at any segment of the key, e.g. "greet.l.ja.f1" gives
		/// lang "ja" and talker "f1"; an empty part becomes "*".
		/// </summary>
		private static Regex RegExLang = new Regex("^(?<before>.*?)(?<![^.])(?<paramblock>l\\.(?<lang>[^.]*)\\.(?<talker>[^.]*))(?<after>.*)$");

		/// <summary>
		/// Set by GenerateParamsByKey from the key prefix.
		/// </summary>
		public PromptType Type;
		public string Key;
		public string Text;
		/// <summary>
		/// Assigned outside this class; while it is empty, a Normal prompt reports itself as
		/// missing.
		/// </summary>
		public string ResolvedKey { get; set; }

		public Prompt() { }
		public Prompt(string key, string text)
		{
			if (string.IsNullOrEmpty(key)) return;
			// The key is lowercased before parsing, so the "ctrl." check and the regex see
			// lowercase text only.
			Key = key.ToLower();
			GenerateParamsByKey();
			Text = text;
		}
		public Prompt(XElement elem)
		{
			if (elem == null) return;
			if (elem.Name.LocalName == "prompt")
			{
				string k = (string)elem.Attribute("key");
				if (string.IsNullOrEmpty(k)) return;
				Key = k.ToLower();
				Text = elem.Value;
				GenerateParamsByKey();
				SetFutureParams(elem.Attributes(), DEFINED_PARMS);
			}
		}
		private void GenerateParamsByKey()
		{
			if (string.IsNullOrEmpty(Key)) return;
			// A "ctrl." key marks a control prompt and leaves Language and Talker untouched.
			if (Key.StartsWith("ctrl."))
			{
				// control
				Type = PromptType.Control;
			}
			else
			{
				Type = PromptType.Normal;
				// A key with no "l.<lang>.<talker>" segment, such as "greet.l.ja" (which lacks the
				// second dot), leaves Language and Talker unchanged.
				Match m = RegExLang.Match(Key);
				if (m.Success)
				{
					if (!string.IsNullOrEmpty(m.Groups["lang"].Value))
					{
						Language = m.Groups["lang"].Value;
					}
					else
					{
						// An empty part becomes the wildcard "*", e.g. "greet.l..f1" gives
						// Language "*" and Talker "f1"; ApplyLanguageAndTalker later replaces
						// these from the parent.
						Language = "*";
					}
					if (!string.IsNullOrEmpty(m.Groups["talker"].Value))
					{
						Talker = m.Groups["talker"].Value;
					}
					else
					{
						Talker = "*";
					}
				}
			}
		}
		public override string ToString()
		{
			return Text ?? "";
		}
		public override bool HasMissingPrompt()
		{
			// Control prompts never count as missing.
			if (Type == PromptType.Normal && string.IsNullOrEmpty(ResolvedKey))
			{
				return true;
			}
			return false;
		}
	}
	[Serializable]
	public abstract class TreeBase
	{
		/// <summary>
		/// Stays null in Silence, Tts and Prompt, whose constructors never create it; the tree
		/// walks below check for null.
		/// </summary>
		protected List<TreeBase> _subItems;

		public string Language;
		public string Talker;

		/// <summary>
		/// Created lazily on the first stored value, so it stays null for an element that carries
		/// only its defined attributes.
		/// </summary>
		private Dictionary<string, string> _futureParams;
		public Dictionary<string, string> FutureParams { get { return _futureParams; } set { _futureParams = value; } }

		/// <summary>
		/// Keys are attribute local names, so namespace prefixes are dropped; a later attribute
		/// with the same local name overwrites an earlier one.
		/// </summary>
		protected void SetFutureParams(IEnumerable<XAttribute> attrs, string[] excludes)
		{
			foreach (XAttribute attr in attrs)
			{
				if (excludes.Contains(attr.Name.LocalName)) continue;
				if (_futureParams == null) _futureParams = new Dictionary<string, string>();
				_futureParams[attr.Name.LocalName] = attr.Value;
			}
		}


		public void SetFutureParam(string key, string value)
		{
			if (string.IsNullOrEmpty(key)) return;
			if (_futureParams == null) _futureParams = new Dictionary<string, string>();
			_futureParams[key] = value;
		}
		public string GetFutureParam(string key)
		{
			if (_futureParams == null) return null;
			string value;
			if (!_futureParams.TryGetValue(key, out value)) return null;
			return value;
		}

		/// <summary>
		/// A child inherits lang or talker only where its own value is empty or "*"; recursion then
		/// passes the child's resulting values down. So under a parent set to "ja", a "*" child
		/// becomes "ja", while a grandchild set to "en" keeps "en" along with its own subtree.
		/// </summary>
		internal void ApplyLanguageAndTalker(string lang, string talker)
		{
			if (_subItems != null)
			{
				foreach (TreeBase child in _subItems)
				{
					if (string.IsNullOrEmpty(child.Language) || child.Language == "*") child.Language = lang;
					if (string.IsNullOrEmpty(child.Talker) || child.Talker == "*") child.Talker = talker;
					child.ApplyLanguageAndTalker(child.Language, child.Talker);
				}
			}
		}

		/// <summary>
		/// Yields descendants lazily in depth-first pre-order, each node before its children.
		/// </summary>
		public IEnumerable<TreeBase> EnumDescendants()
		{
			if (_subItems != null)
			{
				foreach (TreeBase child in _subItems)
				{
					yield return child;
					foreach (TreeBase child2 in child.EnumDescendants()) yield return child2;
				}
			}
		}

		/// <summary>
		/// Silence and Unknown nodes are ignored, and a VariablePrompt's RealPrompts are not
		/// visited. A callback may be null only if no node of its kind is reached.
		/// </summary>
		public void SetItemsTree(
			 Func<Condition, bool> funcCondition,
			 Action<Prompt> funcPrompt,
			 Action<Tts> funcTts,
			 Action<VariablePrompt> funcVariablePrompt
			)
		{
			if (this is LanguageSet)
			{
				foreach (TreeBase child in (this as LanguageSet).SubItems)
					child.SetItemsTree(funcCondition, funcPrompt, funcTts, funcVariablePrompt);
			}
			else if (this is Block)
			{
				foreach (TreeBase child in (this as Block).SubItems)
					child.SetItemsTree(funcCondition, funcPrompt, funcTts, funcVariablePrompt);
			}
			else if (this is Condition)
			{
				Condition self = this as Condition;
				// When the callback returns false, the whole subtree under this condition is
				// skipped.
				if (funcCondition(self))
				{
					foreach (TreeBase child in self.SubItems)
						child.SetItemsTree(funcCondition, funcPrompt, funcTts, funcVariablePrompt);

				}
			}
			else if (this is Prompt)
			{
				funcPrompt(this as Prompt);
			}
			else if (this is Tts)
			{
				funcTts(this as Tts);
			}
			else if (this is VariablePrompt)
			{
				funcVariablePrompt(this as VariablePrompt);
			}
		}
		public abstract bool HasMissingPrompt();
	}

}
