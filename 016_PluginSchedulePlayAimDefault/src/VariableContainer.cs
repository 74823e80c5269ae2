/*
 * Loads variable definitions from an XML file in a DataShared folder under the executing
 * assembly's directory. Each definition is a hint name that maps to its keys in order, with a
 * selected flag and an optional column. Group definitions are read on first use and can narrow a
 * hint's keys to one section of a named group. Keys become display text only through
 * caller-supplied converter delegates. The SelectVariable overloads store a chosen key's converted
 * text in business.Data, push ParamKey to VariablePrompt objects, and then recurse so that prompts
 * with query conditions pick up defaults in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using IXTERIX.Scripting;
using IXTERIX.Broadcasting;

namespace Plugin.SchedulePlay.AimDefault
{
    /// <summary>
    /// One cached instance holds the loaded data and is reached through GetInstance, because the
    /// constructor is private.
    /// </summary>
    public class VariableContainer
    {
        /// <summary>
        /// The folder and file paths are worked out once, when the type is first used, and are not
        /// refreshed afterwards.
        /// </summary>
        private static string PluginRoot = Path.GetDirectoryName(IXTERIX.Common.SharedFunction.GetDllPath(System.Reflection.Assembly.GetExecutingAssembly()));
        private static string DataShared = Path.Combine(PluginRoot, "DataShared");
        /// <summary>
        /// Variable.xml is tried first. AimSchedule.Default.xml is read only when Variable.xml is
        /// missing or fails to load.
        /// </summary>
        private static string VariableXml = Path.Combine(DataShared,"Variable.xml");
        private static string AimScheduleXml = Path.Combine(DataShared, "AimSchedule.Default.xml");

        /// <summary>
        /// This file is not read by the constructor. ReadGroupXml loads it on the first group
        /// lookup.
        /// </summary>
        private static string GroupXml = Path.Combine(DataShared, "Group.xml");

        /// <summary>
        /// Maps a hint, which is an element name under &lt;variable&gt;, to its keys in file order.
        /// Each key has a 1-based index and the raw text of its "selected" attribute.
        /// </summary>
        private Dictionary<string, List<VariableParam>> _variables;

        /// <summary>
        /// Group name, then section name, then a list of (key, selected attribute) pairs. Only keys
        /// that also exist in _list are kept. The field stays null until ReadGroupXml runs.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<KeyValuePair<string, string>>>> _variablegrouplist;

        /// <summary>
        /// Maps a group name to its section names in document order. GetKeyByValue walks this order
        /// to turn a displayed value back into a section name.
        /// </summary>
        private Dictionary<string, List<string>> _convertVariablegrouplist;

        /// <summary>
        /// Maps a hint to its "column" attribute. Only hints whose attribute parsed as an integer
        /// appear here.
        /// </summary>
        private Dictionary<string, int> _columns;

        /// <summary>
        /// Every key of every hint, in load order, with duplicates kept. ReadGroupXml filters group
        /// keys against this list.
        /// </summary>
        private List<string> _list = new List<string>();

        private VariableContainer()
        {
            // Only variable definitions are loaded here. Group data waits until GetVariableList or
            // GetKeyByValue needs it.
            ReadVariableXml();
        }

        private void ReadVariableXml()
        {
            // Each file that exists is parsed into local collections, which are copied to the
            // fields only after the whole document has been read. A failed parse therefore leaves
            // the fields as they were and moves on to the next file, and the first success ends
            // the loop. If neither file loads, _variables and _columns stay null, which every
            // query treats as an unknown hint.
            foreach (var xmlPath in new[] { VariableXml, AimScheduleXml })
            {
                if (File.Exists(xmlPath))
                {
                    var variables = new Dictionary<string, List<VariableParam>>();
                    var columns = new Dictionary<string, int>();
                    var list = new List<string>();
                    try
                    {
                        var doc = new XmlDocument();
                        doc.Load(xmlPath);
                        // Only direct children named "variable", in any letter case, are read.
                        // Other siblings are skipped.
                        foreach(XmlElement elm in doc.DocumentElement)
                        {
                            if (elm.Name.ToLower() == "variable")
                            {
                                foreach (XmlElement variableElm in elm)
                                {
                                    // The child element's name becomes the hint. A repeated hint
                                    // replaces its earlier list, but the earlier keys remain in
                                    // list.
                                    variables[variableElm.Name] = new List<VariableParam>();
                                    int column;
                                    if (int.TryParse(variableElm.GetAttribute("column"), out column))
                                    {
                                        columns[variableElm.Name] = column;
                                    }
                                    // The index starts again at 1 for each hint, so three values
                                    // get 1, 2 and 3.
                                    int idx = 1;
                                    foreach (XmlElement valElement in variableElm)
                                    {
                                        string key = valElement.GetAttribute("key");
                                        string selected = valElement.GetAttribute("selected");
                                        variables[variableElm.Name].Add(new VariableParam(idx++, variableElm.Name, key, selected));
                                        list.Add(key);
                                    }
                                }
                            }
                        }
                        _variables = variables;
                        _columns = columns;
                        _list = list;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    break;
                }
            }            
        }

        private void ReadGroupXml()
        {
            // Both maps are replaced with empty ones before reading. After the first call they are
            // never null, even if Group.xml is missing or broken, so the lazy checks in callers
            // trigger only one read.
            _variablegrouplist = new Dictionary<string, Dictionary<string, List<KeyValuePair<string, string>>>>();
            _convertVariablegrouplist = new Dictionary<string, List<string>>();
            List<string> sections = new List<string>();
            string xmlPath = GroupXml;
            if (File.Exists(xmlPath))
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(xmlPath);
                    foreach (XmlElement elm in doc.DocumentElement)
                    {
                        if (elm.Name.ToLower() == "variablegroup")
                        {
                            foreach (XmlElement variablegrouplist in elm)
                            {
                                // Each child of <variablegroup> is a group. Each child of a group
                                // is a section, and the section's element name is its lookup key.
                                _variablegrouplist[variablegrouplist.Name] = new Dictionary<string, List<KeyValuePair<string, string>>>();
                                _convertVariablegrouplist[variablegrouplist.Name] = new List<string>();
                                sections = new List<string>();

                                foreach (XmlElement variablegroup in variablegrouplist)
                                {
                                    var keyGroup = variablegrouplist.Name;
                                    var section = variablegroup.Name;
                                    var variables = new List<KeyValuePair<string, string>>();

                                    sections.Add(section);
                                    if (variablegroup.GetElementsByTagName("key") != null)
                                    {
                                        // Collects every <key> descendant of the section at any
                                        // depth. The key is the element's inner text and the flag
                                        // is its "selected" attribute.
                                        XmlNodeList keys = variablegroup.GetElementsByTagName("key");
                                        // The key filter uses the list of the instance returned by
                                        // GetInstance, not necessarily this object's own list.
                                        var list = GetInstance().GetList();
                                        foreach (XmlElement key in keys)
                                        {
                                            var variable = key.GetAttribute("selected");
                                            // Keys that no hint defines are dropped, so a section
                                            // can end up with an empty list.
                                            if (list.Any(n => n == key.InnerText))
                                            {
                                                variables.Add(new KeyValuePair<string, string>(key.InnerText, variable));
                                            }
                                        }
                                    }
                                    _variablegrouplist[keyGroup][section] = variables;
                                }
                                // Replaces the empty list set above with the group's section names
                                // in document order.
                                _convertVariablegrouplist[variablegrouplist.Name] = sections;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parse error is only written to the console. Groups read before the failure
                    // stay in the maps.
                    Console.WriteLine(ex);
                }
            }
        }

        static VariableContainer _instance;
        /// <summary>
        /// The instance is created on the first call and cached in a static field, so the variable
        /// XML is read only once.
        /// </summary>
        public static VariableContainer GetInstance()
        {
            if (_instance == null)
            {
                _instance = new VariableContainer();
            }
            return _instance;
        }


        public bool IsIncludedInVariable(string hint)
        {
            // Returns false both when no variable file loaded and when the hint is unknown.
            return _variables != null && _variables.ContainsKey(hint) ? true : false;
        }

        /// <summary>
        /// Returns 0 for an unknown hint or for a hint with no numeric column attribute, so 0 also
        /// means "no column".
        /// </summary>
        public int GetColumn(string hint)
        {
            if (_columns != null && _columns.ContainsKey(hint))
            {
                return _columns[hint];
            }
            return 0;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change _columns. Returns null, not an empty
        /// dictionary, when no variable file loaded.
        /// </summary>
        public Dictionary<string, int> GetAllColumns()
        {
            if (_columns != null)
            {
                return _columns.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
            return null;
        }

        /// <summary>
        /// 指定したHintのパラメータ一式（読み込んでいない場合は作成。及び、特殊条件）を取得する
        /// </summary>
        /// <param name="hint">ヒント文字列</param>
        /// <returns>enumrable</returns>
        public IEnumerable<KeyValuePair<string,string>> EnumVariableParams(string hint, Func<string,string,string> converter)
        {
            // Stays null when the hint matches none of the three cases below, so callers get null
            // rather than an empty sequence.
            IEnumerable<KeyValuePair<string, string>> results = null;
            // A hint defined in the XML wins over the built-in "time" and "numeric" hints. The
            // query is lazy: the converter runs for each key, with an empty second argument, only
            // when the result is enumerated.
            if (IsIncludedInVariable(hint))
            {
                results = _variables[hint]
                            .Select(elm => new KeyValuePair<string, string>(elm.Key, converter(elm.Key, "")));
            }
            else if (hint == "time")
            {
                // Yields every minute of a day as identical key and text, 1440 pairs from 00:00 to
                // 23:59 in order.
                results = Enumerable.Range(0, 24).SelectMany(hour => Enumerable.Range(0, 60), (hour, minute) => new { hour, minute })
                    .Select(a => new { a, time = string.Format("{0:D02}:{1:D02}", a.hour, a.minute)})
                    .Select(a => new KeyValuePair<string, string>(a.time, a.time));
            }
            else if (hint.Length > ("numeric".Length) && hint.Substring(0,("numeric".Length)) == "numeric")
            {
                var split = hint.Split(':');
                if (split.Length >= 2 && !string.IsNullOrEmpty(split[1]))
                {
                    var length = 0;
                    if (int.TryParse(split[1], out length))
                    {
                        if (length >= 1 && length <= 4)
                        {
                            // Computes 10 to the power length by multiplying 1 by 10, length
                            // times. A length of 2 gives 100.
                            var idx = Enumerable.Repeat(10, length).Aggregate(1, (acc, value) => acc * value);
                            results = Enumerable.Range(0, idx).Select(number => new { number, value = string.Format("{0:D" + length + "}", number) })
                    .Select(a => new KeyValuePair<string, string>(a.value, a.value));
                        }
                    }

                }
            }

            return results;
        }

        /// <summary>
        /// 変数ひながたの指定したKeyの文字列を返す
        /// </summary>
        /// <param name="hint">ヒント文字列</param>
        /// <param name="key">文字列</param>
        /// <returns>string</returns>
        public string QueryVariableKey(string hint, string key)
        {
            string result = "";
            if (IsIncludedInVariable(hint))
            {
                // Returns the key itself when it exists under the hint, and an empty string
                // otherwise. It acts as a membership test that hands back the key.
                var variables = _variables[hint].FirstOrDefault(obj => obj.Key == key);
                if (variables != null)
                {
                    result = variables.Key;
                }
            }
            return result;
        }

        /// <summary>
        /// 変数ひながたの指定したKeyに対する変換対象文字列を返す
        /// </summary>
        /// <param name="hint">ヒント文字列</param>
        /// <param name="value">文字列</param>
        /// <param name="converter">converter</param>
        /// <returns></returns>
        public string QueryVariableKey(string hint, string value, Func<string, string, string> converter)
        {
            string result = "";
            if (IsIncludedInVariable(hint))
            {
                // Reverse lookup: finds the first key whose converted text equals value. The
                // converter is called on each key until one matches. Returns empty when nothing
                // matches or the hint is unknown.
                var variables = _variables[hint].FirstOrDefault(obj => converter(obj.Key, "") == value);
                if (variables != null)
                {
                    result = variables.Key;
                }
            }
            return result;
        }

        /// <summary>
        /// 変数ひながたのVariableParamをすべて返す
        /// </summary>
        /// <param name="hint">ヒント文字列</param>
        /// <returns></returns>
        public List<VariableParam> EnumVariableParams(string hint)
        {
            List<VariableParam> variable = new List<VariableParam>();
            if (IsIncludedInVariable(hint))
            {
                _variables[hint].ForEach(elm =>
                {
                    // New VariableParam objects are built instead of returning the stored list.
                    // GetVariableList can then rewrite Selected on the results without changing
                    // the loaded definitions.
                    variable.Add(new VariableParam(elm.Index, elm.Hint, elm.Key, elm.Selected));
                });
            }
            return variable;
        }

        public KeyValuePair<string, string> QueryDefaultVariable(Business business,Dictionary<string, string> searchinfo, Func<string, string, string> converter)
        {
            // ("", "") is returned when the hint is unknown or the filtered list is empty.
            KeyValuePair<string, string> selkvp = new KeyValuePair<string, string>("", "");

            string hint = "";
            if (searchinfo.ContainsKey("hint"))
            {
                hint = searchinfo["hint"];
            }

            if (IsIncludedInVariable(hint))
            {
                var variables = GetVariableList(business, searchinfo, converter);
                // Choice order: first, a key whose converted text equals searchinfo["initvalue"],
                // checked only when a converter is given. Next, the first key flagged "true" after
                // group filtering. Last, the first key in the list.
                if (searchinfo.ContainsKey("initvalue") && converter != null)
                {
                    foreach (VariableParam element in variables)
                    {
                        if (element != null)
                        {
                            string val = converter(element.Key, "");
                            if (searchinfo["initvalue"] == val)
                            {
                                selkvp = new KeyValuePair<string, string>(element.Key, val);
                                return selkvp;
                            }
                        }
                    }
                }
                // Selected may already have been rewritten by GetVariableList from the group
                // section's own selected flag.
                var item = variables.FirstOrDefault(n => n.Selected == "true");
                if (item != null)
                {
                    string val = "";
                    if (converter != null)
                    {
                        // With no converter, the value half of the pair stays empty.
                        val = converter(item.Key, val);
                    }
                    selkvp = new KeyValuePair<string, string>(item.Key, val);
                    return selkvp;
                }
                var first = variables.ElementAtOrDefault(0);
                if (first != null)
                {
                    string val = "";
                    if (converter != null)
                    {
                        val = converter(first.Key, val);
                    }
                    selkvp = new KeyValuePair<string, string>(first.Key, val);
                }
            }
            return selkvp;
        }

        public List<VariableParam> GetVariableList(Business business, Dictionary<string, string> searchinfo, Func<string, string, string> converter)
        {
            // Group data is read on first use. ReadGroupXml always assigns both maps, so this
            // happens only once.
            if (_variablegrouplist == null || _convertVariablegrouplist == null)
            {
                ReadGroupXml();
            }

            string hint = "";
            if (searchinfo.ContainsKey("hint"))
            {
                hint = searchinfo["hint"];
            }

            // Starts from copies of the hint's full key list. This unfiltered list is returned
            // unless searchinfo carries an "in" entry of the "group" form.
            var variables = EnumVariableParams(hint);

            if (searchinfo.ContainsKey("in"))
            {
                string inSearchValue = "";
                // "in" has the form group|<group name>|<value>. The value is mapped to a section
                // of that group by comparing it with converted section names.
                string[] searchItems = searchinfo["in"].Split('|');

                if (searchItems.Length != 0)
                {
                    string selectSectonName = "";
                    string selectSectonKey = "";
                    string[] selectSectionSplit = new string[] { };
                    switch (searchItems[0])
                    {
                        case "group":
                            if (searchItems.Length > 1)
                            {
                                selectSectonName = searchItems[1];
                                // Only the first '_'-separated part of the group name is used
                                // later, to build the hint for a referenced key. For example,
                                // "area_city" gives "area".
                                selectSectionSplit = selectSectonName.Split('_');
                                if (searchItems.Length > 2)
                                {
                                    selectSectonKey = searchItems[2];
                                    // inSearchValue is null when no converted section name equals
                                    // the value.
                                    inSearchValue = GetKeyByValue(selectSectonKey, converter, searchItems[1]);
                                }
                            }
                            if (searchinfo.ContainsKey("ref"))
                            {
                                // "ref" has the form key|<data key>, optionally followed by '#'
                                // and a suffix. The business.Data value stored under that data key
                                // replaces the section lookup made from "in".
                                string[] searchRefs = searchinfo["ref"].Split('|');

                                string dllRef = new string[] { "" }.FirstOrDefault();
                                // IndexOf > 0 means a '#' after the first character. A leading '#'
                                // leaves the whole string as dllRef.
                                if (searchRefs[1].ToString().IndexOf("#") > 0 )
                                {
                                    dllRef = searchRefs[1].ToString().Split('#').FirstOrDefault();
                                }
                                else
                                {
                                    dllRef = searchRefs[1];
                                }

                                if (searchRefs.Length != 0)
                                {
                                    switch (searchRefs[0])
                                    {
                                        case "key":
                                            if (searchRefs.Length > 1 && business.Data.ContainsKey(searchRefs[1]))
                                            {
                                                // For example, group "area_city" with ref
                                                // "key|pref#1" gives hint "area_pref". business.Data
                                                // is still looked up with the full "pref#1".
                                                string searchHint = selectSectionSplit[0] + "_" + dllRef;
                                                inSearchValue = GetKeyByValue(business.Data[searchRefs[1]], converter, searchItems[1]);

                                                if (inSearchValue != null)
                                                {
                                                    // selectSectonKey keeps the section name only if
                                                    // that name is also a key of the built hint.
                                                    // Otherwise it becomes empty, which turns off the
                                                    // filtering below.
                                                    selectSectonKey = QueryVariableKey(searchHint, inSearchValue);
                                                }
                                            }
                                                break;
                                    }
                                }
                            }


                            // Filtering needs three things: the group must exist, the section key
                            // must be non-empty, and a section name must have been found. If any
                            // is missing, the unfiltered list is returned.
                            if (!string.IsNullOrEmpty(selectSectonName) && _variablegrouplist.ContainsKey(selectSectonName) && !string.IsNullOrEmpty(selectSectonKey))
                            {
                                if (!string.IsNullOrEmpty(inSearchValue) && _variablegrouplist[selectSectonName].ContainsKey(inSearchValue))
                                {
                                    var groupVariables = _variablegrouplist[selectSectonName][inSearchValue];
                                    var filteredVariables = new List<VariableParam>();
                                    // selectedKVP is the default pair, with a null key, when no
                                    // key in the section is flagged "true".
                                    var selectedKVP = groupVariables.FirstOrDefault(n => n.Value == "true");
                                    // The result follows the section's key order, not the hint's.
                                    // A key listed twice in the section appears twice.
                                    foreach (KeyValuePair<string, string> kvp in groupVariables)
                                    {
                                        foreach (VariableParam element in variables)
                                        {
                                            if (element.Key == kvp.Key)
                                            { 
                                                filteredVariables.Add(element);
                                                // When the section flags a key, that flag replaces
                                                // the file's selected flags on these copies.
                                                // Otherwise the hint's own flags are kept.
                                                if (!string.IsNullOrEmpty(selectedKVP.Key))
                                                {
                                                    if (element.Key == selectedKVP.Key)
                                                    {
                                                        element.Selected = "true";
                                                    }
                                                    else
                                                    {
                                                        element.Selected = "";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    variables = filteredVariables;
                                }
                            }
                            break;
                    }
                }
            }
            return variables;
        }

        private string GetKeyByValue(string value, Func<string, string, string> converter, string groupsection)
        {
            if (_convertVariablegrouplist == null)
            {
                ReadGroupXml();
            }
            
            // Walks the named group's section names in order. Returns the first one whose
            // converted form equals value, with the section name passed as both converter
            // arguments. Returns null when the group is unknown or nothing matches.
            var result =
                _convertVariablegrouplist.Where(kvp => kvp.Key == groupsection).SelectMany(kvp => kvp.Value, (kvp, vg) => new { kvp, vg })
                    .Where(a => value == converter(a.vg,a.vg.ToString()))
                    .Select(a => a.vg).FirstOrDefault()
                ;
            return result;
        }

        public List<string> GetList()
        {
            // Returns the live list, not a copy. ReadGroupXml depends on it being filled before
            // group data is read.
            return _list;
        }

        /// <summary>
        /// 変数リストから画面に表示するパラメータ一式を取得する
        /// </summary>
        /// <param name="business"></param>
        /// <param name="searchinfo"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool GetVariables(Business business, Dictionary<string, string> searchinfo, Func<string,string, string> converter, Action<List<Dictionary<string, string>>, string> callback)
        {
            // When callback is null nothing is done, but true is still returned.
            if (callback != null)
            {
                var variables = GetVariableList(business, searchinfo, converter);

                var resultList = new List<Dictionary<string, string>>();

                // Preselects the element whose converted text equals the value stored in
                // business.Data under searchinfo["key"]. The converter is called on every element
                // here, so it must be supplied.
                var selectedItem = variables.FirstOrDefault(element => 
                {
                if (converter(element.Key, "") == business.Data[searchinfo["key"]])
                {
                    return true;
                }
                return false;
                });
                // Falls back to the first element. An empty list leaves selectKey as an empty
                // string.
                if (selectedItem == null && variables != null)
                {
                    selectedItem = variables.FirstOrDefault();
                }

                string selectKey = "";

                foreach (VariableParam element in variables)
                {
                    var val = new Dictionary<string, string>();
                    val["index"] = element.Index.ToString();
                    val["key"] = element.Key;
                    val["hint"] = element.Hint;
                    val["text"] = converter(element.Key, "");
                    resultList.Add(val);

                    // Reference comparison, which works because selectedItem was taken from this
                    // same list.
                    if (selectedItem == element)
                    {
                        selectKey = element.Key;
                    }
                }
                callback(resultList, selectKey);
            }
            return true;
        }

        /// <summary>
        /// 変数リストを選択したときの処理
        /// </summary>
        /// <param name="business">ビジネス</param>
        /// <param name="searchinfo">検索条件</param>
        /// <param name="paramKey">選択したparamKey</param>
        /// <param name="getVariables">getVariables関数</param>
        /// <param name="funcConvert">FuncConvertReferenceName関数</param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool SelectVariable(Business business, Dictionary<string, string> searchinfo, string paramKey,
        Func<bool, IEnumerable<VariablePrompt>> getVariables,Func<Business, VariablePrompt, bool> funcConvert, Func<string,string,string> converter, Action<Dictionary<string, string>, Dictionary<string, string>> callback)
        {
            if (callback != null)
            {
                // For a known hint, the converted text of the chosen key goes into business.Data,
                // and the key is written into the caller's searchinfo as "paramkey" for the
                // private overload to read. For an unknown hint, searchinfo must already hold
                // "paramkey" if any prompt matches.
                if (IsIncludedInVariable(searchinfo["hint"]))
                {
                    string val = "";
                    if (converter != null)
                    {
                        val = converter(paramKey, val);
                    }

                    business.Data[searchinfo["key"]] = val;
                    searchinfo["paramkey"] = paramKey;
                }

                var paramKeys = new Dictionary<string, string>();
                SelectVariable(business, searchinfo, getVariables, funcConvert, converter, paramKeys);
                // Reports every prompt key whose ParamKey was set, cascaded defaults included. The
                // second argument is null for a key selection.
                callback(paramKeys, null);
            }
            return true;
        }
        /// <summary>
        /// 自由な言葉を選択/新規入力したときの処理
        /// </summary>
        /// <param name="business">ビジネス</param>
        /// <param name="searchinfo">検索条件</param>
        /// <param name="text">印刷文言</param>
        /// <param name="getVariables">getVariables関数</param>
        /// <param name="funcConvert">FuncConvertReferenceName関数</param>
        /// <param name="converter">converter関数</param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool SelectVariable(Business business, Dictionary<string, string> searchinfo, Dictionary<string, string> freeTexts,
        Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, Func<string, string, string> converter, Action<Dictionary<string, string>, Dictionary<string, string>> callback)
        {
            if (callback != null)
            {
                if (IsIncludedInVariable(searchinfo["hint"]))
                {
                    // The "ja" free text replaces the data value. The matching prompt's ParamKey
                    // is then cleared, because the text stands for no key.
                    business.Data[searchinfo["key"]] = freeTexts["ja"];
                }
                SelectVariable(business, searchinfo, getVariables, funcConvert, converter);
                var paramKeys = new Dictionary<string, string>();
                paramKeys[searchinfo["key"]] = freeTexts["ja"];
                // Only the free text is reported, and only in the second argument.
                callback(null, paramKeys);
            }
            return true;
        }
        /// <summary>
        /// 変数リストを選択したときのサブ処理
        /// </summary>
        /// <param name="business"></param>
        /// <param name="searchinfo"></param>
        /// <param name="getVariables"></param>
        /// <param name="funcConvert"></param>
        /// <param name="converter">converter処理</param>
        /// <param name="paramKeys"></param>
        /// <returns></returns>
        private bool SelectVariable(Business business, Dictionary<string, string> searchinfo,
        Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, 
        Func<string, string, string> converter, Dictionary<string, string> paramKeys)
        {
            // First pass: the chosen ParamKey is set on the matching prompt and copied to prompts
            // with the same Key from getVariables(true). funcConvert then runs on every prompt,
            // whether it matched or not.
            foreach (VariablePrompt element in getVariables(false))
            {
                if (element.Hint == searchinfo["hint"] && element.Key == searchinfo["key"])
                {
                    element.ParamKey = searchinfo["paramkey"];

                    foreach (VariablePrompt element2 in getVariables(true))
                    {
                        if (element2.Key == element.Key)
                        {
                            element2.ParamKey = searchinfo["paramkey"];
                        }
                    }
                    paramKeys[element.Key] = searchinfo["paramkey"];
                }

                funcConvert(business, element);
            }

            var tmpdic = new List<Dictionary<string, string>>();
            foreach (var element in getVariables(false))
            {
                // Second pass: each prompt with a query condition gets a search dictionary built
                // from the current selection. When one is returned, the prompt's default from
                // QueryDefaultVariable becomes its ParamKey, its converted value goes into
                // business.Data, and the change is mirrored and recorded as above.
                if (element.QueryCondition != null && element.QueryCondition.Length > 0)
                {
                    var dic = element.CreateSearchInfo(searchinfo);
                    if (dic != null)
                    {
                        var kvp = QueryDefaultVariable(business, dic, converter);
                        element.ParamKey = kvp.Key;

                        // Search info for the recursion: the prompt's own key, hint and new
                        // paramkey.
                        var temporary = new Dictionary<string, string>();
                        temporary["key"] = element.Key;
                        temporary["hint"] = element.Hint;
                        temporary["paramkey"] = element.ParamKey;
                        tmpdic.Add(temporary);

                        foreach (VariablePrompt element2 in getVariables(true))
                        {
                            if (element2.Key == element.Key)
                            {
                                element2.ParamKey = kvp.Key;
                            }
                        }
                        paramKeys[element.Key] = kvp.Key;
                        business.Data[element.Key] = kvp.Value;
                        funcConvert(business, element);
                    }
                }
            }

            // Third pass: recurses with each defaulted prompt as the new selection, so prompts
            // that depend on it are updated in turn. Recursion goes on as long as some prompt
            // returns a search dictionary. Later results overwrite earlier entries in paramKeys.
            foreach (var element in tmpdic)
            {
                SelectVariable(business, element, getVariables, funcConvert, converter, paramKeys);
            }

            return true;
        }

        /// <summary>
        /// 変数リストを選択したときの処理
        /// </summary>
        /// <param name="business"></param>
        /// <param name="getVariables"></param>
        /// <param name="funcConvert"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool SelectVariable(Business business, Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, Action<Dictionary<string, string>, Dictionary<string, string>> callback)
        {
                if (callback != null)
                {
                    // Runs funcConvert again for every prompt without changing any selection, then
                    // reports two nulls.
                    foreach(var variablePropmt in getVariables(false))
                {
                        funcConvert(business, variablePropmt);
                }
                    callback(null, null);
                }
            return true;
        }
        /// <summary>
        /// 変数リストを選択したときのサブ処理
        /// </summary>
        /// <param name="business"></param>
        /// <param name="searchinfo"></param>
        /// <param name="getVariables"></param>
        /// <param name="funcConvert"></param>
        /// <param name="converter"></param>
        /// <returns></returns>
        private bool SelectVariable(Business business, Dictionary<string, string> searchinfo, Func<bool, IEnumerable<VariablePrompt>> getVariables, Func<Business, VariablePrompt, bool> funcConvert, Func<string, string, string> converter)
        {
            // Clears ParamKey only on the prompt matching hint and key, and reconverts just that
            // prompt. Unlike the six-argument overload, this does not cascade to dependent
            // prompts.
            foreach (VariablePrompt element in getVariables(false))
            {
                if (element.Hint == searchinfo["hint"] && element.Key == searchinfo["key"])
                {
                    element.ParamKey = "";
                    
                    funcConvert(business, element);
                }
            }
            return true;
        }

        /// <summary>
        /// すべての変数を取得する
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<string>> GetAllVariables(Func<string, string, string> converter)
        {
            // Empty when no variable file loaded. Here the converter gets null, not an empty
            // string, as its second argument.
            var result = new Dictionary<string, List<string>>();
            if (_variables != null)
            {
                foreach (var kvp in _variables)
                {
                    result[kvp.Key] = kvp.Value.Select(vp => converter(vp.Key, null)).ToList();
                }
            }
            return result;
        }
    }
}
