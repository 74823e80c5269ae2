/*
 * Authorizes unconditionally for debugging. Request ignores the file path, sets an unlimited limit
 * date with a fixed display string, and sets IsAuthorized to true. It then fills CustomData with
 * nine fixed placeholder rows before raising OnCustomDataChanged.
 */
using System;
using System.Collections.Generic;

namespace IXTERIX.BroadcastServer.Authorization
{
    class NullAuthorizer : AuthorizerBase
    {
        public NullAuthorizer()
        {
            Name = "Null Authorizer (DEBUG ONLY)";
            Title = "無条件承認";
        }

        public override bool Request(string filePath)
        {
            // DateTime.MaxValue is never earlier than any other DateTime, so comparisons against
            // this limit never find it passed.
            LimitDate = DateTime.MaxValue;
            LimitDateForDisp = "無期限";
            IsAuthorized = true;
            CustomData.Clear();
            CustomData = new Dictionary<string, IEnumerable<string>>();
            // Each row's list holds its number and that number prefixed to the same note, so 備考2:
            // gets "2" and "2" plus the note. The keys must be unique, or Add throws.
            CustomData.Add("契約:", new List<string>() { "1", "1" + "デバッグのため、動作承認を行いません。" });
            CustomData.Add("備考2:", new List<string>() { "2", "2" + "デバッグのため、動作承認を行いません。" });
            CustomData.Add("備考3:", new List<string>() { "3", "3" + "デバッグのため、動作承認を行いません。" });
            CustomData.Add("備考4:", new List<string>() { "4", "4" + "デバッグのため、動作承認を行いません。" });
            CustomData.Add("備考5:", new List<string>() { "5", "5" + "デバッグのため、動作承認を行いません。" });
            CustomData.Add("備考6:", new List<string>() { "6", "6" + "デバッグのため、動作承認を行いません。" });
            CustomData.Add("備考7:", new List<string>() { "7", "7" + "デバッグのため、動作承認を行いません。" });
            CustomData.Add("備考8:", new List<string>() { "8", "8" + "デバッグのため、動作承認を行いません。" });
            CustomData.Add("備考9:", new List<string>() { "9", "9" + "デバッグのため、動作承認を行いません。" });
            OnCustomDataChanged();

            return IsAuthorized;
        }
    }
}
