/*
 * Checks whether the current Windows user holds one specific full-control access rule on a folder,
 * and adds that rule when it is absent. AddFullControlToCurrentUser calls
 * HasFullControlToCurrentUser first, so an existing matching rule is not added again. The rule it
 * adds has exactly the shape the check looks for. Check errors come back as false, while add
 * errors are rethrown as a fatal DirectoryException.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace AIM.ScheduleApp
{
    class SharedFunction : IXTERIX.Common.SharedFunction
    {

        /// <summary>
        /// フォルダアクセス権限確認（ログインユーザーに対し）
        /// </summary>
        /// <param name="folderPath">確認フォルダの絶対パス</param>
        /// <returns>True:フルアクセス権限あり</returns>
        public static Boolean HasFullControlToCurrentUser(String folderPath)
        {
            Boolean hasRule = false;
            try
            {
                var currentUserId = WindowsIdentity.GetCurrent().User;

                var dirInfo = new DirectoryInfo(folderPath);
                // Explicit and inherited rules are both read, with identities as SIDs so they can
                // be compared to the current user's SID. Rules granted to groups the user belongs
                // to are not counted.
                foreach (FileSystemAccessRule rule in dirInfo.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    // Userを確認
                    if (rule.IdentityReference.Equals(currentUserId))
                    {
                        // フルコントロールを許可する設定か
                        if (rule.FileSystemRights == FileSystemRights.FullControl)
                        {
                            // サブフォルダやファイルとも継承する設定か
                            if ((rule.InheritanceFlags & InheritanceFlags.ContainerInherit) == InheritanceFlags.ContainerInherit &&
                                (rule.InheritanceFlags & InheritanceFlags.ObjectInherit) == InheritanceFlags.ObjectInherit &&
                                rule.PropagationFlags == PropagationFlags.None &&
                                rule.AccessControlType == AccessControlType.Allow)
                            {
                                // A match needs rights equal to FullControl, both container and
                                // object inheritance, no propagation flags, and Allow.
                                hasRule = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            // Any exception, such as a missing folder or denied ACL read, leaves the result false.
            return hasRule;
        }

        /// <summary>
        /// フォルダにフルコントロール権限を付与
        /// </summary>
        /// <param name="folderPath">対象フォルダの絶対パス</param>
        public static void AddFullControlToCurrentUser(String folderPath)
        {
            try
            {
                // A path that is neither a folder nor a file is left untouched without an error.
                if (Directory.Exists(folderPath))
                {
                    // Checking first avoids writing a duplicate rule.
                    if (!HasFullControlToCurrentUser(folderPath))
                    {
                        var currentUserId = WindowsIdentity.GetCurrent().User;

                        var dirInfo = new DirectoryInfo(folderPath);
                        var directorySecurity = dirInfo.GetAccessControl();

                        // Built with the same rights, flags and type that
                        // HasFullControlToCurrentUser tests, so a later check returns true.
                        var dirAccessRule = new FileSystemAccessRule(
                            currentUserId,
                            FileSystemRights.FullControl,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow
                        );
                        directorySecurity.AddAccessRule(dirAccessRule);

                        // AddAccessRule only changes the in-memory security object.
                        // SetAccessControl writes it to the folder.
                        dirInfo.SetAccessControl(directorySecurity);
                    }
                }
                else if (File.Exists(folderPath))
                {
                    if (!HasFullControlToCurrentUser(folderPath))
                    {
                        var currentUserId = WindowsIdentity.GetCurrent().User;

                        var dirInfo = new DirectoryInfo(folderPath);
                        var directorySecurity = dirInfo.GetAccessControl();
                        var dirAccessRule = new FileSystemAccessRule(
                            currentUserId,
                            FileSystemRights.FullControl,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow
                        );
                        directorySecurity.AddAccessRule(dirAccessRule);
                        dirInfo.SetAccessControl(directorySecurity);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown to the caller as a fatal DirectoryException (code
                // 2019) carrying the path and the original exception.
                throw new DirectoryException(LogLevel.Fatal, 2019, "タッチ端末からアクセスするフォルダにフルコントロール権限を設定できませんでした。", folderPath, ex);
            }
        }

    }
}
