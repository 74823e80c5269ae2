/*
 * Provides Windows folder-permission helpers and small time-number and date formatting utilities.
 * AddFullControlToCurrentUser checks with HasFullControlToCurrentUser first and writes an
 * inheritable full-control rule for the running account only when none is found; both methods
 * swallow every exception.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using IXTERIX.Common;

namespace IXTERIX.BroadcastServer
{
    class SharedFunction : IXTERIX.Common.SharedFunction
    {
        /// <summary>
        /// フォルダのアクセス権をチェックする。
        /// </summary>
        public static bool HasFullControlToCurrentUser(string folderPath)
        {
            bool result = false;

            try
            {
                // Rules are read as SIDs, including inherited ones, so they compare directly with
                // the current user's SID.
                SecurityIdentifier currentUserSid = WindowsIdentity.GetCurrent().User;

                DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                var dirAcls = dirInfo.GetAccessControl();
                var dirRules = dirAcls.GetAccessRules(true, true,
                    typeof(SecurityIdentifier));

                foreach (FileSystemAccessRule rule in dirRules)
                {
                    // Only an exact match counts: rights equal to FullControl, inherited by both
                    // subfolders and files, no propagation limits, and Allow.
                    if (rule.IdentityReference.Equals(currentUserSid)
                        && rule.FileSystemRights == FileSystemRights.FullControl
                        && (rule.InheritanceFlags & InheritanceFlags.ContainerInherit) == InheritanceFlags.ContainerInherit
                        && (rule.InheritanceFlags & InheritanceFlags.ObjectInherit) == InheritanceFlags.ObjectInherit
                        && rule.PropagationFlags == PropagationFlags.None
                        && rule.AccessControlType == AccessControlType.Allow)
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch
            {
            }

            // An unreadable ACL or a missing folder lands in the empty catch and yields false.
            return result;
        }

        /// <summary>
        /// 実行ユーザーにフォルダのフルコントロールを付与する。
        /// </summary>
        public static void AddFullControlToCurrentUser(string folderPath)
        {
            try
            {
                if (!HasFullControlToCurrentUser(folderPath))
                {
                    SecurityIdentifier currentUserSid = WindowsIdentity.GetCurrent().User;

                    DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                    DirectorySecurity security = dirInfo.GetAccessControl();
                    // Builds the same rule shape the check looks for, so a later call finds it and
                    // writes nothing.
                    FileSystemAccessRule dirRule = new FileSystemAccessRule(
                        currentUserSid,
                        FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow);
                    security.AddAccessRule(dirRule);
                    dirInfo.SetAccessControl(security);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 時刻の数字書式(hmm)を返す。(例)915, 1228, 2359
        /// </summary>
        public static bool TryParseToTimeNumber(string s, out int result)
        {
            bool success = false;

            // result keeps the parsed number even when the range check fails. For example, 1260
            // gives 1260 and false because minute 60 is out of range; 915 and 2359 pass, while
            // 2400 and negatives fail.
            if (int.TryParse(s, out result))
            {
                if (result < 2400 && result >= 0 && result % 100 < 60)
                {
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// 数値が時刻範囲内かどうかを返す。(23～3の場合は深夜範囲として計算する)
        /// </summary>
        public static bool IsTimeNumberInRange(int chk, int start, int end)
        {
            // The range is [start, end), and chk is also tried shifted by one day either way. For
            // a span past midnight, end must exceed 2400: with start 2300 and end 2700, 100 is
            // accepted since 100 + 2400 = 2500.
            if ((chk >= start && chk < end) || (chk - 2400 >= start && chk - 2400 < end) || (chk + 2400 >= start && chk + 2400 < end))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 日時と相対時間を表す文字列を返す
        /// </summary>
        public static string GetDatetimeAndSpanString(DateTime d)
        {
            // A future d gives a negative span, which falls in the minutes branch.
            TimeSpan from = DateTime.Now.Subtract(d);

            string value_span;
            // The formats round the value: 90 minutes gives "1.5時間前", 3.5 days "3.5日前", and 730
            // days "2.0年前", since years use 365-day units.
            if (from.TotalHours < 1) value_span = from.TotalMinutes.ToString("#0分前");
            else if (from.TotalDays < 1) value_span = from.TotalHours.ToString("#0.0時間前");
            else if (from.TotalDays < 365) value_span = from.TotalDays.ToString("#0.0日前");
            else value_span = (from.TotalDays / 365).ToString("#0.0年前");

            return string.Format("{0:yyyy/MM/dd H:mm:ss} ({1})", d, value_span);
        }
    }
}
