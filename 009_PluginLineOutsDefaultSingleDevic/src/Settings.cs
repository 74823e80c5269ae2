/*
 * Loads this plugin's settings into static HistoryValue fields, once, through the static
 * constructor, from the config file for the executing assembly. Load reads each scalar through a
 * TimeStampSetting with a default and clamps several of them. It then fills three name-to-list
 * maps by parsing the same file as XML, once per map. When the file is missing or unreadable, Load
 * still runs against the fallback TimeStampSetting and the maps come back empty. Only Volume and
 * EnableFadeOut are registered with the SettingHelper, which answers the change queries and writes
 * values back in SaveSetting.
 */
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Settings;
using IXTERIX.Settings.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Reflection;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NAudio.Dsp;

namespace Plugin.LineOuts.DefaultSingleDevice
{
    internal class Settings
    {

        #region Custom Settings
        public static readonly HistoryValue<int> Sapmling = new HistoryValue<int>();
        public static readonly HistoryValue<int> SourceChannels = new HistoryValue<int>();
        public static readonly HistoryValue<int> OutputChannels = new HistoryValue<int>();
        public static readonly HistoryValue<NAudio.CoreAudioApi.AudioClientShareMode> ShareMode = new HistoryValue<NAudio.CoreAudioApi.AudioClientShareMode>();
        public static readonly HistoryValue<int> Latency = new HistoryValue<int>();
        public static readonly HistoryValue<double> FadeOutDuration = new HistoryValue<double>();
        public static readonly HistoryValue<bool> EnableFadeOut = new HistoryValue<bool>();
        public static readonly HistoryValue<int> ColdStartPlayWaitMilliSeconds = new HistoryValue<int>();
        public static readonly HistoryValue<double> DefaultInterLanguageWaitSeconds = new HistoryValue<double>();
        public static readonly HistoryValue<int> Volume = new HistoryValue<int>();
        public static readonly HistoryValue<int> StartPlayWaitMilliSecondsWithAdditionalTone = new HistoryValue<int>();
        public static readonly HistoryValue<int> FrequencyOfAdditionalTone = new HistoryValue<int>();
        public static readonly HistoryValue<double> PowerOfAdditionalTone = new HistoryValue<double>();
        public static readonly HistoryValue<int> ThresholdOfAdditionalTone = new HistoryValue<int>();
        /// <summary>
        /// Maps each named Sounds element to the texts of its Sound elements; Load leaves it
        /// uninitialized when the file yields no entries.
        /// </summary>
        public static readonly HistoryValue<Dictionary<string, List<string>>> SoundFiles = new HistoryValue<Dictionary<string, List<string>>>();
        /// <summary>
        /// PrePlay and PostPlay map each named Sounds element under the setting of that name to the
        /// texts of its Script elements.
        /// </summary>
        public static readonly HistoryValue<Dictionary<string, List<string>>> PrePlay = new HistoryValue<Dictionary<string, List<string>>>();
        public static readonly HistoryValue<Dictionary<string, List<string>>> PostPlay = new HistoryValue<Dictionary<string, List<string>>>();
        #endregion

        /// <summary>
        /// Holds the parameters registered at the end of Load and backs ExistChanged,
        /// ExistChangedFromInitial and SaveSetting.
        /// </summary>
        private static SettingHelper _helper = new SettingHelper();

        /// <summary>
        /// Field initializers, including _helper, run before this body, so Load can register
        /// parameters with the helper.
        /// </summary>
        static Settings()
        {
            Load();
        }

