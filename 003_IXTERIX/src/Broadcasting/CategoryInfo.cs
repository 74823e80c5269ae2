/*
 * Holds one display category (key, text, color, image key and sort order), built either from an
 * XML element or from explicit values. Instances order by SortOrder and then by Key, so a sorted
 * list follows the configured order.
 */
using System;
using System.Windows.Media;
using System.Xml.Linq;
using IXTERIX.Extensions;

namespace IXTERIX.Broadcasting
{
	public class CategoryInfo : IComparable<CategoryInfo>
	{
		public string Key;
		public string Text;
		public Color Color;
		public string ImageKey;
		public int SortOrder;

		public CategoryInfo(XElement elem)
		{
			if (elem == null)
			{
				// A null element leaves every field at its default: null strings, the default
				// Color and SortOrder 0.
				return;
			}

			this.Key = (string) elem.Attribute("key");
			this.Text = elem.Value;
			this.Color = Wpf.ColorConverter.ConvertFromString((string) elem.Attribute("color"));
			this.ImageKey = (string) elem.Attribute("image");
			// A missing or empty sort attribute becomes int.MaxValue, so such categories sort
			// after all numbered ones.
			this.SortOrder = ((int?)elem.Attribute("sort") ?? int.MaxValue);
		}

		public CategoryInfo(string key, string text, Color color, string imageKey, int sortOrder)
		{
			this.Key = key;
			this.Text = text;
			this.Color = color;
			this.ImageKey = imageKey;
			this.SortOrder = sortOrder;
		}

		public int CompareTo(CategoryInfo other)
		{
			if (other == null)
			{
				// Returning -1 places this instance before null, so nulls end up last when
				// sorting.
				return -1;
			}

			int ret = this.SortOrder.CompareTo(other.SortOrder);
			// Equal SortOrder values fall back to comparing Key with string.Compare; for example
			// two categories with sort 5 order as "a" before "b".
			return ret == 0 ? string.Compare(this.Key, other.Key) : ret;
		}
	}
}
