/*
 * Loads voice settings from XML into per-language and per-speaker dictionaries. FromFile returns
 * an empty setting when the file is missing; otherwise it loads the document and passes its text
 * to FromXml. FromXml fills each language entry with user dictionary paths that point to existing
 * files, and each speaker entry with a talker, optional numeric tuning values and a language code.
 * A parse failure is swallowed, so the caller gets whatever was filled before the error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;

using IXTERIX.Common;

using IXTERIX.Extensions;

namespace Plugin.TextSpeech.VoiceText {
    internal class PerLangSetting {
        public Dictionary<string, string> UserDics = new Dictionary<string, string>();
    }
    internal class PerSpeakerSetting {
        public string Talker;
        public int? Speed;
        public int? Pitch;
        public int? Volume;
        public int? PauseSentence;
        public int? PauseComma;
        public string ISOCode;
    }
    internal class VoiceTextSetting {
        public static VoiceTextSetting FromFile(string filePath) {
            if(!File.Exists(filePath))
                return new VoiceTextSetting();
            return FromXml(XDocument.Load(filePath).ToString());
        }
        public Dictionary<string, PerLangSetting> PerLang = new Dictionary<string, PerLangSetting>();
        public Dictionary<string, PerSpeakerSetting> PerSpeaker = new Dictionary<string, PerSpeakerSetting>();
        public static VoiceTextSetting FromXml(string xml) {
            VoiceTextSetting rtn = new VoiceTextSetting();
            try {
                var doc = XElement.Parse(xml);

                var perLangEles = doc.XPathSelectElements("descendant::per-lang/lang[string(@isocode)]");
                foreach(var perLangEle in  perLangEles) {
                    var perLangSetting = new PerLangSetting();
                    var userDicEles = perLangEle.Elements("dic");
                    foreach(var userDicEle in userDicEles) {
                        string key = (string)userDicEle.Attribute("key");
                        string value = userDicEle.Value;
                        // Entries lacking a key or text are skipped; the text is resolved against
                        // the data folder.
                        if(!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value) ) {
                            var fullPath = SharedFunction.GetFullPathEx(Constz.Folder.Data, value);
                            // Paths to missing files are dropped, and a repeated key keeps the
                            // later path.
                            if(File.Exists(fullPath)) {
                                perLangSetting.UserDics[key] = fullPath;
                            }
                        }                      
                    }
                    // A repeated isocode replaces the earlier language entry.
                    rtn.PerLang[perLangEle.Attribute("isocode").Value] = perLangSetting;
                }
                var perSpeakerEles = doc.XPathSelectElements("descendant::per-speaker/speaker[string(@name)]");
                foreach(var perSpeakerEle in perSpeakerEles) {
                    var perSpeakerSetting = new PerSpeakerSetting();
                    // Casting an absent XElement to string yields null, so a missing talker or
                    // isocode stays null.
                    perSpeakerSetting.Talker = (string)perSpeakerEle.Element("talker");
                    perSpeakerSetting.Speed = perSpeakerEle.Element("speed").ToNullable<int>();
                    perSpeakerSetting.Pitch = perSpeakerEle.Element("pitch").ToNullable<int>();
                    perSpeakerSetting.Volume = perSpeakerEle.Element("volume").ToNullable<int>();
                    perSpeakerSetting.PauseSentence = perSpeakerEle.Element("pause-sentence").ToNullable<int>();
                    perSpeakerSetting.PauseComma = perSpeakerEle.Element("pause-comma").ToNullable<int>();
                    perSpeakerSetting.ISOCode = (string)perSpeakerEle.Element("isocode");

                    // A repeated speaker name replaces the earlier entry.
                    rtn.PerSpeaker[perSpeakerEle.Attribute("name").Value] = perSpeakerSetting;
                }
            } catch {
            }
            // After an exception this still holds every entry added before the failure.
            return rtn;
        }

    }
}
