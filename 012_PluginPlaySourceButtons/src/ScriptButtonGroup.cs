/*
 * Holds a titled group of script keys, read from an element's title attribute and its script
 * children's key attributes, or built with only a title during JSON deserialization.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Plugin.PlaySource.Buttons
{
    public class ScriptButtonGroup
    {
        public string Title;
        public List<string> Keys = new List<string>();

        public ScriptButtonGroup(XElement nod)
        {
            Title = (string)nod.Attribute("title");
            foreach (var e in nod.Elements("script"))
            {
                Keys.Add((string)e.Attribute("key"));
            }
        }

        [Newtonsoft.Json.JsonConstructor]
        public ScriptButtonGroup(string title)
        {
            Title = title;
        }

        public List<string> GetKeys()
        {
            return Keys;
        }
    }
}
