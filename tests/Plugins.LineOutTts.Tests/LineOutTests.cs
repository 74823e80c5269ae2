/*
 * Tests the single-device line-out Output by pulling samples through Read, as a sound device
 * would. An OutputHostProxy serves the keys a–d as 100 ms WAVs of one level each, and fakes speech
 * by writing a 0.5-level WAV. Queue events and TTS calls are logged in order to _events. Levels
 * reduces the sample stream to its sequence of distinct levels, so the order of played sounds can
 * be asserted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXTERIX.Broadcasting;
using IXTERIX.Broadcasting.Proxies;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.PubSub;
using IXTERIX.Scripting;
using NAudio.Wave;
using Plugin.LineOuts.DefaultSingleDevice;
using Xunit;

namespace Plugins.LineOutTts.Tests
{
    /// <summary>
    /// Implementing ISubscriber&lt;bool&gt; lets the test join the pub/sub channel that switches
    /// the fade-out.
    /// </summary>
    public class LineOutTests : IDisposable, ISubscriber<bool>
    {
        /// <summary>
        /// At 8000 Hz, each 100 ms test sound is 800 samples.
        /// </summary>
        private const int Rate = 8000;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lo" + Guid.NewGuid().ToString("N"));
        /// <summary>The test host serves each of these keys as a 100 ms WAV of one constant level.</summary>
        private readonly Dictionary<string, float> _levels = new Dictionary<string, float> { { "a", 0.1f }, { "b", 0.2f }, { "c", 0.3f }, { "d", 0.4f } };
        /// <summary>
        /// Filled from playback events and from the TTS callback; the tests compare it to expected
        /// sequences.
        /// </summary>
        private readonly List<string> _events = new List<string>();

        public LineOutTests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }
        /// <summary>
        /// Nothing needs to be received; the test only has to be a subscriber in order to send.
        /// </summary>
        void ISubscriber<bool>.Receive(string key, bool value) { }

        /// <summary>
        /// Writes rate/10 samples of one level, 100 ms of 16-bit mono. IgnoreDisposeStream lets
        /// disposing the writer finish the header without closing mem.
        /// </summary>
        internal static byte[] Wav(float level, int rate)
        {
            var mem = new MemoryStream();
            using (var w = new WaveFileWriter(new NAudio.Utils.IgnoreDisposeStream(mem), new WaveFormat(rate, 16, 1)))
                for (int i = 0; i < rate / 10; i++) w.WriteSample(level);
            return mem.ToArray();
        }

        private IOutputHost Host(int rate)
        {
            // The existence check accepts only keys a–d, so a prompt key such as "x" counts as
            // missing. Sounds are always made at the given rate, whatever rate and channels are
            // asked for.
            return new OutputHostProxy((key, r, ch) => _levels.ContainsKey(key), (key, r, ch) => Wav(_levels[key], rate),
                (lang, talker, text, p, folder, cb) =>
                {
                    // The file name is the language plus the hash of the text, in the requested
                    // folder or the test folder when none is given.
                    var path = Path.Combine(folder ?? _dir, lang + text.GetHashCode() + ".wav");
                    File.WriteAllBytes(path, Wav(0.5f, rate));
                    _events.Add("tts " + lang + " " + text);
                    // Reports the spoken file back under the key "tts." plus the language.
                    cb("tts." + lang, path, text, true);
                });
        }

        private Output NewOutput()
        {
            var o = new Output { SampleRate = Rate, SourceChannels = 1, OutputChannels = 1, FadeOutDuration = 500 };
            // The host is handed over before anything is queued, so sounds and TTS can be looked
            // up.
            o.Release(0, Host(Rate));
            // Each handler logs the key of the first script in the event's PlayInfo.
            o.ScriptPlayStart += (s, e) => _events.Add("start " + e.PlayInfo[0].FixedScript.Key);
            o.ScriptPlayChange += (s, e) => _events.Add("change " + e.PlayInfo[0].FixedScript.Key);
            o.ScriptPlayEnd += (s, e) => _events.Add("end " + e.PlayInfo[0].FixedScript.Key);
            return o;
        }

        /// <summary>A script whose prompts the prompt selector resolved to their own keys.</summary>
        internal static ScriptPlayInfo Spi(string body, params string[] langs)
        {
            // The body is "key|inner xml": the part before '|' becomes the script key, the rest
            // its content.
            var script = new Script(XElement.Parse("<script key='" + body.Split('|')[0] + "'>" + body.Split('|')[1] + "</script>"));
            // Resolving every prompt to its own key makes the host look up a, b, c, d or x
            // directly.
            foreach (var p in script.EnumDescendants().OfType<Prompt>()) p.ResolvedKey = p.Key;
            return new ScriptPlayInfo(script, PlayPriority.Normal, Guid.NewGuid(), langs.ToList());
        }

        /// <summary>Reads the line as the device does, until it is idle or until says stop.</summary>
        private static List<float> Pull(Output o, Func<List<float>, bool> until = null)
        {
            // Reads 80-sample blocks while the output is busy, for at most 20 s, or until the
            // predicate says stop.
            var all = new List<float>();
            var buf = new float[80];
            var sw = Stopwatch.StartNew();
            while (o.IsBusy && sw.ElapsedMilliseconds < 20000 && !(until != null && until(all)))
            {
                o.Read(buf, 0, buf.Length);
                all.AddRange(buf);
            }
            return all;
        }

        private static double[] Levels(IEnumerable<float> samples)
        {
            var r = new List<double>();
            // Rounds to two decimals, drops silence and collapses runs. For example, 800×0.1,
            // silence, 800×0.6 becomes [0.1, 0.6].
            foreach (var x in samples.Select(v => Math.Round(v, 2)).Where(v => v != 0))
                if (r.Count == 0 || r[r.Count - 1] != x) r.Add(x);
            return r.ToArray();
        }

        [Fact]
        public void ServerGetsOneLineFromTheLineOutPlugin()
        {
            IOutputSupport plugin = new Plugin.LineOuts.DefaultSingleDevice.BroadcastPlugin();
            var outputs = new List<IOutput>();
            plugin.RegisterRequest(outputs);
            // The plug-in gives exactly one line: an Output at 44100 Hz with two output channels.
            var line = Assert.IsType<Output>(Assert.Single(outputs));
            Assert.Equal(44100, line.SampleRate);
            Assert.Equal(2, line.WaveFormat.Channels);
            // as LoadPlugins goes on: no sound device here, which is logged, and the line stays usable
            line.Release(0, Host(44100));
            line.Initialize();
            Assert.True(line.IsInitialized);
        }

        [Fact]
        public void QueuedScriptsPlayInOrderWithPrePostSoundsAndResults()
        {
            // The chime is a 0.6 WAV; PrePlay and PostPlay both attach it to script s2, and the
            // Korean set is cancelled before it plays.
            var o = NewOutput();
            File.WriteAllBytes(Path.Combine(_dir, "chime.wav"), Wav(0.6f, Rate));
            o.SoundFiles = new Dictionary<string, List<string>> { { "chime", new List<string> { Path.Combine(_dir, "chime.wav") } } };
            o.PrePlay = new Dictionary<string, List<string>> { { "chime", new List<string> { "s2" } } };
            o.PostPlay = o.PrePlay;
            o.LanguageSetBeforePlay += (s, e) => e.Cancel = e.Language == "ko";
            // s1 asks for ja and ko: ja plays a (0.1), en is not asked for, ko is cancelled. s2
            // has c (0.3) and TTS (0.5), wrapped in chimes.
            var g1 = new[] {
                Spi("s1|<languageset lang='ja'><prompt key='a'/></languageset><languageset lang='en'><prompt key='b'/></languageset><languageset lang='ko'><prompt key='c'/></languageset>", "ja", "ko"),
                Spi("s2|<languageset lang='ja'><prompt key='c'/><tts>テスト</tts></languageset>", "ja") };
            // s3 has the missing x and then d (0.4).
            var g2 = new[] { Spi("s3|<languageset lang='ja'><prompt key='x'/><prompt key='d'/></languageset>", "ja") };

            Assert.True(o.AddQueue(g1));
            // Queuing the same group again is refused.
            Assert.False(o.AddQueue(g1));
            Assert.True(o.AddQueue(g2));
            // a, chime, c, TTS, chime, d: x adds nothing, and the chimes sit only around s2.
            Assert.Equal(new[] { 0.1, 0.6, 0.3, 0.5, 0.6, 0.4 }, Levels(Pull(o)));
            // Start and end come once per group, change once per script, and the TTS request is
            // made while s2 plays.
            Assert.Equal(new[] { "start s1", "change s1", "change s2", "tts ja テスト", "end s1", "start s3", "change s3", "end s3" }, _events);
            // the play fills the entry the queue made, so the first entry has the start the history writer (013) looks for
            Assert.Equal(new[] { ScriptPlayResult.Complete }, g1[0].History.Select(h => h.Result).ToArray());
            // Only ja is recorded as played, since ko was cancelled.
            Assert.Equal(new[] { "ja" }, g1[0].History[0].Languages);
            Assert.True(g1[0].History[0].Start <= g1[0].History[0].End);
            Assert.Equal(1, g1[1].PlayCount);
            // s3 ends as PromptNotFound because of x, although d was played.
            Assert.Equal(ScriptPlayResult.PromptNotFound, g2[0].CurrentResult.Result);
        }

        [Theory]
        [InlineData(OutputCancelMode.Immediate)]
        [InlineData(OutputCancelMode.LastStopBehavior)]
        public void CancelStopsNowOrAfterTheCurrentScript(OutputCancelMode mode)
        {
            var o = NewOutput();
            var g1 = new[] { Spi("s1|<prompt key='a'/>"), Spi("s2|<prompt key='b'/>") };
            var g2 = new[] { Spi("s3|<prompt key='c'/>") };
            o.AddQueue(g1);
            o.AddQueue(g2);
            // Stops pulling after 100 non-zero samples, which is inside s1's 800 samples of a.
            var played = Pull(o, s => s.Count(v => v != 0) > 100);
            o.Cancel(mode);
            played.AddRange(Pull(o));

            bool now = mode == OutputCancelMode.Immediate;
            // In both modes only level 0.1 is heard: s2 never starts.
            Assert.Equal(new[] { 0.1 }, Levels(played));
            // Immediate cuts a short; LastStopBehavior lets all 800 samples finish.
            Assert.Equal(now, played.Count(v => v != 0) < Rate / 10);
            Assert.Equal(now ? ScriptPlayResult.Canceled : ScriptPlayResult.Complete, g1[0].CurrentResult.Result);
            Assert.Equal(ScriptPlayResult.Canceled, g1[1].CurrentResult.Result);
            // g2 never plays: its history has the queue entry, then the cancellation.
            Assert.Equal(new[] { ScriptPlayResult.Enqueued, ScriptPlayResult.Canceled }, g2[0].History.Select(h => h.Result).ToArray());
            // The waiting group s3 is ended before the playing s1.
            Assert.Equal(new[] { "end s3", "end s1" }, _events.Where(e => e.StartsWith("end")));
        }

        [Fact]
        public void VolumeAndFadeOutMessagesChangeTheOutput()
        {
            var plugin = new Plugin.LineOuts.DefaultSingleDevice.BroadcastPlugin();
            var outputs = new List<IOutput>();
            plugin.RegisterRequest(outputs);
            plugin.Initialize();
            var o = (Output)outputs[0];
            o.Release(0, Host(44100));
            o.FadeOutDuration = 20;
            // The float 0.5 is sent as its four bytes; it halves prompt a from 0.1 to 0.05.
            plugin.OnReceivedBinary(new ReceivedBinaryEventArgs(null, new MessageHeader { Message = (int)MessageCode.Volume }, BitConverter.GetBytes(0.5f)));
            // A zero byte turns the fade-out off.
            plugin.OnReceivedBinary(new ReceivedBinaryEventArgs(null, new MessageHeader { Message = (int)MessageCode.FadeOut }, new byte[] { 0 }));
            Assert.False(o.EnableFadeOut);
            // Publishing true on "fadeout" turns it back on.
            PubSubCenter.Join("fadeout", (ISubscriber<bool>)this).Send("fadeout", true, this);
            Assert.True(o.EnableFadeOut);

            o.AddQueue(new[] { Spi("s1|<prompt key='a'/>") });
            // Host sounds here are 44100 Hz, 4410 mono samples played as 8820 stereo samples, so
            // 1000 samples are still inside a.
            var before = Pull(o, s => s.Count(v => v != 0) > 1000);
            o.Cancel(OutputCancelMode.Immediate);
            var fade = Pull(o).Where(v => v != 0).ToList();

            Assert.Equal(new[] { 0.05 }, Levels(before));
            // A 20 ms fade on two channels is at most 2·44100·20/1000 = 1764 samples.
            Assert.InRange(fade.Count, 1000, 2 * 44100 * 20 / 1000);
            // The fade must end below a tenth of its starting level.
            Assert.True(fade.Last() < fade.First() / 10);
        }

        [Fact]
        public void AdditionalToneLeadsTheScriptAndFillsOnlyQuietParts()
        {
            var o = NewOutput();
            // A 1000 Hz tone at 0.05 is to lead playback by 50 ms, which is 400 samples at 8000
            // Hz.
            o.PowerOfAdditionalTone = 0.05;
            o.ThresholdOfAdditionalTone = 1;
            o.FrequencyOfAdditionalTone = 1000;
            o.StartPlayWaitMilliSecondsWithAdditionalTone = 50;
            o.AddQueue(new[] { Spi("s1|<prompt key='a'/>") });
            // Leading silence is skipped so counting starts at the tone.
            var played = Pull(o).SkipWhile(v => v == 0).ToList();

            // The first 390 samples stay within the tone's 0.05 amplitude and come close to it, so
            // they are tone and not the prompt.
            Assert.True(played.Take(390).All(v => Math.Abs(v) <= 0.05f) && played.Take(390).Any(v => Math.Abs(v) > 0.04f));
            // All 800 samples of a stay at exactly 0.1, so no tone is mixed into them.
            Assert.Equal(Rate / 10, played.Count(v => Math.Abs(v - 0.1f) < 0.001f));
        }

        [Fact]
        public void OutputSoundFilesHasTheSelectedLanguagesSpokenIntoTheFolder()
        {
            var o = NewOutput();
            // Only ja is selected; ja has one TTS item and one recorded prompt, and en has only
            // TTS.
            var spi = Spi("s|<languageset lang='ja'><tts>一</tts><prompt key='a'/></languageset><languageset lang='en'><tts>two</tts></languageset>", "ja");
            var got = new List<string>();
            o.OutputSoundFiles(spi, new Dictionary<string, string> { { "folderpath", _dir } },
                (path, lang, text, created) => got.Add(lang + text + (Path.GetDirectoryName(path) == _dir)), null);
            // One file only: the ja text, spoken into the "folderpath" folder. The prompt and the
            // unselected en text give none.
            Assert.Equal(new[] { "ja一True" }, got);
        }
    }
}
