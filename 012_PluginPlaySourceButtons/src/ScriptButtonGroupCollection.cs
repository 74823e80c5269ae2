/*
 * Loads button groups from a script XML file and publishes the script keys they contain. Load
 * reads the file as UTF-8 text and hands it to LoadXml, which rebuilds the list from the titled
 * group elements, gathers each group's keys into _keys and joins the "script_title" topic with
 * this collection as the source. GetValue then serves those keys to subscribers. The list can also
 * be written to and read from JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using IXTERIX.PubSub;

namespace Plugin.PlaySource.Buttons
{
    /// <summary>
    /// スクリプトファイル内のグループボタンを保持するリスト
    /// </summary>
    public class ScriptButtonGroupCollection : List<ScriptButtonGroup>, IPublishSource<string[]>
    {
        /// <summary>
        /// グループボタン内の（スクリプト識別のための）キーの収集先
        /// </summary>
        private List<string> _keys = new List<string>();
        /// <summary>
        /// 使用するスクリプトファイルを読み込む
        /// </summary>
        /// <param name="filePath"></param>
        public void Load(string filePath)
        {
            LoadXml(IXTERIX.Common.SharedFunction.ReadAllText(filePath, System.Text.Encoding.UTF8));
        }

        /// <summary>
        /// スクリプトファイルをXMLから読み込む
        /// </summary>
        /// <param name="xml"></param>
        public void LoadXml(string xml)
        {
            // Clears the groups and the collected keys, so a second load replaces the keys of
            // the first.
            Clear();
            _keys.Clear();
            // string(@title) is false for an empty or missing title, so group elements at any
            // depth are kept only when titled; for example, <group title="A"> is loaded and
            // <group> is skipped.
            foreach (var element in System.Xml.Linq.XElement.Parse(xml).XPathSelectElements("descendant::group[string(@title)]"))
            {
                ScriptButtonGroup g = new ScriptButtonGroup(element);
                // Keys are appended in group order and duplicates are kept, so the published array
                // may repeat a key.
                g.GetKeys().ForEach(key => { _keys.Add(key); });
                Add(g);
            }
            // Join runs after every load, including reloads.
            PubSubCenter.Join("script_title", this);
        }

        public string ToJson()
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            return JsonConvert.SerializeObject(this, settings);
        }
        /// <summary>
        /// JSONからの読み込み
        /// </summary>
        /// <param name="s">JSON文字列</param>
        /// <returns>対応するグループのコレクション</returns>
        public static ScriptButtonGroupCollection FromJson(string s)
        {
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None
            };
            // With TypeNameHandling.None, $type hints in the input are not used to choose types.
            // The result is filled through the list itself and never through LoadXml, so its _keys
            // stays empty and GetValue on it returns an empty array.
            return JsonConvert.DeserializeObject<ScriptButtonGroupCollection>(s, settings);
        }

        /// <summary>
        /// キー参照配列。ボタンに設定されているコマンドに対応する。
        /// </summary>
        /// <param name="key">参照文字列</param>
        /// <returns>参照値</returns>
        public string[] GetValue(string key)
        {
            // The key argument is ignored; each call returns a new array holding all collected
            // keys.
            return _keys.ToArray();
        }
    }
}
