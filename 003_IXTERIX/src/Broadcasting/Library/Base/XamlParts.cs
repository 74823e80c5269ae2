/*
 * Caches XAML fragments by key and turns them into WPF elements. Fragments come from image
 * elements with format="xaml" in an XML document, or through Add. CreateInstance wraps a cached
 * fragment in a Viewbox that declares the WPF namespaces, then parses it with XamlReader.
 * CreateInstanceByXaml does the same for a raw string. A failed parse yields null, and
 * CreateInstanceOrDefault replaces null with an empty placeholder. LoadXml and Add lock the
 * dictionary, while ContainsKey and CreateInstance read it without locking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Linq;
using System.Xml.XPath;
using IXTERIX.Extensions;

namespace IXTERIX.Broadcasting.Library.Base
{
    public class XamlParts
    {
        /// <summary>
        /// Maps a key to the fragment markup without the Viewbox wrapper.
        /// </summary>
        private Dictionary<string, string> _dic = new Dictionary<string, string>();

		public void Load(string file)
		{
			// A missing file is ignored, and the file is read as UTF-8.
			if (File.Exists(file))
			{
				this.LoadXml(File.ReadAllText(file, Encoding.UTF8));
			}
		}

	    public void LoadXml(string xml)
	    {
		    if (string.IsNullOrEmpty(xml))
		    {
			    return;
		    }

		    XElement doc = XElement.Parse(xml);
		    // Selects every descendant image element whose key attribute is non-empty and whose
		    // format is exactly "xaml".
		    IEnumerable<XElement> query = doc.XPathSelectElements("descendant::image[string(@key)][@format=\"xaml\"]");

		    lock (_dic)
		    {
			    foreach (XElement elem in query)
			    {
				    // A later element with the same key overwrites an earlier one.
				    this._dic[(string) elem.Attribute("key")] = elem.ReadInnerXml();
			    }
		    }
	    }

	    public bool ContainsKey(string key)
        {
            return this._dic.ContainsKey(key);
        }

        public FrameworkElement CreateInstanceOrDefault(string key)
        {
            FrameworkElement ret = this.CreateInstance(key);
            if (ret != null)
            {
                return ret;
            }

            // The empty 100x100 canvas stretched uniformly means this method returns an element
            // even for unknown keys or bad XAML.
            return new Viewbox()
            {
                Stretch = System.Windows.Media.Stretch.Uniform,
                Child = new Canvas() { Width = 100, Height = 100 },
            };
        }

        public FrameworkElement CreateInstance(string primaryKey, string secondaryKey)
        {
            FrameworkElement ret = this.CreateInstance(primaryKey);
            if (ret == null)
            {
                // The secondary key is tried only when the primary gives null, whether it was
                // missing or failed to parse.
                ret = this.CreateInstance(secondaryKey);
            }
            return ret;
        }

        public FrameworkElement CreateInstance(string key)
        {
            // Null, empty or uncached keys return null without any parsing.
            if (key != null && key.Length > 0 && this._dic.ContainsKey(key))
            {
                try
                {
                    StringBuilder builder = new StringBuilder();
                    // The wrapper declares the default and x namespaces, so stored fragments need
                    // no xmlns of their own.
                    builder.Append("<Viewbox ");
                    builder.Append("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" ");
                    builder.Append("xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">");
                    builder.Append(this._dic[key]);
                    builder.Append("</Viewbox>");

                    // Any exception from parsing or from the cast is swallowed, and null is
                    // returned.
                    return (FrameworkElement)XamlReader.Parse(builder.ToString());
                }
                catch { }
            }
            return null;
        }

       
        public FrameworkElement CreateInstanceByXaml(string xaml)
        {
            if ((string.IsNullOrEmpty(xaml)))
            {
                return null;
            }
            // WPF elements belong to the thread that creates them, so a call from another thread
            // re-runs itself synchronously on the application dispatcher and returns that result.
            if(!Application.Current.CheckAccess())
            {
                FrameworkElement ret = null;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ret = CreateInstanceByXaml(xaml);
                });
                return ret;
            }
            try
            {

                StringBuilder builder = new StringBuilder();
                builder.Append("<Viewbox ");
                builder.Append("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" ");
                builder.Append("xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">");
                builder.Append(xaml);
                builder.Append("</Viewbox>");

                return (FrameworkElement)XamlReader.Parse(builder.ToString());
            }
            catch { }

            return null;
        }
       

		public void Add(string key, string xml, int nodeCount)
	    {
			lock (_dic)
			{
				// A nodeCount of 0 stores nothing. A count of 1 stores the markup as is. Larger
				// counts wrap it in a Grid, because Viewbox takes a single child.
				if (nodeCount == 0)
				{
				}
				else if (nodeCount == 1)
				{
					_dic[key] = xml;
				}
				else
				{
					_dic[key] = "<Grid>" + xml + "</Grid>";
				}
			}
	    }
	}
}
