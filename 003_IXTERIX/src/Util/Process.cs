using System;
using System.IO;
using System.Management;

namespace IXTERIX.Util
{
    /// <summary>
    /// プロセス情報
    /// </summary>
    public static class Process
    {
        /// <summary>
        /// 親プロセスの名前（拡張子なし。サービスとして起動されていれば "services"）を返します。
        /// </summary>
        public static string GetParentProcessName()
        {
            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            int parentId;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = " + pid))
                using (var results = searcher.Get())
                {
                    var e = results.GetEnumerator();
                    e.MoveNext();
                    parentId = Convert.ToInt32(e.Current["ParentProcessId"]);
                }
            }
            else
            {
                // /proc/<pid>/stat: "pid (comm) state ppid ..."
                string stat = File.ReadAllText("/proc/" + pid + "/stat");
                parentId = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
            }
            return System.Diagnostics.Process.GetProcessById(parentId).ProcessName;
        }
    }
}
