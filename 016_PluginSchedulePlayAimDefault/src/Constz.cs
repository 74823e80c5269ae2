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
        /// Paths are fixed when the class first loads.
        /// </summary>
        internal class Folder : IXTERIX.Common.Constz.Folder
        {
            public static string PluginRoot = System.IO.Path.GetDirectoryName(SharedFunction.GetDllPath(System.Reflection.Assembly.GetExecutingAssembly()));
            public static string DataShared = Path.Combine(PluginRoot, "DataShared");
            /// <summary>
            /// Machine-wide data, e.g. C:\ProgramData\MELDARIA\AIM\Schedule on a default install.
            /// </summary>
            public static string ProgramData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MELDARIA\AIM");
            public static string Schedule = Path.Combine(ProgramData, @"Schedule");
        }
    }
}
