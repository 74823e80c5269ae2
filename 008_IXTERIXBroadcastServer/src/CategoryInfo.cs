/*
 * Holds one category's key, display text, color, image key and sort order, built either from given
 * values or from an XML element's key, color, image and sort attributes plus its text.
 */
using System.Xml.Linq;

namespace IXTERIX.BroadcastServer
{
    using Color = System.Windows.Media.Color;
    using ColorConverter = IXTERIX.Wpf.ColorConverter;

    public struct CategoryInfo
    {
        public string Key;
        public string Text;
        public Color Color;
        public string ImageKey;
        public int SortOrder;

        /// <summary>
        /// A missing sort attribute makes the int cast throw; a missing key or image attribute
        /// leaves that field null.
        /// </summary>
        public CategoryInfo(XElement elem)
        {
            Key = (string)elem.Attribute("key");
            Text = elem.Value;
            Color = ColorConverter.ConvertFromString(((string)elem.Attribute("color")));
            ImageKey = ((string)elem.Attribute("image"));
            SortOrder = (int)elem.Attribute("sort");
        }

        public CategoryInfo(string key, string text, Color color, string imageKey, int sortOrder)
        {
            Key = key;
            Text = text;
            Color = color;
            ImageKey = imageKey;
            SortOrder = sortOrder;
        }
    }
}
