/*
 * Keeps a shared dictionary of script categories keyed by string, filled from XML by Load or
 * LoadXml and read by ContainsKey, Get and GetList. Loading adds or replaces entries without
 * clearing old ones, so repeated loads merge, and unknown keys resolve to one shared "Other"
 * default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;

namespace IXTERIX.Broadcasting.Library {
	public static class ScriptCategories {
		// カテゴリ情報辞書
		private static Dictionary<string, CategoryInfo> _dic = new Dictionary<string, CategoryInfo>();
		// カテゴリー情報（デフォルト）
		private static CategoryInfo _defaultCategory = new CategoryInfo("Other", "その他", Colors.DarkGray, "others", int.MaxValue);

		// XMLファイルを読み込みます
		public static void Load(string file) {
			// A missing file leaves the dictionary unchanged.
			if (File.Exists(file)) {
				LoadXml(File.ReadAllText(file, Encoding.UTF8));
			}
		}
		// XMLテキストを読み込みます
		public static void LoadXml(string xml) {
			if (string.IsNullOrEmpty(xml))
				return;
			// Selects category elements under a categories child of the root whose key attribute
			// is non-empty; malformed XML throws here, before anything is added.
			var Cats = XElement.Parse(xml).XPathSelectElements("categories/category[string(@key)]");
			lock (_dic) {
				foreach (var cat in Cats) {
					_dic[(string)cat.Attribute("key")] = new CategoryInfo(cat);
				}
			}
		}
		// 指定されたキーのカテゴリーが存在するか判定します
		public static bool ContainsKey(string key) {
			return _dic.ContainsKey(key);
		}
		// デフォルトのカテゴリーを取得します
		public static CategoryInfo DefaultCategory {
			get { return _defaultCategory; }
		}
		// キーを基にカテゴリーを取得します
		public static CategoryInfo Get(string key) {
			return (key != null && key.Length > 0 && _dic.ContainsKey(key)) ? _dic[key] : _defaultCategory;
		}
		// カテゴリリストを取得します
		public static List<CategoryInfo> GetList() {
			List<CategoryInfo> list = new List<CategoryInfo>();
			foreach (var cat in _dic.Values) {
				list.Add(cat);
			}
			list.Sort();
			// Appended after Sort, so the default is always last and never compared with the
			// registered categories.
			list.Add(_defaultCategory);
			return list;
		}
	}
}
