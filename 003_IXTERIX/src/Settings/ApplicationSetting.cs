/*
 * Settings store whose XML document has an aim root, a common element with format SettingData, and
 * a settings element that holds the data. OnCreate builds a fresh document from the template, and
 * OnPrepareRootNode repairs an existing one. Saving and value changes add nothing here.
 */
namespace IXTERIX.Settings
{
	using System;
	using System.Xml.Linq;
	using System.Xml.XPath;

	using IXTERIX.Settings.Base;

	public class ApplicationSetting : SettingsBase
	{
		const string XML_TEMPLATE = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><{0}><common format=\"SettingData\" version=\"1.0.0\" /><settings /></{0}>";

		public ApplicationSetting(string configPath, bool create)
			: base(configPath, create)
		{
		}

		protected override void OnCreate(out XDocument doc)
		{
			doc = XDocument.Parse(string.Format(XML_TEMPLATE, "aim"));
		}

		/// <summary>
		/// Yields the settings element. A document lacking common, or whose common has another
		/// format, is replaced wholesale by the template, and isModified is set.
		/// </summary>
		protected override void OnPrepareRootNode(XDocument doc, out XElement dataRoot, out bool isModified)
		{
			isModified = false;
			var expr = "settings";

			dataRoot = doc.Root.XPathSelectElement(expr);
			if (dataRoot != null)
				return;

			var commonNode = doc.Root.XPathSelectElement("common");
			if (commonNode == null)
			{
				doc.ReplaceNodes(XElement.Parse(string.Format(XML_TEMPLATE, "aim")));
				isModified = true;
			}
			else
			{
				var formatValue = (string)commonNode.Attribute("format");
				if (formatValue != "SettingData")
				{
					doc.ReplaceNodes(XElement.Parse(string.Format(XML_TEMPLATE, "aim")));
					isModified = true;
				}
			}

			dataRoot = doc.Root.XPathSelectElement(expr);
			if (dataRoot != null)
				return;

			// Reached when common is valid but settings is absent; the element is appended while
			// isModified stays false.
			doc.Root.Add(XElement.Parse("<settings />"));
			dataRoot = doc.Root.XPathSelectElement(expr);
		}

		protected override void OnSave(XDocument doc)
		{
		}
        
		protected override void OnValueChanged(XElement elem)
		{
		}
	}
}
