/*
 * Tests for the core library, driving each part through real files or plain objects: logging to
 * daily and size-limited files, XML-backed settings, change-tracking values, the JSON builders,
 * the XML serializers, the script and message tree, language resolution, and the publish/subscribe
 * hub. Tests that write files create their own empty folder through TempDir and delete it at the
 * end, so parallel runs never share a file. Only two things are shared. The TimeStampSetting file
 * beside the test assembly is removed in a finally block. The static PubSubCenter is used under a
 * fresh Guid key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using IXTERIX.Exceptions;
using IXTERIX.Extensions;
using IXTERIX.Extensions.Xml;
using IXTERIX.JsonUtil;
using IXTERIX.Logs;
using IXTERIX.PubSub;
using IXTERIX.Scripting;
using IXTERIX.Settings;
using IXTERIX.Xml;
using Xunit;

namespace IXTERIX.Tests
{
    public class CoreTests
    {
        static string TempDir()
        {
            // The "N" format writes the Guid as 32 hex digits without dashes, so each call gives a
            // new folder name; the caller deletes the folder.
            var dir = Path.Combine(Path.GetTempPath(), "ix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void Log_dispatcher_writes_entries_at_or_above_its_level_and_rotates()
        {
            // today is the date part the daily listener is expected to put in its file name, in
            // the same "yyyyMMdd" format it is given below.
            string dir = TempDir(), today = DateTime.Today.ToString("yyyyMMdd");
            // Both pre-made logs match the daily listener's prefix, format and extension. With
            // KeepDays = 3, the test expects the 10-day-old one to be deleted and the 2-day-old
            // one to stay.
            string old = Path.Combine(dir, "t_" + DateTime.Today.AddDays(-10).ToString("yyyyMMdd") + ".log");
            string kept = Path.Combine(dir, "t_" + DateTime.Today.AddDays(-2).ToString("yyyyMMdd") + ".log");
            File.WriteAllText(old, ""); File.WriteAllText(kept, "");
            string cur = Path.Combine(dir, "c.log"), bak = Path.Combine(dir, "c.bak");
            // With the threshold at Warning, the test expects Warning, Error and Critical entries
            // to be written and Information entries to be dropped.
            using (var d = new LogDispatcher { LogOutputLevel = LogLevel.Warning })
            {
                // Exception details also go to err.log. With ErrorPrefix "E", the exception number
                // 7 is expected there as "E-0007", padded to four digits.
                d.AddListner(new LogFileDailyListener(dir, "t_", "yyyyMMdd", ".log", Path.Combine(dir, "err.log")) { KeepDays = 3, ErrorPrefix = "E" });
                // 0.0001 MB is about 105 bytes (0.0001 × 1,048,576), less than one entry line, so
                // the first flushed batch already exceeds the cyclic limit.
                d.AddListner(new LogFileCyclicListener(cur, bak, Path.Combine(dir, "err2.log")) { CyclicSizeMB = 0.0001f });
                d.WriteEntry("m", "warn1", LogLevel.Warning, null);
                d.WriteEntry("m", "info1", LogLevel.Information, null);
                // This overload takes no level, and the test expects its entry to be left out at
                // the Warning threshold.
                d.WriteEntry("m", "debug1", new Dictionary<string, string>());
                // The dictionary is expected to appear as "k=v" in its own tab-separated column
                // after the message.
                d.WriteEntry("m", "err1", LogLevel.Error, 0, new Dictionary<string, string> { { "k", "v" } });
                // Flushing here closes the first batch, so warn1 and err1 reach the cyclic file
                // before the later entries. That is what lets the backup and current files be told
                // apart afterwards.
                d.Flush();
                // A BaseException carries its own level. This Error one passes the threshold,
                // while the Information one below ("quiet") is expected to be dropped.
                d.WriteException(new BaseException(LogLevel.Error, 7, "boom", null));
                d.WriteException(new BaseException(LogLevel.Information, 8, "quiet", null));
                d.WriteEntry("m", "second", LogLevel.Critical, null);
            } // Dispose flushes what is still queued

            string daily = File.ReadAllText(Path.Combine(dir, "t_" + today + ".log"));
            Assert.Contains("\tWARNING\twarn1\t", daily);
            Assert.Contains("\tERROR\terr1\tk=v\t", daily);
            Assert.Contains("boom", daily);
            Assert.Contains("\tCRITICAL\tsecond\t", daily);
            Assert.DoesNotContain("info1", daily);
            Assert.DoesNotContain("debug1", daily);
            Assert.DoesNotContain("quiet", daily);
            Assert.Contains("Error Number: E-0007", File.ReadAllText(Path.Combine(dir, "err.log")));
            // Old files may be removed off the calling thread, so this polls for up to 5 seconds
            // instead of checking once.
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(old), 5000));
            Assert.True(File.Exists(kept));
            // the first batch outgrew the limit: it moved to the backup and the rest went to a new file
            Assert.Contains("warn1", File.ReadAllText(bak));
            // warn1 is expected only in the backup, which proves the oversize file was moved and
            // not copied.
            Assert.DoesNotContain("warn1", File.ReadAllText(cur));
            Assert.Contains("second", File.ReadAllText(cur));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Application_setting_saves_a_new_file_and_reads_values_back()
        {
            string dir = TempDir(), path = Path.Combine(dir, "a.setting");
            var when = new DateTime(2020, 1, 2, 3, 4, 5, 678);
            // Saving goes to a new file, and a second instance reads the values back from disk, so
            // the results do not come from the first object's memory.
            var s = new ApplicationSetting(path, false);
            s.SetValue("n", 5);
            s.SetValue("s", "text");
            // A null value is expected back as empty inner XML. A key that was never set gives
            // null, so the two cases stay apart.
            s.SetValue<int?>("none", null);
            // The time includes milliseconds, so the round trip also checks that the millisecond
            // part is kept.
            s.SetDateTime("when", when);
            // The empty string in the list checks that empty entries survive saving and are not
            // dropped.
            s.SetValue("list", new List<string> { "", "b" });
            s.SetValue("empty", new List<int>());
            s.SetValue("dic", new Dictionary<string, int> { { "a", 1 } });
            s.Save();

            var r = new ApplicationSetting(path, false);
            Assert.Equal("5", r.GetInnerXml("n"));
            Assert.Equal("text", r.GetInnerXml("s"));
            Assert.Equal("", r.GetInnerXml("none"));
            Assert.Null(r.GetInnerXml("missing"));
            Assert.Equal(when, r.GetDateTime("when"));
            // "text" is not a date, so the nullable getter is expected to return null rather than
            // throw.
            Assert.Null(r.GetNullableOfDateTime("s"));
            Assert.Equal(new[] { "", "b" }, r.GetList<string>("list"));
            Assert.Empty(r.GetList<int>("empty"));
            // A missing list key gives null, while a stored empty list gives an empty list.
            Assert.Null(r.GetList<int>("missing"));
            Assert.Equal(1, r.GetDictionary<string, int>("dic")["a"]);

            File.WriteAllText(path, "<aim><settings>"); // a broken file gives its own error to the caller's fallback
            // A file cut off mid-element makes the constructor throw the XmlException itself
            // instead of starting empty.
            Assert.Throws<System.Xml.XmlException>(() => new ApplicationSetting(path, false));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Time_stamp_setting_keeps_each_target_apart()
        {
            var asm = typeof(CoreTests).Assembly;
            // A setting built from an assembly is stored in a file named like the assembly with a
            // ".setting" extension, so the test can load and delete that file directly.
            string path = Path.ChangeExtension(asm.Location, ".setting");
            try
            {
                // Modifier is expected to be written as the "by" attribute of the target's setting
                // element.
                var a = new TimeStampSetting(asm, "t1", true) { Modifier = "me" };
                a.SetInnerXml("x", "1");
                a.Save();
                // A second target in the same file. Fresh instances then read each target's "x"
                // back, proving the two saves did not overwrite each other.
                var b = new TimeStampSetting(asm, "t2", false);
                b.SetInnerXml("x", "2");
                b.Save();
                Assert.Equal("1", new TimeStampSetting(asm, "t1", false).GetInnerXml("x"));
                Assert.Equal("2", new TimeStampSetting(asm, "t2", false).GetInnerXml("x"));
                var doc = XDocument.Load(path);
                // The shared "common" element is expected to carry a "date" attribute once the
                // file has been saved.
                Assert.NotNull((string)doc.Root.Element("common").Attribute("date"));
                Assert.Equal("me", (string)doc.Root.Elements("settings").First().Element("setting").Attribute("by"));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void History_value_tracks_changes_and_the_helper_saves_only_those()
        {
            // The test relies on two kinds of change. Changed compares with the last restore
            // point, and ChangedFromInitial compares with the constructor value.
            var n = new HistoryValue<int>(1);
            var list = new HistoryValue<List<string>>(new List<string> { "a" });
            var same = new HistoryValue<string>("s");
            Assert.False(n.Changed);
            n.Value = 2;
            Assert.True(n.Changed && n.ChangedFromInitial);
            // Meomry makes the current value 2 the new restore point. Changed becomes false, but
            // ChangedFromInitial stays true because 2 differs from 1.
            n.Meomry();
            Assert.False(n.Changed);
            Assert.True(n.ChangedFromInitial);
            n.Value = 3;
            // Restore goes back to the last restore point (2), not to the initial value (1).
            n.Restore();
            Assert.Equal(2, n.Value);
            list.Value.Add("b"); // the restore point is a copy
            list.Restore();
            // The list was changed in place, so "b" disappearing proves the restore point is a
            // separate copy and not the same list.
            Assert.Equal(new[] { "a" }, list.Value);

            string dir = TempDir();
            // Only n, which differs from its initial value, is expected to be written. same, which
            // was never changed, is left out, so its key reads back as null.
            var setting = new ApplicationSetting(Path.Combine(dir, "h.setting"), true);
            var helper = new SettingHelper();
            helper.RegisterParam("n", n);
            helper.RegisterParam("same", same);
            helper.SaveSetting(setting);
            Assert.Equal("2", setting.GetInnerXml("n"));
            Assert.Null(setting.GetInnerXml("same"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Json_builders_write_json()
        {
            var a = new Json.ArrayBuilder();
            a.Add(1);
            a.Add("q\"/<");
            a.AddNull();
            a.Add(true);
            var h = new Json.HashBuilder();
            h.Add("n", 2L);
            h.Add("s", (string)null);
            h.Add("a", a);
            // A null hash builder is written as an empty object {}, unlike a null string, which is
            // written as null.
            h.Add("h", (JsonUtil.Base.BaseHashBuilder)null);
            h.Add("e", new Json.ArrayBuilder());
            // Members and array items are separated by a comma and a space, and keys keep the
            // order they were added in.
            Assert.Equal("{\"n\":2, \"s\":null, \"a\":[1, \"q\\\"\\/\\u003c\", null, true], \"h\":{}, \"e\":[]}", h.ToString());
            // Adding a key a second time throws ArgumentException and does not replace the first
            // value.
            Assert.Throws<ArgumentException>(() => h.Add("n", 3));
        }

        [Fact]
        public void Xml_serializers_round_trip()
        {
            Assert.Equal(new[] { 1, 2 }, ListSerializer<int>.FromXml(new List<int> { 1, 2 }.ToXml()));
            Assert.Empty(ListSerializer<int>.FromXml(new List<int>().ToXml()));
            // The empty string checks that an empty list item is not lost in the XML.
            Assert.Equal(new[] { "", "x" }, ListSerializer<string>.FromXml(new List<string> { "", "x" }.ToXml()));
            var dic = DictionarySerializer<string, int>.FromXml(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }.ToXml());
            Assert.Equal(2, dic["b"]);
            Assert.Empty(DictionarySerializer<string, int>.FromXml(new Dictionary<string, int>().ToXml()));
            // The serializers differ on malformed input: the dictionary returns null, while the
            // list throws XmlException.
            Assert.Null(DictionarySerializer<string, int>.FromXml("<dictionary>"));
            Assert.Throws<System.Xml.XmlException>(() => ListSerializer<int>.FromXml("<list>"));
            Assert.Equal(new[] { 3, 4 }, Serializer.Deserialize<int[]>(Serializer.Serialize(new[] { 3, 4 })));
            string dir = TempDir(), file = Path.Combine(dir, "x.xml");
            Serializer.SerializeToFile(new List<string> { "f" }, file);
            Assert.Equal(new[] { "f" }, Serializer.DeserializeFromFile<List<string>>(file));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Message_tree_parses_and_language_resolves()
        {
            // The key is lowercased, the ".l.ja." segment gives the language, and with no talker
            // segment Talker is "*". The unknown attribute x is kept as a future parameter.
            var p = new Prompt(XElement.Parse("<prompt key='Greet.L.ja.' x='1'>hi</prompt>"));
            Assert.Equal("greet.l.ja.", p.Key);
            Assert.Equal("ja", p.Language);
            Assert.Equal("*", p.Talker);
            Assert.Equal("1", p.GetFutureParam("x"));
            Assert.True(p.HasMissingPrompt());
            Assert.Equal("en", new Prompt("arrival.l.en.f1.gate", null).Language);
            // A key without a language segment is not reported as having a missing prompt.
            Assert.False(new Prompt("ctrl.beep", null).HasMissingPrompt());
            var v = new VariablePrompt(XElement.Parse("<variable key='Num' hint='numeric' digit='9'>N</variable>"));
            Assert.Equal("num", v.Key);
            // The digit attribute given as 9 is not what Digit returns; the test expects "3".
            Assert.Equal("3", v.Digit);
            Assert.Equal("N", v.ToString());
            // The cases are split on '|' with spaces trimmed. "not   ja" is found only when
            // negated entries are asked for with true. "EN" matches "en", so case is ignored. A
            // bare "not" is kept as a plain case.
            var c = new Condition(XElement.Parse("<condition if='not   ja| EN |not'/>"));
            Assert.True(c.Cases.Contains("ja", true));
            Assert.False(c.Cases.Contains("ja"));
            Assert.True(c.Cases.Contains("en"));
            Assert.True(c.Cases.Contains("not"));
            var ls = new LanguageSet(XElement.Parse("<languageset lang='en' title='T' appsec='12'/>"));
            Assert.Equal(12, ls.ApproxSeconds);
            Assert.Equal("T", ls.Title);

            var r = Language.Resolver.Resolve("zh-Hant-TW");
            // Trailing subtags are dropped one at a time: zh-Hant-TW, then zh-Hant, then zh. The
            // separate fallback is zh-CN.
            Assert.Equal(new[] { "zh-Hant-TW", "zh-Hant", "zh" }, r.Resolved);
            Assert.Equal("zh-CN", r.FallBack);
            Assert.Null(Language.Resolver.Resolve("fr").FallBack);
            // "en-" ends in an empty subtag, so nothing is resolved.
            Assert.Empty(Language.Resolver.Resolve("en-").Resolved);
        }

        [Fact]
        public void Script_parses_filters_applies_variables_and_deep_copies()
        {
            var s = new Script(XElement.Parse(@"<script key='k' title='T' log='OFF' talker='m1'>
  <languageset lang='en'><prompt key='a.l.en.f2'>A</prompt></languageset>
  <languageset lang='ja'>
    <block><prompt key='b'>B</prompt><condition if='not en'><tts>t^^x</tts><silence millisec='-5'/></condition></block>
    <sentence><variable key='V1' hint='numeric2'/><variable key='V2' hint='time'/></sentence>
    <foo>bar</foo>
  </languageset></script>"));
            Assert.Equal("OFF", s.Log);
            Assert.Equal(new[] { "en", "ja" }, s.GetLanguages());
            // Of the two language sets, only the ja one is returned by the primary-language
            // filter.
            var ja = Assert.IsType<LanguageSet>(s.EnumFilterByPrimaryLanguage().Single());
            Assert.Equal("ja", ja.Language);
            var items = s.EnumDescendants().ToList();
            // The first prompt takes its talker from the "f2" segment of its key. The second has
            // none and inherits the script's talker attribute, m1.
            Assert.Equal(new[] { "f2", "m1" }, items.OfType<Prompt>().Select(x => x.Talker));
            Assert.Equal("ja", items.OfType<Prompt>().Last().Language);
            Assert.Equal(BlockType.Sentence, items.OfType<Block>().Last().Type);
            // The "^^" inside the tts text is removed, so "t^^x" becomes "tx". The negative
            // silence length is clamped to 0.
            Assert.Equal("tx", items.OfType<Tts>().Single().Text);
            Assert.Equal(0, items.OfType<Silence>().Single().Duration);
            // An element the parser does not know is kept as an Unknown node holding its text, not
            // discarded.
            Assert.Equal("bar", items.OfType<Unknown>().Single().ToString());

            // Variables are applied to a copy, so the original script keeps null RealText, as
            // checked below.
            var copy = s.DeepCopy();
            // The map goes from hint to (value, text) pairs. V1's hint "numeric2" draws from the
            // "numeric" list, and its first pair gives "one".
            var map = new Dictionary<string, List<KeyValuePair<string, string>>> {
                { "numeric", new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("1", "one"), new KeyValuePair<string, string>("2", "two") } },
                { "time", new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("10:00", "ten") } } };
            // src collects, under each lowercased variable key, the hint and value that were
            // chosen.
            var src = new Dictionary<string, KeyValuePair<string, string>>();
            Assert.True(copy.ApplyVariables(map, src));
            Assert.Equal("one", copy.EnumDescendants().OfType<VariablePrompt>().First().ToString());
            Assert.Equal(new KeyValuePair<string, string>("numeric", "1"), src["v1"]);
            Assert.Equal(new KeyValuePair<string, string>("time", "10:00"), src["v2"]);
            // Applying again to a fresh copy with the same src returns false, and v1's entry now
            // holds "2" instead of "1".
            Assert.False(s.DeepCopy().ApplyVariables(map, src)); // the last value is kept
            Assert.Equal("2", src["v1"].Value);
            Assert.Null(s.EnumDescendants().OfType<VariablePrompt>().First().RealText);
            Assert.True(copy.EnumDescendants().OfType<Condition>().Single().Cases.Contains("en", true));
        }

        /// <summary>
        /// Plays both roles: as a subscriber it records each value received, and as a source it
        /// hands out Value when asked.
        /// </summary>
        class Peer : ISubscriber<int>, IPublishSource<int>
        {
            public int Value;
            public readonly List<int> Got = new List<int>();
            public void Receive(string key, int value) { Got.Add(value); }
            public int GetValue(string key) { return Value; }
        }

        [Fact]
        public void Pub_sub_center_hands_values_between_sources_and_subscribers()
        {
            // The center is static and shared, so a fresh key keeps other tests' members out of
            // this channel.
            string key = Guid.NewGuid().ToString();
            Peer a = new Peer(), b = new Peer(), source = new Peer { Value = 5 };
            var pa = PubSubCenter.Join(key, (ISubscriber<int>)a);
            PubSubCenter.Join(key, (IPublishSource<int>)source);
            PubSubCenter.Join(key, (ISubscriber<int>)b);
            // a already has [5] from the source joining. b joined after the source, got its 5, and
            // then gets a's 7. The sender a does not receive its own 7.
            Assert.True(pa.Send(key, 7, a));
            Assert.Equal(new[] { 5 }, a.Got);
            Assert.Equal(new[] { 5, 7 }, b.Got);
            // A key nobody joined makes Send return false.
            Assert.False(pa.Send(Guid.NewGuid().ToString(), 1, a));
        }
    }
}
