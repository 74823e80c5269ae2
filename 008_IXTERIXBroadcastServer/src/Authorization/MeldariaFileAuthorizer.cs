/*
 * Authorizes a license file by passing its path to AuthClient.Authenticate and recording the
 * outcome in the AuthorizerBase state. Request resets CustomData and lets SetAuthorizedResult fill
 * it; on success, SetAuthorizedResult also sets IsAuthorized and the support limit date. Request
 * then raises OnCustomDataChanged and returns IsAuthorized. A BaseException is logged, and the
 * current IsAuthorized is still returned. Any other exception is rethrown as UnknownException,
 * which skips the change notification.
 */
using System;
using System.Collections.Generic;
using MELDARIA.AuthClient;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace IXTERIX.BroadcastServer.Authorization
{
    class MeldariaFileAuthorizer : AuthorizerBase
    {
        public MeldariaFileAuthorizer()
        {
            Name = "MELDARIA File Authorizer";
            Title = "TOAファイル認証";
        }

        public override bool Request(string filePath)
        {
            try
            {
                CustomData.Clear();
                CustomData = new Dictionary<string, IEnumerable<string>>();
                MELDARIA.AuthClient.AuthClient.Authenticate(filePath, SetAuthorizedResult);
            }
            catch (BaseException e)
            {
                CustomData.Add("認証結果:", new List<string>() { "", "ライセンスファイルの認証に失敗しました。" });
                IXTERIX.Logs.Log.WriteException(e);
            }
            catch (Exception e)
            {
                CustomData.Add("認証結果:", new List<string>() { "", "ライセンスファイルの認証に失敗しました。" });
                throw new UnknownException(LogLevel.ERROR, 1800, "認証情報確認中に未定義のエラーが発生しました。", e);
            }
            OnCustomDataChanged();

            return IsAuthorized;
        }

        private void SetAuthorizedResult(ResultCode resultCode, string resultText, Dictionary<string, string> licenseInfo)
        {
            if (resultCode.Equals(ResultCode.OK))
            {
                IsAuthorized = true;
                // support_to is kept twice: as the raw string for display and, parsed with the
                // current culture, as LimitDate.
                LimitDateForDisp = licenseInfo["support_to"].ToString();
                LimitDate = DateTime.Parse(licenseInfo["support_to"].ToString());
                CustomData.Add("認証結果:", new List<string>() { resultCode.ToString(), resultText });
                CustomData.Add("認証期限:", new List<string>() { LimitDateForDisp });
            }
            else
            {
                // On failure only the result row is added, with no limit-date row.
                CustomData.Add("認証結果:", new List<string>() { resultCode.ToString(), resultText });
                // Failures are logged at WARN, and IsAuthorized is left as it was.
                IXTERIX.Logs.Log.WriteEntry(nameof(SetAuthorizedResult), resultText, LogLevel.WARN);
            }
        }
    }
}
