/*
 * Reports a directory problem, putting the folder path in Data and, when a Windows security
 * identifier is given, its SID string and account name.
 */
using System;
using System.Web;
using System.Security.Principal;

using IXTERIX.Logs;

namespace IXTERIX.Exceptions {
    public class DirectoryException : BaseException {

        public DirectoryException(LogLevel level, int id, string message, string folder) : this(level, id, message, folder, null) {
        }

        public DirectoryException(LogLevel level, int id, string message, string folder, System.Exception inner) : this(level, id, message, folder, null, inner) {
        }

        public DirectoryException(LogLevel level, int id, string message, string folder, SecurityIdentifier currentUser, System.Exception inner) : base(level, id, message, inner) {
            this.Data.Add("directory", folder);

            if (currentUser != null) {
                // Translating the SID can fail, for example for an unmapped account, and 'user'
                // may already have been set by the base. Either failure is swallowed, which leaves
                // 'sid' in Data without 'user'.
                try {
                    this.Data.Add("sid", currentUser.ToString());
                    this.Data.Add("user", currentUser.Translate(typeof(NTAccount)).Value);
                } catch {
                }
            }
        }
    }
}
