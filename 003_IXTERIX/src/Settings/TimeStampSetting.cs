/*
 * Settings store like the plain application one, but it can bind to a settings element with a
 * given target attribute, so one file can hold one such element per target, and it records times.
 * Saving writes the local time into the date attribute of common. Each changed element gets
 * modified and by attributes from the current time and Modifier. OnPrepareRootNode finds or
 * rebuilds the targeted settings element, choosing the template by whether a target is set.
 */
namespace IXTERIX.Settings
{
	using System;
	using System.Reflection;
	using System.Xml.Linq;
	using System.Xml.XPath;

	using IXTERIX.Settings.Base;

	public class TimeStampSetting : SettingsBase
	{
		const string XML_TEMPLATE = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><{0}><common format=\"SettingData\" version=\"1.0.0\" /><settings /></{0}>";
		const string XML_TEMPLATE_WITH_TARGET = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><{0}><common format=\"SettingData\" version=\"1.0.0\" /><settings target=\"{1}\" /></{0}>";

		string _target;

		public TimeStampSetting(Assembly executingAssembly, bool create)
			: base(GetConfigPath(executingAssembly), create)
		{ 
		}

		public TimeStampSetting(Assembly executingAssembly, string target, bool create)
			: base(GetConfigPath(executingAssembly), create)
		{
			// The base constructor runs before this body, so _target is still null there. Load is
			// called after _target is assigned so that OnCreate and OnPrepareRootNode build the
			// target-aware element.
			_target = target;
			Load(create);
		}

		public TimeStampSetting(string configPath, bool create)
			: base(configPath, create)
		{
		}

		public string Modifier
		{
			get; set;
		}

		public string Target
		{
			get
			{
				return _target;
			}
		}

		protected override void OnCreate(out XDocument doc)
		{
			doc = XDocument.Parse(
				string.Format(_target == null ? XML_TEMPLATE : XML_TEMPLATE_WITH_TARGET
					, "aim"
					, _target));
		}

		protected override void OnSave(XDocument doc)
		{
			var commonNode = doc.Root.XPathSelectElement("common");
			// ISO-8601 style local timestamp with six fractional digits and the UTC offset.
			commonNode.SetAttributeValue("date", DateTime.Now.ToString("yyyy-MM-dd\\THH:mm:ss.ffffffzzz"));
		}

		protected override void OnValueChanged(XElement elem)
		{
			elem.SetAttributeValue("modified", DateTime.Now.ToString("yyyy-MM-dd\\THH:mm:ss.ffffffzzz"));
			// A null Modifier removes the by attribute rather than writing an empty one.
			elem.SetAttributeValue("by", Modifier);
		}

		protected override void OnPrepareRootNode(XDocument doc, out XElement dataRoot, out bool isModified)
		{

			isModified = false;
			// With a target set, only a settings element whose target attribute equals it matches:
			// target A gives settings[@target="A"].
			var expr = _target == null ? "settings" : $"settings[@target=\"{_target}\"]";

			dataRoot = doc.Root.XPathSelectElement(expr);
			if (dataRoot != null)
				return;

			var commonNode = doc.Root.XPathSelectElement("common");
			if(commonNode == null)
			{
				doc.ReplaceNodes(XElement.Parse(
					string.Format(_target == null ? XML_TEMPLATE : XML_TEMPLATE_WITH_TARGET
						, "aim"
						, _target)));
				isModified = true;
			}
			else
			{
				var formatValue = (string)commonNode.Attribute("format");
				if(formatValue != "SettingData")
				{
					doc.ReplaceNodes(XElement.Parse(
						string.Format(_target == null ? XML_TEMPLATE : XML_TEMPLATE_WITH_TARGET
							, "aim"
							, _target)));
					isModified = true;
				}
			}

			dataRoot = doc.Root.XPathSelectElement(expr);
			if (dataRoot != null)
				return;

			if (_target == null)
				doc.Root.Add(XElement.Parse("<settings />"));
			else
				doc.Root.Add(XElement.Parse(string.Format("<settings target=\"{0}\" />", _target)));

			dataRoot = doc.Root.XPathSelectElement(expr);
		}
	}
}
