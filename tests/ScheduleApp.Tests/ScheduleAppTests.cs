/*
 * Runs the schedule app's settings loader and schedule reader against a private temporary data
 * root. It then follows schedule lines through ScheduleInfo and ScheduleInfoView into a Business
 * and back. The static constructor runs before any test: it points Constz paths under Root and
 * hooks AssemblyResolve so the PresentationFramework reference used for warnings resolves to a
 * generated in-memory assembly. Settings is static, so Repeats, Intervals, Offset and the load
 * callback carry over between tests. The last test checks that remote command numbers agree across
 * three enums.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Xml.Linq;
using AIM.ScheduleApp;
using IXTERIX.Broadcasting;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using Xunit;

namespace ScheduleApp.Tests
{
    public class ScheduleAppTests
    {
        /// <summary>
        /// A new folder name per run, so setting and schedule files from earlier runs cannot be
        /// read.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "scheduleapp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The schedule's langs come out in this dictionary's order, and codes not in it are
        /// dropped, as the assertions below show.
        /// </summary>
        static readonly Dictionary<string, string> Langs = new Dictionary<string, string> { { "ja", "日本語" }, { "en", "English" } };

        static ScheduleAppTests()
        {
            // What App.Application_Startup does with "/datapath <folder>"
            Constz.Folder.OverrideProgramDataRoot(Root);
            // AssembleScheduleFile warns through a WPF message box on a malformed file. Mono has no
            // WPF, so the JIT is given a stand-in for that one call (as in SchedulePlay.Tests).
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                // Only PresentationFramework is answered; returning null lets any other failed
                // load fail as usual.
                if (!e.Name.StartsWith("PresentationFramework,")) return null;
                // Run access keeps the assembly in memory only; it carries the simple name the
                // failed reference asked for.
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                var module = assembly.DefineDynamicModule("PresentationFramework");
                // Each enum is empty with an int base; that is enough for Show's signature to
                // match, since the body returns 0 without naming a member.
                Func<string, Type> enumType = name => module.DefineEnum("System.Windows." + name, TypeAttributes.Public, typeof(int)).CreateType();
                var box = module.DefineType("System.Windows.MessageBox", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                // Show(string, string, MessageBoxButton, MessageBoxImage) returning
                // MessageBoxResult, the signature the warning call binds to.
                var il = box.DefineMethod("Show", MethodAttributes.Public | MethodAttributes.Static, enumType("MessageBoxResult"),
                    new[] { typeof(string), typeof(string), enumType("MessageBoxButton"), enumType("MessageBoxImage") }).GetILGenerator();
                // The body loads 0 and returns, so each warning returns at once and nothing is
                // shown.
                il.Emit(OpCodes.Ldc_I4_0);
                il.Emit(OpCodes.Ret);
                box.CreateType();
                return assembly;
            };
        }

        [Fact]
        public void Start_LoadsTheSettingFile_KeepingValuesInRange()
        {
            // The path already lies under Root through the static constructor. The file holds an
            // unpadded offset, a 30 s wait, a bad repeat entry "x", and values (20 and 400) that
            // the loader drops.
            File.WriteAllText(Constz.File.ApplicationSetting,
                "<aim><common format=\"SettingData\" version=\"1.0.0\" /><settings>" +
                "<setting name=\"OperationScheduleName\">平日</setting><setting name=\"Offset\">7:5</setting>" +
                "<setting name=\"WaitForTouchiUiInitialize\">30</setting>" +
                "<setting name=\"Repeats\">1,3,x,-1,20</setting><setting name=\"Intervals\">0,30,400</setting>" +
                "</settings></aim>");
            bool? loaded = null;
            // Load reports through this static callback; if it is never called, loaded stays null
            // and Assert.True fails.
            Settings._callback = result => loaded = result;
            Settings.Load();

            Assert.True(loaded);
            Assert.Equal(Path.Combine(Root, "Schedule", "AIM.ScheduleApp.setting"), Constz.File.ApplicationSetting);
            Assert.Equal("平日", Settings.OperationScheduleName);
            // "7:5" is padded to two-digit hours and minutes.
            Assert.Equal("07:05", Settings.Offset);
            Assert.Equal(90, Settings.WaitForTouchiUiInitialize); // below 90 s the wait for the touch UI is not shortened
            // "x" is not a number and 20 is not kept, leaving 1, 3 and -1 in file order; 1 shows
            // as "なし" and -1 as "∞".
            Assert.Equal(new[] { 1, 3, -1 }, Settings.Repeats.Keys);
            Assert.Equal(new[] { "なし", "3回", "∞" }, Settings.Repeats.Values);
            // 400 is dropped in the same way, leaving 0 and 30.
            Assert.Equal(new[] { "なし", "30秒" }, Settings.Intervals.Values);
        }

        [Fact]
        public void SaveSetting_WithoutASettingFile_KeepsTheChosenScheduleName()
        {
            // File.Delete does nothing when the file is absent, so this test works whether or not
            // the first one ran.
            File.Delete(Constz.File.ApplicationSetting);
            Settings._callback = result => { };
            Settings.Load();
            // The second Load reads back what SaveSetting wrote, showing the name survives a save
            // when no file existed before.
            Settings.SaveSetting("平日");
            Settings.Load();

            Assert.Equal("平日", Settings.OperationScheduleName);
        }

        [Fact]
        public void Schedules_FromScheduleXml_RunFromTheDayOffset_AndRoundTripThroughBusiness()
        {
            // Set directly, so the reader here allows repeats 1, 2 and -1 and intervals 0 and 10,
            // whatever an earlier Load left.
            Settings.Repeats = new Dictionary<int, string> { { 1, "なし" }, { 2, "2回" }, { -1, "∞" } };
            Settings.Intervals = new Dictionary<int, string> { { 0, "なし" }, { 10, "10秒" } };
            Directory.CreateDirectory(Path.Combine(Root, "Schedule", "primary"));
            // The first line after midnight has an allowed repeat and interval; the second has
            // repeat 5 and interval 30, neither allowed; "休日" has no offset.
            File.WriteAllText(Path.Combine(Root, "Schedule", "primary", "schedule.xml"),
                "<aim><schedules name=\"平日\" offset=\"22:00\">" +
                "<schedule time=\"1:30\" scriptkey=\"ja_案内_閉店\" title=\"閉店\" langs=\"en/ja/xx\" repeat=\"2\" interval=\"10\">" +
                "<variable key=\"時刻\">9:05</variable><variable key=\"数値\" digit=\"9\"></variable>" +
                "<variable key=\"数値#2\" digit=\"2\">15</variable><variable key=\"ja_行先\">東京</variable></schedule>" +
                "<schedule time=\"23:00:30\" scriptkey=\"ja_案内_開店\" repeat=\"5\" interval=\"30\" />" +
                "</schedules><schedules name=\"休日\" /></aim>");
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US"); // times read back with Split(':') are culture free
            AssembleScheduleFile file;
            try
            {
                file = new AssembleScheduleFile(Langs);
            }
            finally
            {
                // Restored even when the constructor throws, so later code on this thread keeps
                // its culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // The file stands only under primary, so LoadSource names that folder.
            Assert.Equal("primary", file.LoadSource);
            Assert.Equal(new[] { "22:00", "07:05" }, file._scheduleOffsetList.Select(o => o._offset)); // no offset: the setting's
            var close = file._scheduleOriginalData["平日"][0];
            var open = file._scheduleOriginalData["平日"][1];
            // "1:30" gains seconds as "1:30:00"; "23:00:30" is kept as written.
            Assert.Equal(new[] { "1:30:00", "23:00:30" }, new[] { close._time, open._time });
            Assert.Equal(new[] { "ja", "en" }, close._lang); // the touch UI's language order, unknown ones dropped
            Assert.Equal(new[] { "ja", "en" }, open._lang);  // none given: all languages
            // The closing line keeps 2 and 10 because both are allowed; the opening line's 5 and
            // 30 are not, giving 1 and 0.
            Assert.Equal(new[] { 2, 10, 1, 0 }, new[] { close._repeat, close._interval, open._repeat, open._interval });
            // The "数値" variable with empty text is stored as "0" under the key "数値_3".
            Assert.Equal("0", (string)close._business.Data["数値_3"]);
            Assert.Equal(new DateTime(1, 1, 1, 9, 5, 0), (object)close._business.Data["時刻"]); // a DateTime, which the master editor saves as "H:mm"
            Assert.Equal("Traffic", close._business.Key);

            // what is played: the values under the script's own variable keys, as the master editor saved them
            var script = new Script(XElement.Parse("<script key='ja_案内_閉店'><languageset lang='ja'><variable key='time.hm' hint='time'>t</variable>" +
                "<variable key='numeric' hint='numeric'>n</variable><variable key='numeric#2' hint='numeric'>n</variable><variable key='行先'>w</variable><variable key='番線'>w</variable></languageset></script>"));
            // Maps stored values onto the script's own keys for "ja": 時刻 to time.hm, 数値 to
            // numeric, 数値#2 to numeric#2 and ja_行先 to 行先.
            var played = AssembleScheduleFile.ToScriptBusiness(script, "ja", close._business);
            Assert.Equal(new[] { "time.hm", "numeric", "numeric#2", "行先" }, played.Data.Keys); // 番線 is not in the file: it keeps its default
            Assert.Equal(new object[] { new DateTime(1, 1, 1, 9, 5, 0), "0", "15", "東京" }, played.Data.Values.Cast<object>());

            // the master schedule events (MainWindow.LoadScheduleList), in order from the offset
            var events = new[] { close, open }.Select(d => new ScheduleInfoView(new ScheduleInfo(d._offset, d._time, null, d._lang, d._scriptkey, new Business(), false, d._repeat, d._interval, d._business)))
                .OrderBy(v => v.AnalysisTime).ToList();
            // AnalysisTime counts from the offset: 23:00:30 is one hour after 22:00 and 1:30 is
            // three and a half hours after, so the opening event sorts first.
            Assert.Equal(new[] { "ja_案内_開店", "ja_案内_閉店" }, events.Select(v => v.Key));
            // The repeat label and interval label are joined with a slash: "2回" and "10秒".
            Assert.Equal("2回/10秒", events[1].Interval);
            // Languages ja and en are shown by their short names joined with a slash.
            Assert.Equal("日/英", events[1].GuidableLangs);


            // ToBusiness packs the view under the key "Schedule"; FromBusiness on an empty view
            // must restore start time, languages and interval text.
            var business = events[1].ToBusiness();
            Assert.Equal("Schedule", business.Key);
            var back = new ScheduleInfoView();
            back.FromBusiness(business);
            Assert.Equal(events[1].StartDate, back.StartDate);
            Assert.Equal(new[] { "日/英", "2回/10秒" }, new[] { back.GuidableLangs, back.Interval });
        }

        [Fact]
        public void Remote_RequestAndReplyNumbersAreThePlayManagersOwn()
        {
            // The touch UI hands every request to 011's IRemotePlayAgent, which answers on the same number.
            var playManager = typeof(Plugin.PlayManager.Default.Touch.TouchPlugin).GetNestedType("RemotePlayCommand", System.Reflection.BindingFlags.NonPublic);
            foreach (RemotePlayCommand command in Enum.GetValues(typeof(RemotePlayCommand)))
            {
                // Enum.Parse throws if the play manager's enum lacks a member of this name, and
                // the numbers must also match.
                Assert.Equal((int)command, (int)Enum.Parse(playManager, command.ToString()));
            }
            // These three also match the broadcasting RemoteCommand numbers, although the names
            // differ.
            Assert.Equal((int)RemotePlayCommand.GETSCRIPTINFO, (int)RemoteCommand.SENDSCRIPTINFO2);
            Assert.Equal((int)RemotePlayCommand.STOPPLAYING, (int)RemoteCommand.STOPSCRIPT);
            Assert.Equal((int)RemotePlayCommand.TOUCHILICENSE, (int)RemoteCommand.LICENSECHECK);
        }
    }
}
