/*
 * Rewrites a script tree in place so that speakable parts become Tts items holding markup for the
 * speech engines. Relieve walks the subitems of a LanguageSet, inheriting language and talker from
 * ancestors. It turns prompts and silences into Tts, recurses into conditions, and flattens
 * condition-free blocks into one markup string. GetVTMLProcess turns {{{ and }}} into angle
 * brackets, scales speed, volume and pitch tags by the matching engine's settings, and splits the
 * text at // into segments that each keep their enclosing tags. Variable prompt positions gathered
 * while flattening are rewritten into segment indexes for the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using IXTERIX.Broadcasting;
using IXTERIX.Scripting;
using System.Text.RegularExpressions;

namespace Plugin.TextSpeech.VoiceText
{
    public class ScriptReleaver : IScriptReleaver
    {
        /// <summary>
        /// Set by Release; the LanguageSet overloads of Relieve call its CanSpeak, so Release must
        /// be called before them.
        /// </summary>
        IScriptReleaverHost _host;
        /// <summary>
        /// Engines whose speed, volume and pitch values scale the markup tags; the list is shared
        /// by reference with the caller.
        /// </summary>
        List<Engine> _engines;

        public ScriptReleaver(List<Engine> engines)
        {
            _engines = engines;
        }

        public void Release(IScriptReleaverHost scriptReleverHost)
        {
            _host = scriptReleverHost;
        }

        /// <summary>
        /// Rewrites only when the host reports that it can speak this language and talker, and
        /// passes the resolved engine name down; otherwise it returns false and leaves the tree
        /// alone.
        /// </summary>
        public bool Relieve(LanguageSet langset)
        {
            string engineName;
            if (_host.CanSpeak(langset.Language, langset.Talker, out engineName))
            {
                // VariablePrompt対応の為、Textは空になっている場合がある.なので反映させておく
                Relieve(langset.SubItems, langset.Language, langset.Talker, engineName, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs an already built markup string through the whole pipeline, with no tree and no
        /// position tracking; it returns the speakable segments, or an empty list when the text is
        /// not well-formed XML.
        /// </summary>
        public List<string> Relieve(string xml, string language)
        {
            return GetVTMLProcess(_engines)(xml, language, null);
        }

        /// <summary>
        /// Same as the single-argument overload, except that the callback receives each flattened
        /// variable prompt's segment index and key.
        /// </summary>
        public bool Relieve(LanguageSet langset, Action<int, string> callback)
        {
            string engineName;
            if (_host.CanSpeak(langset.Language, langset.Talker, out engineName))
            {
                Relieve(langset.SubItems, langset.Language, langset.Talker, engineName, callback);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a replacement list and then swaps it into items, so the caller's list (for
        /// example langset.SubItems) is changed in place; nested conditions and blocks are
        /// rewritten through the same recursion.
        /// </summary>
        private void Relieve(List<TreeBase> items, string ancestorLang, string ancestorTalker, string engineName, Action<int, string> callback)
        {
            List<TreeBase> refTargetItems = new List<TreeBase>();
            foreach (TreeBase item in items)
            {
                // An empty language or talker on the item falls back to the inherited one, and
                // this resolved pair is also what its children receive.
                string itemLang = item.Language;
                if (String.IsNullOrEmpty(itemLang)) { itemLang = ancestorLang; }
                string itemTalker = item.Talker;
                if (String.IsNullOrEmpty(itemTalker)) { itemTalker = ancestorTalker; }

                if ((item is Prompt || item is VariablePrompt))
                {
                    // Prompts for which HasMissingPrompt reports true are replaced by a Tts
                    // carrying their text; all other prompts are kept as they are.
                    if (item.HasMissingPrompt())
                    {//プロンプト
                        Tts t = new Tts(GetXml(item, engineName), itemLang, itemTalker);
                        refTargetItems.Add(t);
                    }
                    else
                    {
                        refTargetItems.Add(item);
                    }
                }
                else if (item is Tts)
                {
                    refTargetItems.Add(item);
                }
                else if (item is Silence)
                {
                    // Silences are always converted, becoming a Tts whose markup is a single
                    // vtml_pause tag.
                    Tts t = new Tts(GetXml(item, engineName), itemLang, itemTalker);
                    refTargetItems.Add(t);
                }
                else if (item is Condition)
                {//コンディション
                    // A condition stays in the tree as a node; its children are rewritten in place
                    // only when HasMissingPrompt reports true.
                    if (item.HasMissingPrompt())
                    {//ifの中にNullが含まれている. childで回す
                        Condition ifCondition = (Condition)item;

                        Relieve(ifCondition.SubItems, itemLang, itemTalker, engineName, callback);

                        refTargetItems.Add(ifCondition);
                    }
                    else
                    {
                        refTargetItems.Add(item);
                        continue;
                    }
                }
                else if (item is Block)
                {//ブロック
                    Block block = (Block)item;

                    // blockが存在し、且つコンディションを含む場合は、
                    // childで回して、blockは追加する
                    // (コンディションで使われるパラメーターを全て読みに変換してしまう) prompt("ConfAddress", message="") -> tts("同时次：" + message)
                    if (item.HasMissingPrompt())
                    {
                        // HasCondition also searches nested blocks, so a condition at any depth
                        // keeps the block and its branch structure.
                        if(HasCondition(block.SubItems))
                        {
                            // blockがコンディションを含む場合
                            Relieve(block.SubItems, itemLang, itemTalker, engineName, callback);
                            refTargetItems.Add(block);
                        }
                        else
                        {
                            //blockが単なる塊だった場合は、できる限りまとめてVTMLで渡す
                            List<Param> vpPos = new List<Param>();
                            // Flattening records each variable prompt's key, text and occurrence
                            // index in vpPos; GetVTMLProcess then overwrites those entries with
                            // segment indexes before the callback sees them.
                            string speach = GetXml(block.SubItems, engineName, delegate(string key, string part, int index)
                            {
                                vpPos.Add(new Param(key, part, index));
                            });
                            List<string> partSpeach = GetVTMLProcess(_engines)(speach, itemLang, vpPos);

                            // The callback runs after processing, so it receives segment indexes;
                            // for example, a variable prompt whose text follows exactly one //
                            // gets Pos 1.
                            if (callback != null)
                            {
                                vpPos.ForEach(xml => callback(xml.Pos, xml.Key));
                            }

                            // Each segment becomes its own Tts once any leftover {{{...}}} spans
                            // are removed. The Block itself is dropped from the tree, and a block
                            // whose markup cannot be parsed yields no items at all.
                            foreach (string vtmlString in partSpeach.Select<string, string>(xml=> Regex.Replace(xml, "{{{.*?}}}", String.Empty)))
                            {
                                refTargetItems.Add(new Tts(vtmlString, itemLang, itemTalker));
                            }

                        }
                    }
                    else
                    {
                        refTargetItems.Add(item);
                        continue;
                    }
                }
                else
                {//その他
                    refTargetItems.Add(item);
                }
            }

            // Clear and AddRange replace the contents rather than the list object, so references
            // held elsewhere, such as the parent's SubItems, stay valid.
            items.Clear();
            items.AddRange(refTargetItems);
        }

        /// <summary>
        /// Holds a variable prompt's key, its text and a position whose meaning depends on the
        /// stage: an occurrence index while flattening, and a segment index after VTMLProcess.
        /// </summary>
        public class Param {
            public Param(string key, string contents)
            {
                Key = key;
                Contents = contents;
                Pos = 0;
            }

            public Param(string key, string contents, int pos)
            {
                Key = key;
                Contents = contents;
                Pos = pos;
            }
            
            public string Key { get; private set; }
            public string Contents { get; private set; }
            public int Pos { get; private set; }
        }

        /// <summary>
        /// Composes the pipeline as a delegate: {{{ and }}} become &lt; and &gt;, MultiVTMLValue
        /// scales the rate tags for the language, and VTMLProcess cuts the result into segments and
        /// rewrites vpPos when it is not null.
        /// </summary>
        public static Func<string, string, List<Param>, List<string>> GetVTMLProcess(List<Engine> engines)
        {
            return (sourceXML, language, vpPos) => VTMLProcess(MultiVTMLValue(sourceXML.Replace("{{{", "<").Replace("}}}", ">"), language, engines), vpPos);
        }

        /// <summary>
        /// Conditionがあるか再起呼び出しで調べる
        /// </summary>
        /// <param name="items"></param>
        private bool HasCondition(List<TreeBase> items)
        {
            // Depth-first search that stops at the first Condition; it descends only into Block
            // children and into no other node type.
            foreach (TreeBase item in items)
            {
                if (item is Condition)
                {
                    return true;
                }
                else if (item is Block)
                {
                    Block block = (Block)item;
                    if (HasCondition(block.SubItems))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counts non-overlapping occurrences from the length difference; for example, target
        /// "abcab" and word "ab" give (5 - 1) / 2 = 2. An empty word returns 0 instead of dividing
        /// by zero.
        /// </summary>
        private static int GetWordCount(string target, string word)
        {
            if (string.IsNullOrEmpty(word)) { return 0; }
            return (target.Length - target.Replace(word, "").Length) / word.Length;
        }

        /// <summary>
        /// Concatenates, in order, the text of prompts, Tts items, variable prompts and silences,
        /// recursing into nested blocks; conditions and other node types contribute nothing.
        /// </summary>
        private string GetXml(List<TreeBase> items, string engineName, Action<string, string, int> callback)
        {
            string out_xml = "";

            foreach ( TreeBase item in items )
            {
                if (item is Prompt || item is Tts || item is VariablePrompt || item is Silence)
                {
                    string xml = this.GetXml(item, engineName);
                    if (xml != null)
                    {
                        if (callback != null)
                        {
                            if (item is VariablePrompt)
                            {
                                VariablePrompt vp = item as VariablePrompt;
                                // The occurrence index is how many times this same text already
                                // appears in the string built so far, so repeated texts can be
                                // told apart; GetWordPos later uses it to pick that occurrence.
                                callback(vp.Key, xml, GetWordCount(out_xml, xml));
                            }
                        }
                        out_xml += xml;
                    }
                }
                else if (item is Block)
                {
                    Block block = (Block)item;
                    out_xml += GetXml(block.SubItems, engineName, callback);
                }

            }

            return out_xml;
        }

        /// <summary>
        /// Returns the speakable text of one node, or an empty string for node types it does not
        /// handle; the list overload skips a null result.
        /// </summary>
        private string GetXml(TreeBase item, string engineName)
        {
            string out_xml = "";
            if (item is Prompt)
            {
                out_xml = ((Prompt)item).Text;
            }
            else if (item is Tts)
            {
                out_xml = ((Tts)item).Xml;
            }
            else if (item is VariablePrompt)
            {
                VariablePrompt variablePrompt = (VariablePrompt)item;
                Tts tts = null;
                // A variable prompt prefers the markup of its first real prompt when that prompt
                // is a Tts, and otherwise uses RealText.
                if (variablePrompt.RealPrompts.Count > 0)
                {
                    tts = variablePrompt.RealPrompts[0] as Tts;
                }
                
                if (tts != null)
                {
                    out_xml = tts.Xml;
                }
                else
                {
                    out_xml = variablePrompt.RealText;
                }
            }
            else if (item is Silence)
            {
                Silence silence = (Silence)item;
                // The pause is written as a self-closing tag, which VTMLProcess later passes
                // through whole as a leaf element.
                out_xml = "<vtml_pause time=\"" + silence.Duration.ToString() + "\" />";

            }

            return out_xml;
        }
        
        /// <summary>
        /// Walks the parsed tree while carrying, for each element name, the attributes of every
        /// enclosing element. Text nodes are reported with that map, and childless elements as
        /// their raw XML with null. Other leaf nodes, such as comments, are skipped.
        /// </summary>
        private static void VTMLProcess(XmlNodeList xmlNodes, Dictionary<string, Dictionary<string, string>> parentDic, Action<string, Dictionary<string, Dictionary<string, string>>> callback)
        {
            foreach (XmlNode xmlNode in xmlNodes)
            {
                if (xmlNode.HasChildNodes)
                {
                    // The map is copied one level deep, so attributes added for this element reach
                    // its descendants but not its siblings.
                    Dictionary<string, Dictionary<string, string>> clonedDic = new Dictionary<string, Dictionary<string, string>>();
                    foreach (KeyValuePair<string, Dictionary<string, string>> pair in parentDic)
                    {
                        clonedDic[pair.Key] = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, string> paramPair in pair.Value)
                        {
                            clonedDic[pair.Key][paramPair.Key] = paramPair.Value;
                        }
                    }

                    // An element gets an entry only if it has attributes, so attribute-less
                    // wrappers such as the added dummyRoot are not re-emitted around text. A
                    // nested element with the same name overwrites the outer one's attributes, so
                    // only one such tag wraps the text.
                    foreach (XmlAttribute attr in xmlNode.Attributes.OfType<XmlAttribute>())
                    {
                        if (!clonedDic.ContainsKey(xmlNode.Name))
                        {
                            clonedDic[xmlNode.Name] = new Dictionary<string, string>();
                        }
                        clonedDic[xmlNode.Name][attr.Name] = attr.Value;
                    }

                    VTMLProcess(xmlNode.ChildNodes, clonedDic, callback);
                }
                else
                {
                    switch (xmlNode.NodeType)
                    {
                        case XmlNodeType.Element:
                            callback(xmlNode.OuterXml, null);
                            break;
                        case XmlNodeType.Text:
                            callback(xmlNode.InnerText, parentDic);
                            break;
                        default:
                            continue;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns one past the index of occurrence number Pos (counted from zero) of Contents; for
        /// example, target "xAyA" with Contents "A" and Pos 1 gives 3 + 1 = 4. The loop stops early
        /// once the search position reaches the end.
        /// </summary>
        private static int GetWordPos(string target, Param param)
        {
            int nSearchPos = 0, index;
            for (index = 0; index < param.Pos + 1; index++)
            {
                nSearchPos = target.IndexOf(param.Contents, nSearchPos);
                nSearchPos++;
                if (nSearchPos >= target.Length)
                {
                    break;
                }
            }
            return nSearchPos;
        }

        /// <summary>
        /// Parses the markup under a temporary root and rebuilds it so that every piece of text
        /// between // separators is wrapped in all of its enclosing tagged elements, then returns
        /// the non-empty pieces. When vpPos is given, each entry's Pos becomes the index of the
        /// piece holding that text.
        /// </summary>
        private static List<string> VTMLProcess(string strText, List<Param> vpPos)
        {
            try
            {
                const string strRoot = "dummyRoot";
                // The wrapper lets text with several top-level elements or bare text parse as one
                // document.
                string strParmName = "<" + strRoot + ">" + strText + "</" + strRoot + ">";

                var oMyDoc = new XmlDocument();
                oMyDoc.LoadXml(strParmName);

                XmlNodeList oXmlNodeList = oMyDoc.ChildNodes;

                string[] strSep={"//"};

                //文字列を分解する
                StringBuilder result = new StringBuilder(4096);
                // Each text node is split at //. Each non-empty piece is wrapped in opening tags
                // for the inherited elements, closed in reverse order from the stack, and // is
                // put back between pieces. For example, A//B inside <vtml_speed value="90">
                // becomes <vtml_speed value="90">A</vtml_speed>//<vtml_speed
                // value="90">B</vtml_speed>.
                VTMLProcess(oXmlNodeList, new Dictionary<string, Dictionary<string, string>>(), (text, parameters) =>
                {
                    string[] texts = text.Split(strSep, StringSplitOptions.None);
                    StringBuilder sb = new StringBuilder(1024);
                    foreach (string spt in texts)
                    {
                        if (!string.IsNullOrEmpty(spt))
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append("//");
                            }

                            Stack<string> closeTags = new Stack<string>();
                            if (parameters != null)
                            {
                                foreach (KeyValuePair<string, Dictionary<string, string>> pair in parameters)
                                {
                                    sb.Append("<" + pair.Key);
                                    foreach (KeyValuePair<string, string> paramPair in pair.Value)
                                    {
                                        sb.Append(string.Format(" {0}=\"{1}\"", paramPair.Key, paramPair.Value));
                                    }
                                    sb.Append(">");
                                    closeTags.Push(pair.Key);
                                }
                            }
                            sb.Append(spt);
                            foreach (var closeTag in closeTags)
                            {
                                sb.Append(string.Format("</{0}>", closeTag));
                            }
                        }
                        else
                        {
                            // An empty piece from consecutive separators writes // itself, so runs
                            // of separators survive in the output.
                            sb.Append("//");
                        }
                    }
                    // Output from successive nodes is joined with no separator, so the text splits
                    // only where the markup itself contains //.
                    result.Append(sb.ToString());
                });

                string tableText = result.ToString();
                if (vpPos != null)
                {
                    var posList = new List<Param>();
                    foreach(Param vp in vpPos)
                    {
                        // Locates each variable prompt's text in the rebuilt string, using its
                        // occurrence index to pick the right repeat.
                        var newpos = GetWordPos(tableText, vp);
                        posList.Add(new Param(vp.Key, vp.Contents, newpos));
                    }

                    // Collects the start index of every // in the rebuilt string, in ascending
                    // order.
                    var positionsOfChar = new List<int>();
                    int startPostion = 0;
                    while(startPostion >= 0)
                    {
                        startPostion = tableText.IndexOf("//", startPostion);
                        if(startPostion >= 0)
                        {
                            positionsOfChar.Add(startPostion);
                            startPostion++;
                            if(startPostion >= tableText.Length)
                            {
                                break;
                            }
                        }
                    }

                    // Because the separator indexes ascend, joinedPos ends as the last separator
                    // that starts before the text, and joinedPos + 1 is the count of such
                    // separators. For example, "Hello//World" with "World" gives position 8 and a
                    // separator at 5, so Pos becomes 1, the second segment.
                    var convList = new List<Param>();
                    foreach(Param vp in posList)
                    {
                        var joinedPos = -1;
                        foreach(var spos in positionsOfChar.Select((elm, index) => new { elm, index }))
                        {
                            if(vp.Pos > spos.elm)
                            {
                                joinedPos = spos.index;
                            }
                        }
                        convList.Add(new Param(vp.Key, vp.Contents, joinedPos+1));
                    }

                    // Entries are replaced inside the caller's list, which is how Relieve reads
                    // the new positions.
                    vpPos.Clear();
                    convList.ForEach(elm => vpPos.Add(elm));
                }

                // Empty strings from leading, trailing or doubled separators are dropped.
                return tableText.Split(strSep, StringSplitOptions.None).Where(value => !string.IsNullOrEmpty(value)).ToList();

            }
            catch (Exception)
            {
                // XMLのパースに実装しなかった場合はランタイムエラー発生する
                // その場合は、XMLの体をなしていないXML文字列のままであるので
                // 言語未定で返して、読み上げない
            }


            // Reached only when parsing or processing threw; vpPos stays as it was if the failure
            // came before it was rewritten.
            return new List<string>();
        }

        /// <summary>
        /// 逐次文言よりも大きい第Ｎ層を用いて調整したいため
        /// 音声演出で発生する文言(Speach)　： １層 ☆ここで第N層.N層数は文言に依存．具体的には<*/>の数
        ///　└　音声　	：　２層   ☆ここで第N+1層
        /// 逐次文言	：　３層
        /// └　音声　　：　４層
        /// このようにトータル３層構造になってしまうため、
        /// 第N層と第N+1層を参照して適切な値を割り当てる
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="language"></param>
        /// <param name="engines"></param>
        /// <returns></returns>
        private static string MultiVTMLValue(string strText, string language, List<Engine> engines)
        {
            // Scaling factors are the matching engine's values divided by 100, and they stay 1.0
            // when no engine matches.
            double dSpeed = 1.0;
            double dVolume = 1.0;
            double dPitch = 1.0;

            string strReturn = strText;
            const string strRoot = "dummyRoot";
            try
            {
                string strParmName =  "<" + strRoot + ">" + strText + "</" + strRoot + ">";

                // Take(1) means only the first engine whose IsoCode starts with the two-letter
                // language counts. An IsoCode shorter than two characters throws inside the try,
                // so the text is returned unchanged.
                engines.Where(engine => engine.Info.IsoCode.Substring(0, 2) == language).Take(1).ToList().ForEach(engine =>
                {
                    dSpeed = engine.Speed.Value / 100.0;
                    dVolume = engine.Volume.Value / 100.0;
                    dPitch = engine.Pitch.Value / 100.0;
                });

                var oMyDoc = new XmlDocument();
                oMyDoc.LoadXml(strParmName);

                // Each tag kind is scaled in its own pass; for example, an engine Speed of 120
                // gives a factor of 1.2, so <vtml_speed value="80"> becomes value="96".
                if (oMyDoc.HasChildNodes)
                {
                    MultiVTMLValueInChild(oMyDoc.ChildNodes, "vtml_speed", "value", dSpeed);
                    MultiVTMLValueInChild(oMyDoc.ChildNodes, "vtml_volume", "value", dVolume);
                    MultiVTMLValueInChild(oMyDoc.ChildNodes, "vtml_pitch", "value", dPitch);
                }
                // The rewritten markup is returned by serializing and stripping the wrapper tags;
                // even with factors of 1.0 the text is re-serialized and values are rounded.
                strReturn = oMyDoc.OuterXml;
                strReturn = strReturn.Replace("<" + strRoot + ">", "");
                strReturn = strReturn.Replace("</" + strRoot + ">", "");
                strReturn = strReturn.Trim();
            }
            catch (Exception )
            {
                // XMLのパースに実装しなかった場合はランタイムエラー発生する
                // その場合は、XMLの体をなしていないXML文字列のままであるので
                // 調整せずに返す
            }

            return strReturn;
        }
        /// <summary>
        /// Multiplies each matching tag's percentage by the factor inherited from enclosing tags
        /// and writes back the rounded percentage, so nested tags compound. Under factor 1.2, value
        /// 80 gives 96, and a value 50 tag inside it gives 0.96 × 0.5 = 0.48, written as 48.
        /// </summary>
        private static void MultiVTMLValueInChild(XmlNodeList xmlNodes, string strName, string strAttr, double dParentValue)
        {
            double dCurValue = 1.0;
            foreach (XmlNode xmlNode in xmlNodes)
            {
                // Only the node name is lowered before comparing, so strName must be passed in
                // lower case.
                if (xmlNode.Name.ToLower() == strName)
                {
                    XmlAttribute xmlAttr = xmlNode.Attributes.OfType<XmlAttribute>().Where(elm => elm.Name == strAttr).FirstOrDefault();
                    if (xmlAttr != null)
                    {
                        try
                        {
                            // 跨いだ時だけ.逐次タグ上げも組み込んでみる
                            dCurValue = dParentValue * double.Parse(xmlAttr.Value) / 100;
                            xmlAttr.Value = Math.Round(dCurValue * 100) + "";
                        }
                        catch { /* double.Parseで失敗した*/  }
                    }
                }
                else
                {
                    // Non-matching nodes pass the inherited factor unchanged to their children.
                    dCurValue = dParentValue;
                }

                if (xmlNode.HasChildNodes)
                {
                    MultiVTMLValueInChild(xmlNode.ChildNodes, strName, strAttr, dCurValue);
                }              
            }
        }
    }
}
