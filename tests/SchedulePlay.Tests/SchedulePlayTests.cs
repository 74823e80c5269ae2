/*
 * Tests the schedule play plug-in without WPF. It imports schedule files and reloads the master
 * schedule, checks day-offset timing and cancel notices, and shows how variables are listed,
 * defaulted and written into script blanks. The static constructor answers the
 * PresentationFramework load with a generated MessageBox whose Show returns 0. ScheduleFolder
 * rewrites the plug-in's static Constz.Folder.Schedule through reflection, and the last test
 * overrides the data root, so tests in this class share that process-wide state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using IXTERIX.Broadcasting;
using IXTERIX.Scheduling;
using IXTERIX.Scripting;
using Plugin.SchedulePlay.AimDefault;
using Plugin.SchedulePlay.AimDefault.Touch;
using Xunit;

namespace SchedulePlay.Tests
{
    public class SchedulePlayTests
    {
        /// <summary>
        /// The schedule's langs are reordered to this dictionary's order.
        /// </summary>
        static readonly Dictionary<string, string> Langs = new Dictionary<string, string> { { "ja", "日" }, { "en", "英" } };

        /// <summary>
        /// The "平日" day starts at 4:00; the line with time "bad" is expected to be skipped on
        /// import, and the 6:00 line asks for repeat 5 and interval 30.
        /// </summary>
        const string ScheduleXml =
            "<aim><schedules name=\"平日\" offset=\"4:00\">" +
            "<schedule time=\"19:30\" scriptkey=\"ja_案内_閉店\" title=\"閉店\" langs=\"en/ja\" repeat=\"2\" interval=\"10\">" +
            "<variable key=\"ja_時刻\">9:05</variable><variable key=\"ja_数値\" digit=\"2\">15</variable><variable key=\"ja_行先\">東京</variable></schedule>" +
            "<schedule time=\"6:00\" scriptkey=\"ja_案内_開店\" title=\"開店\" langs=\"ja\" repeat=\"5\" interval=\"30\" />" +
            "<schedule time=\"bad\" scriptkey=\"ja_案内_x\" />" +
            "</schedules></aim>";

        /// <summary>A host that records what the resolver hands it and writes it into the blank.</summary>
        class RecordingHost : IBusinessResolverHost
        {
            /// <summary>
            /// Every first argument passed to ConvertVariablePrompt, in call order.
            /// </summary>
            public List<object> Values = new List<object>();
            /// <summary>
            /// Writes the argument's text into the blank and reports success, so a resolved value
            /// can be checked both as the object passed and as the blank's Text.
            /// </summary>
            public bool ConvertVariablePrompt(VariablePrompt varp, params object[] args)
            {
                Values.Add(args[0]);
                varp.Text = args[0].ToString();
                return true;
            }
        }

        static SchedulePlayTests()
        {
            // The schedule reader warns through a WPF message box on a malformed file; Mono has no
            // WPF, so the JIT is given a stand-in for that one call.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                if (!e.Name.StartsWith("PresentationFramework,")) return null;
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                var module = assembly.DefineDynamicModule("PresentationFramework");
                Func<string, Type> enumType = name =>
                {
                    // Each enum gets OK = 0, so the 0 that Show returns reads as
                    // MessageBoxResult.OK.
                    var builder = module.DefineEnum("System.Windows." + name, TypeAttributes.Public, typeof(int));
                    builder.DefineLiteral("OK", 0);
                    return builder.CreateType();
                };
                var button = enumType("MessageBoxButton");
                var image = enumType("MessageBoxImage");
                var result = enumType("MessageBoxResult");
                var box = module.DefineType("System.Windows.MessageBox", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                // Show(string, string, MessageBoxButton, MessageBoxImage) returning
                // MessageBoxResult, the signature the reader binds to.
                var il = box.DefineMethod("Show", MethodAttributes.Public | MethodAttributes.Static, result, new[] { typeof(string), typeof(string), button, image }).GetILGenerator();
                // Loads 0 and returns, so a warning shows nothing and does not block.
                il.Emit(OpCodes.Ldc_I4_0);
                il.Emit(OpCodes.Ret);
                box.CreateType();
                return assembly;
            };
        }

        static string ScheduleFolder()
        {
            // Constz.Folder.Schedule points under ProgramData; the test uses a folder of its own.
            string folder = Path.Combine(Path.GetTempPath(), "scheduleplay-" + Guid.NewGuid().ToString("N"));
            // The primary subfolder is created so master files can be copied into it later.
            Directory.CreateDirectory(Path.Combine(folder, "primary"));
            // "Constz+Folder" is the reflection name of the nested Folder class; Schedule is
            // static, so a null target sets it for the whole process.
            typeof(AssembleScheduleFile).Assembly.GetType("Plugin.SchedulePlay.AimDefault.Constz+Folder").GetField("Schedule").SetValue(null, folder);
            return folder;
        }

        [Fact]
        public void Import_ReadsScheduleFiles_AndTheMasterLoadsThemBackFromScheduleXml()
        {
            string folder = ScheduleFolder();
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US"); // 12-hour clock text
            try
            {
                string file = Path.Combine(folder, "import.xml");
                File.WriteAllText(file, ScheduleXml);
                var import = new AssembleScheduleFile(new[] { file }, Langs);

                // "4:00" is read back padded as "04:00".
                Assert.Equal("04:00", import._scheduleOffsetList.Single(o => o._name == "平日")._offset);
                var lines = import._scheduleOriginalData["平日"]; // the line with a bad time is skipped
                Assert.Equal(2, lines.Count);
                var close = lines[0];
                // "19:30" gains seconds as "19:30:00".
                Assert.Equal("19:30:00", close._time);
                // "en/ja" is reordered to the dictionary's order, ja then en.
                Assert.Equal(new[] { "ja", "en" }, close._lang);
                Assert.Equal(new[] { 2, 10 }, new[] { close._repeat, close._interval });
                // "ja_時刻" is stored under "time" as a DateTime with a zero date, and "ja_数値" with
                // digit 2 under "numeric_2" as text; the original keys stay in _importBiz.
                Assert.Equal(new DateTime(1, 1, 1, 9, 5, 0), (DateTime)close._business.Data["time"]);
                Assert.Equal("15", (string)close._business.Data["numeric_2"]);
                Assert.Equal("東京", (string)close._importBiz.Data["ja_行先"]);
                // a repeat outside the setting plays once, and a single play has no interval
                Assert.Equal(new[] { 1, 0 }, new[] { lines[1]._repeat, lines[1]._interval });

                // the master schedule file: primary/schedule.xml until schedule.xml stands on top
                File.Copy(file, Path.Combine(folder, "primary", "schedule.xml"));
                // Only primary/schedule.xml exists at this point, so the loader reports primary as
                // its source.
                Assert.Equal("primary", ScheduleListLoader.LoadScheduleData(Langs).LoadSource);
                // Once a copy stands at the folder's top, Load reads that file directly.
                File.Copy(file, Path.Combine(folder, "schedule.xml"));
                var master = ScheduleListLoader.Load(Path.Combine(folder, "schedule.xml"));
                var info = master["平日"][0];
                Assert.Equal(new TimeSpan(19, 30, 0), info.StartDate.TimeOfDay);
                // Seconds from the offset: 19:30 is 70200 s and 4:00 is 14400 s, giving 55800.
                Assert.Equal((19 * 3600 + 30 * 60) - 4 * 3600, info.AnalysisTime);
                Assert.Equal(new[] { "ja", "en" }, info.LangList);
                // the master save writes the variables back from the fixed business
                Assert.Equal(new DateTime(1, 1, 1, 9, 5, 0), (DateTime)info.FixedBusiness.Data["time"]);
                Assert.Equal("15", (string)info.FixedBusiness.Data["numeric_2"]);
            }
            finally
            {
                // Restored even when an assertion fails; the folder is deleted, but
                // Constz.Folder.Schedule keeps pointing at it.
                Thread.CurrentThread.CurrentCulture = culture;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PlayOnTime_EventsRunFromTheDayOffset_AndOnlyEventsWithoutNoticePlay()
        {
            // Arguments run offset, time, a null, languages, script key, business, a flag, repeat
            // 2 and interval 10.
            var afterMidnight = new ScheduleInfo("22:00", "01:30:00", null, new[] { "ja", "en" }, "ja_案内_閉店", new Business { Key = "Traffic" }, false, 2, 10, null);
            var atOffset = new ScheduleInfo("22:00", "22:00:00", null, new[] { "ja" }, "ja_案内_開店", null, false, 11, 301, null);
            // 22:00 minus the 22:00 offset is 0 seconds.
            Assert.Equal(0, atOffset.AnalysisTime); // the day starts at the offset
            // Repeat 11 and interval 301 come back as 1 and 0.
            Assert.Equal(new[] { 1, 0 }, new[] { atOffset.Repeat, atOffset.TimeSpan });

            // a cancelled event gets a notice and is skipped; an overlap notice stays when cancelled
            var view = new ScheduleInfoView(afterMidnight);
            // Cancelling writes "除外イベント" into an empty Notify, and un-cancelling clears it; a
            // different notice set first survives a later cancel.
            view.IsEventCancel = true;
            Assert.Equal("除外イベント", view.Notify);
            view.IsEventCancel = false;
            Assert.Equal("", view.Notify);
            view.Notify = "時刻重複";
            view.IsEventCancel = true;
            Assert.Equal("時刻重複", view.Notify);
        }

        [Fact]
        public void Variables_AreListedAndSelected_AndResolversFillTheBlanks()
        {
            // The files go into a DataShared folder beside the plug-in assembly; CodeBase is a
            // file URI, and LocalPath turns it into a path.
            string shared = Path.Combine(Path.GetDirectoryName(new Uri(typeof(VariableContainer).Assembly.CodeBase).LocalPath), "DataShared");
            Directory.CreateDirectory(shared);
            File.WriteAllText(Path.Combine(shared, "Variable.xml"),
                "<aim><variable><dest column=\"2\"><value key=\"tokyo\" /><value key=\"osaka\" selected=\"true\" /><value key=\"nagoya\" /></dest></variable></aim>");
            File.WriteAllText(Path.Combine(shared, "Group.xml"),
                "<aim><variablegroup><area><east><key selected=\"true\">tokyo</key><key>nagoya</key></east><west><key>osaka</key></west></area></variablegroup></aim>");
            var names = new Dictionary<string, string> { { "tokyo", "東京" }, { "osaka", "大阪" }, { "nagoya", "名古屋" } };
            Func<string, string, string> converter = (key, def) => names.ContainsKey(key) ? names[key] : def;
            var vc = VariableContainer.GetInstance();
            var traffic = new Business { Key = "Traffic" };
            traffic.Data["dest"] = "名古屋";

            // The column attribute on the dest element.
            Assert.Equal(2, vc.GetColumn("dest"));
            List<Dictionary<string, string>> listed = null;
            string selection = null;
            // The values are listed in file order through the converter, and the current "名古屋" in
            // Data is mapped back to its key "nagoya" as the selection.
            vc.GetVariables(traffic, new Dictionary<string, string> { { "key", "dest" }, { "hint", "dest" } }, converter, (list, sel) => { listed = list; selection = sel; });
            Assert.Equal(new[] { "東京", "大阪", "名古屋" }, listed.Select(v => v["text"]));
            Assert.Equal("nagoya", selection);

            // default: the initial value, else the one marked selected, narrowed by a group
            Assert.Equal("osaka", vc.QueryDefaultVariable(traffic, new Dictionary<string, string> { { "hint", "dest" } }, converter).Key);
            // The initial value "東京" is converted back to its key "tokyo".
            Assert.Equal("tokyo", vc.QueryDefaultVariable(traffic, new Dictionary<string, string> { { "hint", "dest" }, { "initvalue", "東京" } }, converter).Key);
            // "group|area|east" narrows the choice to the east group, whose selected key is tokyo.
            Assert.Equal("tokyo", vc.QueryDefaultVariable(traffic, new Dictionary<string, string> { { "hint", "dest" }, { "in", "group|area|east" } }, converter).Key);

            // numeric, time and variable choices, as the server-side resolver gives them to the converter
            var registry = new List<IBusinessResolverWithoutUi>();
            // Single below requires RegisterRequest to add exactly one resolver.
            new Plugin.SchedulePlay.AimDefault.Broadcast.BroadcastPlugin().RegisterRequest(registry);
            // "unknown" yields no choices and is left out of the result.
            var choices = registry.Single().EnumVariableParams(new[] { "numeric:2", "time", "dest", "unknown" }, converter);
            Assert.Equal(new[] { "numeric:2", "time", "dest" }, choices.Keys);
            // Two digits give the 100 choices 00 to 99, so index 7 is "07".
            Assert.Equal(100, choices["numeric:2"].Count);
            Assert.Equal("07", choices["numeric:2"][7].Value);
            // Index 61 is "01:01", so the time list steps by one minute from 00:00.
            Assert.Equal("01:01", choices["time"][61].Value);
            // Index 1 is the second value in Variable.xml, osaka, shown as 大阪.
            Assert.Equal("大阪", choices["dest"][1].Value);

            // selecting a value fills the script's blanks through the resolver
            var resolver = (IBusinessResolver)Activator.CreateInstance(typeof(VariableContainer).Assembly.GetType("Plugin.SchedulePlay.AimDefault.Resolver"), true);
            var host = new RecordingHost();
            // Gives the resolver the recording host, through which converted blanks are written.
            resolver.Release(host);
            var destBlank = new VariablePrompt("dest", "", "dest") { Language = "ja" };
            var timeBlank = new VariablePrompt("abc.time", "", "time") { Language = "ja" };
            var numberBlank = new VariablePrompt("n1", "", "numeric") { Language = "ja" };
            var blanks = new[] { destBlank, timeBlank, numberBlank };
            traffic.Data["abc.yes"] = "yes"; // an entry of another kind under the same prefix, listed first
            traffic.Data["abc.time"] = new DateTime(1, 1, 1, 9, 5, 0);
            traffic.Data["n1"] = "15";
            Dictionary<string, string> paramKeys = null;
            // Selecting "tokyo" stores 東京 in Data, reports the parameter keys, and has the
            // resolver convert each blank the lambda returns.
            vc.SelectVariable(traffic, new Dictionary<string, string> { { "key", "dest" }, { "hint", "dest" } }, "tokyo",
                all => blanks, resolver.ConvertVariable, converter, (keys, free) => paramKeys = keys);
            Assert.Equal("東京", (string)traffic.Data["dest"]);
            Assert.Equal("tokyo", paramKeys["dest"]);
            Assert.Equal("tokyo", destBlank.ParamKey);
            Assert.Equal("東京", destBlank.Text);
            // Only the time blank passes a DateTime to the host, so exactly one is recorded.
            Assert.Equal(new DateTime(1, 1, 1, 9, 5, 0), host.Values.OfType<DateTime>().Single());
            Assert.Equal("15", numberBlank.Text);
        }

        [Fact]
        public void ScheduleFolder_FollowsTheDataRoot_AndAFreshRootLoadsAnEmptyList()
        {
            // the touch UI sets its data root (/datapath) before it loads the plug-in; no Schedule folder stands there yet
            string root = Path.Combine(Path.GetTempPath(), "scheduleroot-" + Guid.NewGuid().ToString("N"));
            // Constz.Folder.Schedule follows this root, as the reflection read below shows.
            IXTERIX.Common.Constz.Folder.OverrideProgramDataRoot(root);
            try
            {
                var folder = (string)typeof(AssembleScheduleFile).Assembly.GetType("Plugin.SchedulePlay.AimDefault.Constz+Folder").GetField("Schedule").GetValue(null);
                Assert.Equal(Path.Combine(root, "Schedule"), folder);
                // as TouchPlugin.Initialize: the master list and the day offsets load from the empty folder
                Assert.Empty(ScheduleListLoader.Load(Path.Combine(folder, "primary", "schedule.xml")));
                Assert.Empty(ScheduleListLoader.LoadScheduleData(Langs)._scheduleOriginalData);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
