using System;
using System.IO;
using IXTERIX.Plugin;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;
using IXTERIX.Broadcasting;
using IXTERIX.Common;

namespace Plugin.SchedulePlay.AimDefault
{
    class Constz : IXTERIX.Common.Constz
    {
        public static string BUSINESSES_NAME = "Schedule";
        public static string BUSINESSES_KEY = "Traffic";
        public static string ScheduleFileName = "AimSchedule.Default.xml";
        public static string scfName = "schedule.xml";

        /// <summary>
        /// PluginRoot and DataShared are fixed when the class first loads; ProgramData and Schedule
        /// follow the data root the host sets (/datapath), as the schedule app's do.
        /// </summary>
        internal class Folder : IXTERIX.Common.Constz.Folder
        {
            public static string PluginRoot = System.IO.Path.GetDirectoryName(SharedFunction.GetDllPath(System.Reflection.Assembly.GetExecutingAssembly()));
            public static string DataShared = Path.Combine(PluginRoot, "DataShared");
            /// <summary>
            /// The data root, e.g. C:\ProgramData\MELDARIA\AIM on a default install.
            /// </summary>
            public static string ProgramData;
            public static string Schedule;

            static Folder()
            {
                AddCallbackOnInitProgramDataRoot(OnInitProgramDataRoot);
            }

            /// <summary>
            /// Creates the Schedule folder, so a new data root starts with an empty schedule list.
            /// </summary>
            private static void OnInitProgramDataRoot(string folder)
            {
                ProgramData = folder;
                Schedule = Path.Combine(ProgramData, @"Schedule");
                IXTERIX.Common.SharedFunction.CreateFolderCaseNotExists(Schedule);
            }
        }
    }
}