        /// <summary>
        /// Returns a TimeStampSetting for the config path. A missing file or any read failure is
        /// logged as a warning, and the method then returns one built with true as the second
        /// argument, so callers get an object rather than an exception from these checks.
        /// </summary>
        private static TimeStampSetting GetConfig()
        {
            string filePath = SettingsBase.GetConfigPath(Assembly.GetExecutingAssembly());

            try
            {
                if (!File.Exists(filePath))
                {
                    throw new FileException(LogLevel.Warning, 200100, string.Format("設定ファイル「{0}」がありません。ファイルを展開してください。既定値を使用する項目もありますが、一部の設定は使用できません。", Path.GetFileName(filePath)), filePath);
                }

                return new TimeStampSetting(filePath, false);
            }
            catch (BaseException e)
            {
                Log.WriteException(e);
            }
            catch (Exception e)
            {
                // Wraps the unexpected exception as the inner exception of a FileException with
                // code 200101, so the inner catch can log it.
                try
                {
                    throw new FileException(LogLevel.Warning, 200101, string.Format("設定ファイル「{0}」の読み込みに失敗しました。既定値を使用する項目もありますが、一部の設定が反映されません。", Path.GetFileName(filePath)), filePath, e);
                }
                catch (BaseException e2)
                {
                    Log.WriteException(e2);
                }
            }

            return new TimeStampSetting(filePath, true);
        }

        /// <summary>
        /// Returns the config file's root element, or null when the file is absent or cannot be
        /// loaded. Only a load failure is logged here; Load has already reported a missing file
        /// through GetConfig.
        /// </summary>
        private static XElement GetRoot()
        {

            string filePath = SettingsBase.GetConfigPath(Assembly.GetExecutingAssembly());

            try
            {
                if (File.Exists(filePath))
                {
                    // Reparsing the document's text yields the root as a standalone XElement.
                    return XElement.Parse(XDocument.Load(filePath).ToString());
                }
            }
            catch (Exception e)
            {
                try
                {
                    throw new FileException(LogLevel.Warning, 200101, string.Format("設定ファイル「{0}」の読み込みに失敗しました。既定値を使用する項目もありますが、一部の設定が反映されません。", Path.GetFileName(filePath)), filePath, e);
                }
                catch (BaseException e2)
                {
                    Log.WriteException(e2);
                }
            }
            return null;
        }

        /// <summary>
        /// Finds every setting element named SoundFiles at any depth and takes each Sounds
        /// descendant that has a name attribute. That name maps to the Sound texts in document
        /// order; unnamed Sounds are skipped and repeated names merge, so two Sounds named A with
        /// one Sound each give A -&gt; [first, second].
        /// </summary>
        private static Dictionary<string, List<string>> GetSoundFiles()
        {
            var re = new Dictionary<string, List<string>>();
            XElement root = GetRoot();
            if (root == null)
            {
                return re;
            }
            foreach (var sound in root
                 .Descendants("setting")
                 .Where(settings => settings.Attribute("name") != null)
                 .Where(settings => settings.Attribute("name").Value == "SoundFiles")
                 .SelectMany(settings => settings.Descendants("Sounds"), (settings, sounds) => new { settings, sounds })
                 .Select(sound => new { sound, name = sound.sounds.Attribute("name") })
                 .Where(sound => sound.name != null)
                 .SelectMany(x => x.sound.sounds.Descendants("Sound"), (x, sound) => new { name = x.name.Value, text = sound.Value }))
            {
                // Creates the list on the first sight of a name, so later Sounds with the same
                // name append to it.
                if (!re.ContainsKey(sound.name))
                {
                    re[sound.name] = new List<string>();
                }
                re[sound.name].Add(sound.text);
            }
            return re;
        }

        /// <summary>
        /// Same traversal as GetSoundFiles, but it selects the setting whose name equals place and
        /// collects Script elements; it returns an empty map, not null, when the file is absent or
        /// nothing matches.
        /// </summary>
        private static Dictionary<string, List<string>> GetScriptsWithSound(string place)
        {
            var re = new Dictionary<string, List<string>>();
            XElement root = GetRoot();
            if (root == null)
            {
                return re;
            }
            foreach (var sound in root
                 .Descendants("setting")
                 .Where(settings => settings.Attribute("name") != null)
                 .Where(settings => settings.Attribute("name").Value == place)
                 .SelectMany(settings => settings.Descendants("Sounds"), (settings, sounds) => new { settings, sounds })
                 .Select(sound => new { sound, name = sound.sounds.Attribute("name") })
                 .Where(sound => sound.name != null)
                 .SelectMany(x => x.sound.sounds.Descendants("Script"), (x, sound) => new { name = x.name.Value, text = sound.Value }))
            {
                if (!re.ContainsKey(sound.name))
                {
                    re[sound.name] = new List<string>();
                }
                re[sound.name].Add(sound.text);
            }
            return re;
        }

