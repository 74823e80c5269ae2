/*
 * Loads the plugin's configuration XML into one lazily created instance and answers time-wording
 * lookups from it. GetSettings creates and loads that instance on first use. GetTimeOption walks
 * language, target and condition elements and returns the first matching text. It returns null
 * when the file was missing or unreadable, or when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;

using IXTERIX.Settings;
using System.IO;
using System.Windows;

namespace Plugin.PromptConverter
{
    class Settings
    {
        #region field

        private XElement _elements;
        #endregion

        #region method
        #region SpecialFunc
        private static Settings _instance;
        public static Settings GetSettings()
        {
            if (_instance == null)
            {
                _instance = new Settings();
                _instance.Initialize();
            }
            return _instance;
        }
        #endregion

        #region UserFunc
        private void Initialize()
        {
            try
            {
                string configFilePath = IXTERIX.Settings.Base.SettingsBase.GetConfigPath(Assembly.GetExecutingAssembly());
                if (System.IO.File.Exists(configFilePath))
                {
                    // The document is loaded and then re-parsed from its string form; any failure
                    // is swallowed and leaves _elements null.
                    string configXml = XDocument.Load(configFilePath).ToString();
                    _elements = XElement.Parse(configXml);
                }
            }
            catch
            {
            }
        }


        public string GetTimeOption(
           string lang,
           string target,
           string condition,
           string particle)
        {
            if (_elements != null)
            {
                try
                {
                    // Each level is matched with Descendants, so the elements may sit at any depth
                    // below their parent, for example zh, then hour, then post.
                    IEnumerable<XElement> elements =
                        from langset in _elements.Descendants(lang)
                        from targetset in langset.Descendants(target)
                        from conditionset in targetset.Descendants(condition)
                        select conditionset;
                    
                    XElement element = null;
                    // With no particle requested, only conditions without a particle attribute
                    // qualify; otherwise the attribute must equal the given particle exactly.
                    if(string.IsNullOrEmpty(particle))
                    {
                        element = elements.FirstOrDefault(obj => (obj.Attribute("particle") == null));
                    }
                    else
                    {
                        // Elements lacking the attribute are skipped.
                        element = elements.FirstOrDefault(obj => ((string)obj.Attribute("particle") == particle));
                    }
                    if (element != null)
                    {
                        return element.Value;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        #endregion
        #endregion
    }
}
