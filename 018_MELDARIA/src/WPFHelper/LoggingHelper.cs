/*
 * Writes error and plain log lines to daily text files in a company\app\LOG folder under the
 * all-users application data folder, with names taken from ProfileHelper. ErrorLog sends the
 * message and stack trace both to Trace listeners and to an err-prefixed file; WriteLogWithTime
 * and the public WriteLog write to the plain file. Each file write goes through the private
 * WriteLog, which creates the folder on demand, appends one line and, for a new file, grants the
 * Users group modify rights. SaveLog and GetLoggingDirPath use the app folder that contains LOG.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.VisualBasic.FileIO;

using Microsoft.Win32;

namespace MELDARIA.WPFHelper
{
    public class LoggingHelper
    {
        /// <summary>
        /// Switch checked before each file write; it is private and only read in this class.
        /// </summary>
        private static Boolean m_bWriteLog = true;
        private const String m_sSubDir = "LOG";

        /// <summary>
        /// The message and the stack trace become two separate timestamped lines in the error file.
        /// </summary>
        public static void ErrorLog(Exception error) {
            Trace.TraceError("Message : {0}", error.Message);
            Trace.TraceError("\n{0}", error.StackTrace);

            WriteLog(error.Message, true, true);

            WriteLog(error.StackTrace, true, true);

        }

        public static void ErrorLog(String sErrorMessage) {
            Trace.TraceError("Message : {0}\n", sErrorMessage);
            WriteLog(sErrorMessage, true, true);
        }

        /// <summary>
        /// Builds &lt;CommonApplicationData&gt;\&lt;CompanyName&gt;\&lt;exe name without
        /// extension&gt;\&lt;sNewDir&gt;\ with a trailing backslash, and creates it with its
        /// parents if absent. It returns "" when the folder still does not exist afterwards, which
        /// WriteLog treats as skip. Example: for App.exe and LOG it yields ...\MELDARIA
        /// Corporation\App\LOG\.
        /// </summary>
        public static String CreateSubFolderAtProgramData(String sNewDir)
        {
            String companyPath = ProfileHelper.CompanyName;

            String applicationPath = Path.GetFileNameWithoutExtension(ProfileHelper.GetAppPath());
            String agentDir = String.Format("{0}\\{1}\\{2}", companyPath, applicationPath, sNewDir);
            String commonDir = ProfileHelper.GetProgramDataDirectory();

            String sFolder = String.Format("{0}\\{1}\\", commonDir, agentDir);

            if (!Directory.Exists(sFolder))
            {
                DirectoryInfo dir = new DirectoryInfo(commonDir);

                if (dir != null)
                {
                    dir.CreateSubdirectory(agentDir);
                }

                if (!Directory.Exists(sFolder))
                {
                    return "";
                }
            }

            return sFolder;
        }

        private static void WriteLog(String sLogText, Boolean bError, Boolean bWithTime)
        {
            if (!m_bWriteLog)
                return;

            String sFolder = CreateSubFolderAtProgramData(m_sSubDir);
            if (sFolder.Length < 1)
                return;

            DateTime dtTime = DateTime.Now;
            // The name is logYYYYMMDD.txt with zero-padded parts, or errlogYYYYMMDD.txt for
            // errors, giving one file per day per kind.
            String sFilename = String.Format("log{0:D04}{1:D02}{2:D02}.txt", dtTime.Year, dtTime.Month, dtTime.Day);
            if (bError) {
                sFilename = "err" + sFilename;
            }

            String sFilePath = Path.Combine(sFolder, sFilename);

            String sOutputText;
            if ( bWithTime )
            {
                // The prefix is a 24-hour HH:MM:SS time from the same timestamp used for the file
                // name.
                sOutputText = String.Format("{0:D02}:{1:D02}:{2:D02} {3}", dtTime.Hour, dtTime.Minute, dtTime.Second, sLogText);
            }
            else {
                sOutputText = String.Format("{0}", sLogText);
            }

            // Write and permission errors in this block are swallowed, so they do not reach the
            // caller.
            try
            {
                // Existence is checked before writing because the StreamWriter creates the file;
                // after that, the new file can no longer be told apart from an old one to set its
                // rule once.
                Boolean bCreated = false;
                if (!File.Exists(sFilePath))
                    bCreated = true;

                StreamWriter writer = new StreamWriter(sFilePath, true); // does appending.
                writer.WriteLine(sOutputText);
                writer.Close();

                // set users access right.
                if ( bCreated ) {
                    FileInfo fileInfo = new FileInfo(sFilePath);
                    if (fileInfo != null) {
                        FileSecurity fileSecurity = fileInfo.GetAccessControl();
                        // Gives the local Users group modify rights so that other accounts running
                        // the app can append to the same shared file.
                        fileSecurity.AddAccessRule(new FileSystemAccessRule("Users", FileSystemRights.Modify, AccessControlType.Allow));
                        fileInfo.SetAccessControl(fileSecurity);
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        public static void WriteLogWithTime(String sLogText)
        {
            WriteLog(sLogText, false, true);
        }

        public static void WriteLog(String sLogText)
        {
            WriteLog(sLogText, false, false);
        }

        /// <summary>
        /// Copies the whole application folder, LOG included, to the destination with the shell's
        /// progress and error dialogs. Cancelling does nothing further.
        /// </summary>
        public static void SaveLog(String sDestinationPath) {
            String applicationPath = Path.GetFileNameWithoutExtension(ProfileHelper.GetAppPath());
            String commonDir = ProfileHelper.GetProgramDataDirectory();

            FileSystem.CopyDirectory(String.Format("{0}\\{1}\\{2}\\", commonDir, ProfileHelper.CompanyName, applicationPath), sDestinationPath, UIOption.AllDialogs, UICancelOption.DoNothing);
        }

        /// <summary>
        /// The same folder SaveLog copies, which is the parent of LOG.
        /// </summary>
        public static String GetLoggingDirPath()
        {
            String applicationPath = Path.GetFileNameWithoutExtension(ProfileHelper.GetAppPath());
            String commonDir = ProfileHelper.GetProgramDataDirectory();

            return String.Format("{0}\\{1}\\{2}\\", commonDir, ProfileHelper.CompanyName, applicationPath);
        }
    }    
}