        /// <summary>
        /// GetConfig and GetRoot each open the file, so one call reads it four times: once for the
        /// scalars and once per map.
        /// </summary>
        public static void Load()
        {
            TimeStampSetting config = GetConfig();

            Sapmling.Initilize(
                config.GetValueOrDefault("Sapmling", 44100)
                );
            // Clamped to 1..2: a configured 6 becomes 2, and 0 or a negative value becomes 1.
            SourceChannels.Initilize(
                Math.Max(1,
                    Math.Min(config.GetValueOrDefault("SourceChannels", 1)
                    , 2))
                );
            OutputChannels.Initilize(
                 Math.Max(1,
                     Math.Min(config.GetValueOrDefault("OutputChannels", 2)
                     , 2))
                 );
            ShareMode.Initilize(
                config.GetValueOrDefault("ShareMode", NAudio.CoreAudioApi.AudioClientShareMode.Shared)
                );
            // Only a lower bound applies, so 0 or a negative value becomes 1; there is no upper
            // bound.
            Latency.Initilize(
                Math.Max(1,
                    config.GetValueOrDefault("Latency", 50)
                )
                );
            FadeOutDuration.Initilize(
                config.GetValueOrDefault("FadeOutDuration", 500.0d)
                );
            DefaultInterLanguageWaitSeconds.Initilize(
                config.GetValueOrDefault("DefaultInterLanguageWaitSeconds", 0.0d)
                );
            ColdStartPlayWaitMilliSeconds.Initilize(
                config.GetValueOrDefault("ColdStartPlayWaitMilliSeconds", 500)
                );
            EnableFadeOut.Initilize(
                config.GetValueOrDefault("EnableFadeOut", true)
                );

            // Clamped to 0..100: 150 becomes 100 and -5 becomes 0.
            Volume.Initilize(
                Math.Max(0,
                    Math.Min(config.GetValueOrDefault("Volume", 100)
                    , 100))
                );

            StartPlayWaitMilliSecondsWithAdditionalTone.Initilize(config.GetValueOrDefault("StartPlayWaitMilliSecondsWithAdditionalTone", 500));
            FrequencyOfAdditionalTone.Initilize(config.GetValueOrDefault("FrequencyOfAdditionalTone", 20000));
            // Configured as a percentage and stored as a fraction: 5 becomes 0.05, and the default
            // 0 stays 0.
            PowerOfAdditionalTone.Initilize(config.GetValueOrDefault("PowerOfAdditionalTone", 0.0d) / 100.0d);
            ThresholdOfAdditionalTone.Initilize(config.GetValueOrDefault("ThresholdOfAdditionalTone", 1));

            Dictionary<string, List<string>> soundFiles = GetSoundFiles();
            // An empty map leaves SoundFiles uninitialized instead of initializing it with no
            // entries.
            if (soundFiles.Count() > 0)
            {
                SoundFiles.Initilize(soundFiles);
            }

            // GetScriptsWithSound returns an empty map rather than null, so PrePlay and PostPlay
            // are always initialized, possibly with no entries.
            Dictionary<string, List<string>> prePlay = GetScriptsWithSound("PrePlay");
            if (prePlay != null)
            {
                PrePlay.Initilize(prePlay);
            }

            Dictionary<string, List<string>> postPlay = GetScriptsWithSound("PostPlay");
            if (postPlay != null)
            {
                PostPlay.Initilize(postPlay);
            }

            // These two are the only values this class hands to the helper for change tracking and
            // saving.
            _helper.RegisterParam("Volume", Volume);
            _helper.RegisterParam("EnableFadeOut", EnableFadeOut);
        }

        public static bool ExistChanged()
        {
            return _helper.ExistChanged();
        }

        public static bool ExistChangedFromInitial()
        {
            return _helper.ExistChangedFromInitial();
        }

        /// <summary>
        /// Passes the helper a fresh TimeStampSetting from GetConfig, so a missing or unreadable
        /// file yields the fallback object described there.
        /// </summary>
        public static void SaveSetting()
        {
            _helper.SaveSetting(GetConfig());
        }
    }
}
