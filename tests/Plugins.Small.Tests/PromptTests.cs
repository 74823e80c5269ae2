/*
 * Tests PromptConverter, which turns variable prompts for times, numbers and words into
 * per-language prompt keys or TTS items. Tests PromptSelector, which matches a prompt key to the
 * best sound file in its folders, with fallbacks by language and talker. A last test loads both
 * from copied assemblies as the broadcaster does.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXTERIX.Broadcasting;
using IXTERIX.Plugin;
using IXTERIX.Plugin.HostTool;
using IXTERIX.Scripting;
using Xunit;
using DT = System.DateTime;

namespace Plugins.Small.Tests
{
    public class PromptTests
    {
        static VariablePrompt Var(string key, string hint, string lang, string paramKey = null)
        {
            // Every variable uses talker f1; the converter puts it into the generated keys.
            return new VariablePrompt(key, "", hint) { Language = lang, Talker = "f1", ParamKey = paramKey };
        }

        /// <summary>Converts and returns "key=text|key=text..." of the items made.</summary>
        static string Conv(Plugin.PromptConverter.PromptConverter c, VariablePrompt v, object arg)
        {
            // Asserts that conversion succeeds, then lists each produced item, prompts as key=text
            // and TTS items as "tts:" plus their Xml.
            Assert.True(c.Convert(v, arg));
            return string.Join("|", v.RealPrompts.Select(p => p is Prompt ? ((Prompt)p).Key + "=" + ((Prompt)p).Text : "tts:" + ((Tts)p).Xml));
        }

        [Fact]
        public void Converter_turns_a_time_into_datetime_prompts_per_language()
        {
            var c = new Plugin.PromptConverter.PromptConverter();
            c.Initialize();
            // 13:05 in 12-hour form gives pm, hour 1 and minute 5.
            Assert.Equal("sys.l.ja.f1.datetime.12hour.pm=午後|sys.l.ja.f1.datetime.hour.1=1時|sys.l.ja.f1.datetime.minute.5=5分",
                Conv(c, Var("time.12h", "time", "ja"), new DT(2024, 3, 5, 13, 5, 0)));
            // The suffix after the empty key segment selects the flight words, so 9:00 gives hour
            // 9 and a minute-0 key under "flight".
            var ja = Var("time..hatsu", "time", "ja");
            Assert.Equal("sys.l.ja.f1.datetime.hour.9=9時|flight.l.ja.f1.datetime.hun-hatsu.0=ちょうど発", Conv(c, ja, new DT(2024, 3, 5, 9, 0, 0)));
            // RealText joins the texts of the produced prompts.
            Assert.Equal("9時ちょうど発", ja.RealText);
            // Midnight in 12-hour English is hour 12, minute 00, AM.
            Assert.Equal("sys.l.en.f1.datetime.hour.12=12:|sys.l.en.f1.datetime.minute.0=00 |sys.l.en.f1.datetime.12hour.am=AM ",
                Conv(c, Var("time.12h", "time", "en"), new DT(2024, 3, 5, 0, 0, 0)));
            // 14:00 in 24-hour English reads hour 14 plus the "hundred" word for 00.
            Assert.Equal("sys.l.en.f1.datetime.hour.14=14:|sys.l.en.f1.datetime.24hour.hundred=00 ",
                Conv(c, Var("time", "time", "en"), new DT(2024, 3, 5, 14, 0, 0)));
            // zh reads its words from the shipped Plugin.PromptConverter.setting
            Assert.Equal("sys.l.zh.f1.datetime.hour.8=8点|sys.l.zh.f1.datetime.minute.c.0=整", Conv(c, Var("time", "time", "zh"), new DT(2024, 3, 5, 8, 0, 0)));
            // At 8:30 zh uses its own minute-30 word instead of a number.
            Assert.Equal("sys.l.zh.f1.datetime.hour.8=8点|sys.l.zh.f1.datetime.minute.c.30=半", Conv(c, Var("time", "time", "zh"), new DT(2024, 3, 5, 8, 30, 0)));
            Assert.Equal("sys.l.ko.f1.datetime.hour.9=9시 |sys.l.ko.f1.datetime.bun.0= 정각 ", Conv(c, Var("time", "time", "ko"), new DT(2024, 3, 5, 9, 0, 0)));
            // no DateTime, or a language without a time form: left unconverted
            Assert.False(c.Convert(Var("time", "time", "ja"), "9:00"));
            Assert.False(c.Convert(Var("time", "time", "fr"), new DT(2024, 3, 5, 9, 0, 0)));
        }

        [Fact]
        public void Converter_makes_numbers_and_plain_text_tts_and_dictionary_words_prompts()
        {
            var c = new Plugin.PromptConverter.PromptConverter();
            c.Initialize();
            var flat = Var("no", "numeric", "ja");
            // Flat with three digits pads 7 to 007 and speaks it as one TTS item.
            flat.Flat = "true"; flat.Digit = "3";
            Assert.Equal("tts:^^007", Conv(c, flat, 7));
            Assert.Equal("007", flat.RealText);
            // Without Flat, the number becomes a VTML substitution carrying a spoken alias.
            Assert.Equal("tts:<vtml_sub alias=\"百十\">110</vtml_sub>", Conv(c, Var("no", "numeric", "ja"), "110"));
            // the shipped DataShared/Dictionary.xml has "gate" with a promptkey
            var word = Var("gate", "text", "en", "gate");
            // A dictionary word becomes a prompt whose key has "*" as its talker, in the requested
            // language.
            Assert.Equal("sys.l.en.*.word.gate=gate", Conv(c, word, "gate"));
            Assert.Equal("en", word.RealPrompts[0].Language);
            // A word not in the dictionary is spoken as plain TTS text.
            Assert.Equal("tts:JL123", Conv(c, Var("flight", "text", "en", "JL123"), "JL123"));
            // Without a hint nothing is converted.
            Assert.False(c.Convert(Var("x", null, "ja"), "a"));
        }

        static string SoundFolders()
        {
            // Builds two sound folders of empty files: sound and non-sound extensions, ja and
            // ja-JP names, and an "arrival" key with no real language block.
            var root = Path.Combine(Path.GetTempPath(), "psel-" + System.Guid.NewGuid().ToString("N"));
            // dotted names are the keys a Windows folder tree sys\l\ja\f1\... gives
            foreach (var f in new[] { "a/sys.l.ja.f1.word.gate.wav", "a/sys.l.ja.m1.word.gate.mp3", "a/sys.l.en.f1.word.gate.oga",
                                      "a/sys.l.ja-JP.f1.chime.ogg", "a/chime2.wav", "a/readme.txt", "a/arrival.l.en.f1.gate.wav", "b/sys.l.ja.m2.word.gate.spx" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, f)));
                File.WriteAllText(Path.Combine(root, f), "");
            }
            return root;
        }

        [Fact]
        public void Selector_picks_the_best_scored_file_falls_back_by_language_or_gives_null()
        {
            var root = SoundFolders();
            var s = new Plugin.PromptSelector.PromptSelector();
            s.Initialize(new[] { Path.Combine(root, "a"), Path.Combine(root, "b") });
            // An exact file wins.
            Assert.Equal("sys.l.ja.m1.word.gate", s.Select("sys.l.ja.m1.word.gate", "ja", "m1"));
            // talker m3: m1 and m2 share the prefix "m" and tie, the key order decides
            Assert.Equal("sys.l.ja.m1.word.gate", s.Select("sys.l.ja.m3.word.gate", "ja", "m3"));
            // m2 exists only in folder b, so the second folder is searched too.
            Assert.Equal("sys.l.ja.m2.word.gate", s.Select("sys.l.ja.m2.word.gate", "ja", "m2"));
            // en-GB has no file and falls back to en.
            Assert.Equal("sys.l.en.f1.word.gate", s.Select("sys.l.en-GB.f1.word.gate", "en-GB", "f1"));
            // A ja key may pick the ja-JP file.
            Assert.Equal("sys.l.ja-JP.f1.chime", s.Select("sys.l.ja.f1.chime", "ja", "f1"));
            // Matching ignores case, and a key with no language block needs no language.
            Assert.Equal("chime2", s.Select("CHIME2", "ja", ""));
            // No file in ko or a related language gives null.
            Assert.Null(s.Select("sys.l.ko.f1.word.gate", "ko", "f1"));
            // "l" ending a word is no language block
            Assert.Null(s.Select("arrival.l.ko.f1.gate", "ko", "f1"));
            // The chime exists only for ja-JP, so en does not fall back to it.
            Assert.Null(s.Select("sys.l.en.f1.chime", "en", "f1"));
            // A .txt file is not a sound.
            Assert.Null(s.Select("readme", "ja", ""));
            Assert.Null(s.Select("", "ja", ""));
            Directory.Delete(root, true);
        }

        [Fact]
        public void Server_finds_both_plugins_and_registers_their_converter_and_selector()
        {
            var root = SoundFolders();
            var plugins = Path.Combine(root, "Plugins");
            foreach (var t in new[] { typeof(Plugin.PromptConverter.PromptConverter), typeof(Plugin.PromptSelector.PromptSelector) })
            {
                // Each plug-in assembly goes into its own subfolder named after its type, as under
                // a real Plugins folder.
                var dir = Directory.CreateDirectory(Path.Combine(plugins, t.Name)).FullName;
                File.Copy(t.Assembly.Location, Path.Combine(dir, Path.GetFileName(t.Assembly.Location)));
            }
            var convs = new List<IPromptConverter>();
            var slcs = new List<IPromptSelector>();
            // as Broadcaster.LoadPlugins: find, create, register, initialize
            var infos = PluginInfo<IBroadcastPlugin>.FindPlugins(plugins);
            // Both plug-in classes are found, compared in sorted order.
            Assert.Equal(new[] { "Plugin.PromptConverter.Broadcast.BroadcastPlugin", "Plugin.PromptSelector.BroadcastPlugin" },
                infos.Select(i => i.ClassName).OrderBy(n => n));
            foreach (var info in infos)
            {
                // Each instance registers into whichever lists its support interfaces allow, then
                // is initialized.
                var plugin = info.CreateInstance();
                (plugin as IPromptSelectorSupport)?.RegisterRequest(slcs);
                (plugin as IPromptConverterSupport)?.RegisterRequest(convs);
                plugin.Initialize();
                Assert.True(plugin.IsInitialized);
            }
            Assert.Single(convs);
            Assert.Single(slcs);
            // The converter and selector are initialized on their own after their plug-ins, the
            // selector with folder a only.
            convs[0].Initialize();
            slcs[0].Initialize(new[] { Path.Combine(root, "a") });
            Assert.Equal("sys.l.ja.f1.word.gate", slcs[0].Select("sys.l.ja.f1.word.gate", "ja", "f1"));
            var v = Var("time", "time", "ja");
            Assert.True(convs[0].Convert(v, new DT(2024, 3, 5, 9, 30, 0)));
            // 9:30 in ja gives hour and minute texts joined as the real text.
            Assert.Equal("9時30分", v.RealText);
        }
    }
}
