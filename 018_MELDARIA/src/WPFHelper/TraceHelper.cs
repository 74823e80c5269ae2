/*
 * Prints time-stamped messages to the console, but only after EnableDebugConsole has been called.
 */
using System;

namespace MELDARIA.WPFHelper
{
    public class TraceHelper
    {
        private static Boolean m_bDebugConsole = false;

        public static void EnableDebugConsole()
        {
           
            m_bDebugConsole = true;
        }

        /// <summary>
        /// Returns true whether or not anything was printed. The HH:MM:SS prefix is built only when
        /// the console is enabled.
        /// </summary>
        public static Boolean WriteLineWithTime(String sMessage, Boolean bCritical = false) {

            Func<String> FormatString = () =>
            {
                DateTime dtTime = DateTime.Now;
                return String.Format("{0:D02}:{1:D02}:{2:D02} {3}", dtTime.Hour, dtTime.Minute, dtTime.Second, sMessage);
            };

            if (m_bDebugConsole) {
                Console.WriteLine(FormatString());
            }

            return true;
        }

        public static void WriteLifeTime(Boolean bDestruct, String sMessage, DateTime dtTime)
        {
        }
    }
}
