/*
 * Tests the VoiceText speech plug-in. They cover its registration and an operator with no
 * installed engine. ScriptReleaver tests turn prompts without a recording into Tts items that
 * carry VTML, leaving languages no engine speaks unchanged. A last test filters and sorts
 * EngineInfoCollection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IXTERIX.Broadcasting;
using IXTERIX.Broadcasting.Proxies;
using IXTERIX.Scripting;
using Plugin.TextSpeech.VoiceText;
using Xunit;

namespace Plugins.LineOutTts.Tests
{
    public class VoiceTextTests
    {
        [Fact]
        public void ServerGetsOneEngineListAndOneReleaverFromTheVoiceTextPlugin()
        {
            var plugin = new BroadcastPlugin();
            var engines = new List<ITextSpeech>();
            var releavers = new List<IScriptReleaver>();
            ((ITextSpeechSupport)plugin).RegisterRequest(engines);
            ((IScriptReleaverSupport)plugin).RegisterRequest(releavers);
            // One engine list, named "VoiceText", and one releaver are registered.
            Assert.Equal("VoiceText", Assert.IsType<TtsOperator>(Assert.Single(engines)).Name);
            Assert.IsType<ScriptReleaver>(Assert.Single(releavers));
        }

        [Fact]
        public void WithoutAVoiceTextInstallTheOperatorLoadsNoEngineAndSpeaksNothing()
        {
            // Without an installed engine, Initialize leaves the operator uninitialized and empty,
            // and every speech request is declined.
            var op = new TtsOperator();
            op.Initialize();
            Assert.False(op.IsInitialized);
            Assert.Empty(op.Engines);
            Assert.Equal(0, op.CanSpeak("ja", null));
            Assert.False(op.Speak("ja", null, "テスト", "x.wav", null));
        }

        private static LanguageSet Releave(string lang, string body, out bool relieved)
        {
            // Builds a one-languageset script with talker f1 for the given language.
            var script = new Script(XElement.Parse("<script><languageset lang='" + lang + "' talker='f1'>" + body + "</languageset></script>"));
            // Only prompts whose key starts with "rec" get a resolved key, so they count as
            // recorded and the rest are left to speech.
            script.EnumDescendants().OfType<Prompt>().Where(p => p.Key.StartsWith("rec")).ToList().ForEach(p => p.ResolvedKey = p.Key);
            // Variables get their text as the real text, standing in for the converter.
            script.EnumDescendants().OfType<VariablePrompt>().ToList().ForEach(v => v.RealText = v.Text);
            var releaver = new ScriptReleaver(new List<Engine>());
            // The host proxy claims the "VoiceText" engine can speak only ja.
            releaver.Release(new ScriptReleaverHostProxy((string l, string t, out string name) => { name = "VoiceText"; return l == "ja"; }));
            var langset = script.SubItems.OfType<LanguageSet>().Single();
            // Relieve reports whether the languageset was changed.
            relieved = releaver.Relieve(langset);
            return langset;
        }

        [Fact]
        public void PromptsWithoutRecordingBecomeTtsItemsWithTheirVtml()
        {
            bool relieved;
            // Escaped VTML in a prompt, a 300 ms silence, and a block whose prompt ends in "//"
            // next to a variable.
            var langset = Releave("ja",
                "<prompt key='rec.a'>録音</prompt><prompt key='p.b'>&lt;vtml_speed value=\"80\"&gt;一&lt;/vtml_speed&gt;</prompt><silence millisec='300'/>" +
                "<block><prompt key='p.c'>二//</prompt><variable key='v' hint='numeric'>三</variable></block>", out relieved);

            Assert.True(relieved);
            var items = langset.SubItems;
            // The recorded prompt stays a Prompt.
            Assert.Equal("rec.a", Assert.IsType<Prompt>(items[0]).ResolvedKey);
            // The escaped text becomes real VTML in Xml.
            Assert.Equal("<vtml_speed value=\"80\">一</vtml_speed>", Assert.IsType<Tts>(items[1]).Xml);
            // A silence becomes a VTML pause of the same length.
            Assert.Equal("<vtml_pause time=\"300\" />", Assert.IsType<Tts>(items[2]).Xml);
            // The block is flattened into two items; the trailing "//" produces no empty item.
            Assert.Equal(new[] { "二", "三" }, items.Skip(3).Cast<Tts>().Select(t => t.Text));
            // Every Tts item takes language and talker from its languageset.
            Assert.All(items.Skip(1).Cast<Tts>(), t => Assert.Equal("ja" + "f1", t.Language + t.Talker));
        }

        [Fact]
        public void ALanguageNoEngineSpeaksIsLeftAsItIs()
        {
            bool relieved;
            var langset = Releave("en", "<prompt key='p.a'>one</prompt>", out relieved);
            Assert.False(relieved);
            Assert.IsType<Prompt>(Assert.Single(langset.SubItems));
        }

        [Fact]
        public void VtmlTextIsSplitAtDoubleSlashesAndEachPartKeepsItsTags()
        {
            var releaver = new ScriptReleaver(new List<Engine>());
            // Triple braces stand for angle brackets; after splitting at "//", each part gets its
            // own copy of the enclosing tag.
            Assert.Equal(new[] { "<vtml_volume value=\"90\">a</vtml_volume>", "<vtml_volume value=\"90\">b</vtml_volume>" },
                releaver.Relieve("{{{vtml_volume value=\"90\"}}}a//b{{{/vtml_volume}}}", "ja"));
        }

        [Fact]
        public void EngineInfoCollectionPicksEnginesByIsoCode()
        {
            var all = new EngineInfoCollection {
                new EngineInfo { Speaker = "s1", IsoCode = "ja-JP", SamplingRate = 16000 },
                new EngineInfo { Speaker = "s2", IsoCode = "en-US", SamplingRate = 16000 },
                new EngineInfo { Speaker = "s3", IsoCode = "JA-jp", SamplingRate = 22050 } };
            // Matching is case-insensitive: "JA-jp" counts as "ja-jp".
            Assert.Equal(new[] { "s1", "s3" }, all.GetSubsetByIsoCode("ja-jp").Select(e => e.Speaker));
            // Codes are distinct across case, in first-seen order.
            Assert.Equal(new[] { "ja-JP", "en-US" }, all.GetIsoCodes());
            all.Sort();
            // After Sort the expected order is s3, s2, s1.
            Assert.Equal(new[] { "s3", "s2", "s1" }, all.Select(e => e.Speaker));
        }
    }
}
