/*
 * Holds the single process-wide license state and drives every license dialog. Auth is used at
 * startup and ReAuth while the program runs. Each one loops between the auth client library's
 * Authenticate, with SetAuthorizedResult as its callback, and a file dialog from SelectPath. The
 * loop ends on success, on a CannotAuth result, or when the user declines. The license file path
 * is read from and written back to the profile key LicenseFilePath. CheckLicenseExpiration reads
 * the support_to entry from LicenseInfo, so it needs a completed authentication. IsShouldCheck
 * detects day changes from the time that Auth first stamps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using MELDARIA.DotNetHelper;
using MELDARIA.AuthClient;
using static IXTERIX.Common.Constz;
using IXTERIX.TouchUi.Properties;

namespace IXTERIX.TouchUi
{
    public class AuthLicense
    {
        /// <summary>
        /// Lazily created by GetAuthLicense; the constructor is private, so that method is the only
        /// way to get an instance.
        /// </summary>
        private static AuthLicense instance;
        public const string CaptionTitle = "多言語放送サービスソフトウェア ライセンス認証";
        /// <summary>
        /// A value of zero ticks means "not stamped yet". Auth sets it on its first call, and
        /// IsShouldCheck then moves it forward one calendar day at a time.
        /// </summary>
        private DateTime _lastCheckTime = new DateTime(0);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private AuthLicense()
        {
            // These defaults matter on the first Auth pass when the stored file does not exist.
            // NotFound is not CannotAuth, so the user sees this text with the Yes/No prompt to
            // pick a file.
            AuthResultTest = "ライセンスファイルが見つかりません。";
            AuthResultCode = MELDARIA.AuthClient.ResultCode.NotFound;
        }

        #region プロパティ
        /// <summary>
        /// 認証成功したかを示す値を取得します。
        /// </summary>
        public bool IsAuthorized { get; private set; }

        /// <summary>
        /// 認証結果を示すコード値を取得します。
        /// </summary>
        public ResultCode AuthResultCode { get; private set; }

        /// <summary>
        /// 認証結果のテキストを取得します。
        /// </summary>
        public string AuthResultTest { get; private set; }

        /// <summary>
        /// 認証成功した時のライセンス情報を取得します。
        /// </summary>
        public Dictionary<string, string> LicenseInfo { get; private set; }

        #endregion

        #region 引数なしメソッド
        /// <summary>
        /// アプリケーション起動時にライセンス認証を実行します。
        /// </summary>
        /// <returns>
        /// 認証に成功したら true、失敗したら false が返ります。
        /// </returns>
        public bool Auth()
        {
            // Only the first call stamps the time, so a later Auth does not reset day-change
            // detection.
            if (this._lastCheckTime.Ticks == 0) this._lastCheckTime = DateTime.Now;

            // Must be reset because SetAuthorizedResult only ever sets true. Without the reset, an
            // earlier success would end the loop at once.
            IsAuthorized = false;
            var path = ProfileHelper.GetProfileString("AIM.TouchUi", "Settings", "LicenseFilePath", Path.Combine(Folder.ProgramDataRoot, "license.xml"));
            // The loop has three exits. Success breaks out and returns true. CannotAuth returns
            // false after a fatal message. Answering anything but Yes returns false.
            while (true)
            {
                //ライセンスのパスが発見できた場合ライセンス認証をおこなう
                if (File.Exists(path))
                {
                    // IsAuthorized is read right after this call, so the result counts only if
                    // SetAuthorizedResult has run by the time Authenticate returns.
                    MELDARIA.AuthClient.AuthClient.Authenticate(path, SetAuthorizedResult);
                    if (IsAuthorized)
                    {
                        // The path is saved only after a success, so the next start tries a file
                        // that has worked.
                        ProfileHelper.WriteProfileString("AIM.TouchUi", "Settings", "LicenseFilePath", path);
                        break;
                    }
                }

                // When the file does not exist, Authenticate is skipped. The branch is then chosen
                // by the code and text left from the previous attempt, or by the constructor
                // defaults.
                if (this.AuthResultCode == ResultCode.CannotAuth)
                {
                    var message = string.Empty +
                        "以下の理由により、アプリケーションの起動に失敗しました。" +
                        string.Format("\n\n{0}", this.AuthResultTest) +
                        "\n\n再セットアップが必要です。このままアプリケーションを終了します。" +
                        "\n\n問題が解決しない場合は、貴社の契約担当部署にお問い合わせください。";

                    System.Windows.MessageBox.Show(message, CaptionTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);

                    return false;
                }
                else
                {
                    var message = string.Empty +
                        "以下の理由により、アプリケーションの起動に失敗しました。" +
                        string.Format("\n\n{0}", this.AuthResultTest) +
                        "\n\n有効なライセンスファイルを指定する場合は「はい」を、\n終了する場合は「いいえ」を押してください。" +
                        "\n\n問題が解決しない場合は、貴社の契約担当部署にお問い合わせください。";

                    //終了するか、有効なパスが選択されるまで無限ループしている
                    if (System.Windows.MessageBox.Show(message, CaptionTitle, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Hand) != System.Windows.MessageBoxResult.Yes)
                        return false;

                    //キャンセルされた場合は、既存のパスに戻す
                    var newpath = SelectPath(path);
                    // A canceled or failed dialog returns null, so the same path is retried on the
                    // next pass and can bring back the same prompt.
                    if (newpath != null) path = newpath;
                }
            }
            // Reached only through the success break.
            return true;
        }

        /// <summary>
        /// アプリケーション起動中にライセンス再認証を実行します。
        /// </summary>
        /// <returns>
        /// 認証に成功したら true、失敗したら false が返ります。
        /// </returns>
        public bool ReAuth(System.Windows.Window owner)
        {
            // The text always says the license has expired, whatever the cause, and it is shown
            // before any file is read.
            var message = "サービスを利用できません。";
            message += "\n\nライセンスの有効期限が切れています。";
            message += "\n\n有効なライセンスファイルを指定する場合は「はい」を、\n終了する場合は「いいえ」を押してください。";
            message += "\n\n問題が解決しない場合は、貴社の契約担当部署にお問い合わせください。";
            //終了するか、有効なパスが選択されるまで無限ループしている
            if (System.Windows.MessageBox.Show(owner, message, CaptionTitle, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Hand) != System.Windows.MessageBoxResult.Yes)
                return false;

            // Unlike Auth, ReAuth shows the file dialog before the first attempt. Canceling it
            // retries the stored path.
            var path = ProfileHelper.GetProfileString("AIM.TouchUi", "Settings", "LicenseFilePath", Path.Combine(Folder.ProgramDataRoot, "license.xml"));

            //キャンセルされた場合は、既存のパスに戻す
            var newpath = SelectPath(path);
            if (newpath != null) path = newpath;

            // Reset for the same reason as in Auth, so the success of the earlier startup check
            // cannot end this loop.
            this.IsAuthorized = false;
            while (true)
            {
                //ライセンスのパスが発見できた場合ライセンス認証をおこなう
                if (File.Exists(path))
                {
                    MELDARIA.AuthClient.AuthClient.Authenticate(path, this.SetAuthorizedResult);
                    if (IsAuthorized)
                    {
                        ProfileHelper.WriteProfileString("AIM.TouchUi", "Settings", "LicenseFilePath", path);
                        message = "ライセンス認証に成功しました。";
                        System.Windows.MessageBox.Show(owner, message, CaptionTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        break;
                    }
                }
                // CannotAuth ends the application path with false. Every other failure code leads
                // to the Yes/No retry below.
                if (this.AuthResultCode == ResultCode.CannotAuth)
                {
                    message = "以下の理由により、ライセンスファイルの読み込みに失敗しました。";
                    message += string.Format("\n\n{0}", this.AuthResultTest);
                    message += "\n\n再セットアップが必要です。このままアプリケーションを終了します。";
                    message += "\n\n問題が解決しない場合は、貴社の契約担当部署にお問い合わせください。";
                    System.Windows.MessageBox.Show(owner, message, CaptionTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return false;
                }
                else
                {
                    message = "以下の理由により、ライセンスファイルの読み込みに失敗しました。";
                    message += string.Format("\n\n{0}", this.AuthResultTest);
                    message += "\n\n有効なライセンスファイルを指定する場合は「はい」を、\n終了する場合は「いいえ」を押してください。";
                    message += "\n\n問題が解決しない場合は、貴社の契約担当部署にお問い合わせください。";
                    //終了するか、有効なパスが選択されるまで無限ループしている
                    if (System.Windows.MessageBox.Show(owner, message, CaptionTitle, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Hand) != System.Windows.MessageBoxResult.Yes)
                        return false;

                    //キャンセルされた場合は、既存のパスに戻す
                    newpath = SelectPath(path);
                    if (newpath != null) path = newpath;
                }
            }
            return true;
        }

        /// <summary>
        /// ライセンスファイル選択のダイアログを表示します。
        /// 認証成功の場合にコールバック関数を呼び出します。
        /// </summary>
        public void SelectLicense(System.Windows.Window owner, Action<ResultCode, string, Dictionary<string, string>> callback)
        {
            // If the dialog is canceled or the chosen file does not exist, nothing happens: no
            // message, no callback, and no state change.
            var oldpath = ProfileHelper.GetProfileString("AIM.TouchUi", "Settings", "LicenseFilePath", Path.Combine(Folder.ProgramDataRoot, "license.xml"));
            //ダイアログでパスを選択する
            var newPath = SelectPath(oldpath);
            if (newPath != null && File.Exists(newPath))
            {
                // The steps run in this order on success: save the path, update the shared state,
                // call the caller's callback, then show the success message. On failure,
                // SetAuthorizedResult is not called, so the current IsAuthorized and LicenseInfo
                // stay as they were.
                Action<ResultCode, string, Dictionary<string, string>> cb = (resultCode, resultText, licenseInfo) =>
                {
                    if (resultCode == ResultCode.OK)
                    {
                        ProfileHelper.WriteProfileString("AIM.TouchUi", "Settings", "LicenseFilePath", newPath);
                        SetAuthorizedResult(resultCode, resultText, licenseInfo);
                        callback(resultCode, resultText, licenseInfo);
                        string message = "ライセンス認証に成功しました。";
                        System.Windows.MessageBox.Show(owner, message, CaptionTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        var message = "以下の理由により、ライセンスファイルの読み込みに失敗しました。";
                        message += string.Format("\n\n{0}", resultText);
                        System.Windows.MessageBox.Show(owner, message, CaptionTitle, System.Windows.MessageBoxButton.OK);
                    }
                };
                // The caller's callback runs only through cb, and only when the result is OK.
                MELDARIA.AuthClient.AuthClient.Authenticate(newPath, cb);
            }
        }
        #endregion

        #region privateメソッド
        /// <summary>
        /// 認証結果を設定する関数
        /// </summary>
        /// <param name="resultCode"></param>
        /// <param name="resultText"></param>
        /// <param name="licenseInfo"></param>
        private void SetAuthorizedResult(ResultCode resultCode, string resultText, Dictionary<string, string> licenseInfo)
        {
            // All three values are overwritten on every result. After a failed attempt in Auth or
            // ReAuth, LicenseInfo therefore holds whatever that attempt reported.
            this.AuthResultCode = resultCode;
            this.AuthResultTest = resultText;
            this.LicenseInfo = licenseInfo;

            // There is no else branch, so this method never sets IsAuthorized back to false.
            // Callers reset it before they authenticate.
            if (resultCode.Equals(ResultCode.OK))
            {
                this.IsAuthorized = true;
            }
        }

        /// <summary>
        /// 認証ファイル選択ダイアログの表示
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string SelectPath(string path)
        {
            // Null stands for both a canceled dialog and an exception while it was shown. Callers
            // treat either case as "keep the current path".
            string rtnPath = null;
            try
            {
                var fileDialog = new System.Windows.Forms.OpenFileDialog();
                fileDialog.DefaultExt = "xml";
                fileDialog.Filter = "license Files(*.xml)|*.xml";

                var dict = new Dictionary<string, int>();
                dict["xml"] = 1;

                // The dialog opens on the current file's folder and name only when that file
                // exists. Otherwise it keeps the dialog's own defaults.
                if (File.Exists(path))
                    {
                    fileDialog.InitialDirectory = Path.GetDirectoryName(path);
                    fileDialog.FileName = Path.GetFileName(path);
                    fileDialog.DefaultExt = Path.GetExtension(path);

                    if (dict.ContainsKey(fileDialog.DefaultExt))
                    {
                        fileDialog.FilterIndex = dict[fileDialog.DefaultExt];
                    }
                }

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    rtnPath = fileDialog.FileName;
                }
            }
                catch (Exception)
                {
                //ダイアログでのパス選択失敗時はnullのまま返還
            }

            return rtnPath;
        }
        #endregion
        #region ライセンス有効期限チェック, Befor Expire Warning
        /// <summary>
        /// Returns -1 when the support date plus 24 hours is before signalTime. It returns the
        /// remaining days, rounded down plus one, when that moment is less than 90 days ahead.
        /// Otherwise it returns 0. Example: if the adjusted date is 10.5 days after signalTime,
        /// 10.5 + 1 = 11.5, which truncates to 11. Any moment less than a day ahead gives 1, so 0
        /// never means "warn". The owner and atFirstTime parameters are not read.
        /// </summary>
        public int CheckLicenseExpiration(System.Windows.Window owner, DateTime signalTime, bool atFirstTime)
        {
            int rtnValue = 0;
            // The result is also 0 when the support_to key is missing or its value does not parse
            // as a date.
            if (this.LicenseInfo.ContainsKey("support_to"))
            {
                var supportDate = DateTime.MinValue;
                if (DateTime.TryParse(this.LicenseInfo["support_to"], out supportDate))
                {
                    // 終了時刻まで再生表示をするオプションがあるため
                    // チェックの時刻を遅らせてあげる
                    supportDate =  supportDate.AddHours(24);

                    //起動時も信号から計測した日時が期限超過していたら終了
                    if (supportDate.ToFileTime() < signalTime.ToFileTime())
                    {
                        rtnValue = -1;
                    }
                    else if (supportDate.ToFileTime() < signalTime.AddDays(90).ToFileTime())
                    {
                        //期限が近いので警告
                        rtnValue = Convert.ToInt32(Math.Truncate(supportDate.Subtract(signalTime).TotalDays + 1));
                    }
                }
            }
            return rtnValue;
        }
        // 日付が切り替わったことを検出する
        public bool IsShouldCheck(DateTime checkTime)
        {
            // Only the calendar date is compared, so many calls on the same day return true at
            // most once. The stored time moves only when the date changes. If Auth never ran, the
            // zero-tick start makes the first call return true.
            var result = _lastCheckTime.Date != checkTime.Date;
            if (result)
            {
                _lastCheckTime = checkTime;
            }
            return result;
        }
        #endregion
        #region static

        /// <summary>
        /// クライアントのインスタンスを取得します。
        /// </summary>
        /// <returns></returns>
        public static AuthLicense GetAuthLicense()
        {
            // Created on first use. Every later call returns the same object.
            if (AuthLicense.instance == null)

            {
                instance = new AuthLicense();
            }

            return instance;
        }
        #endregion

    }
}
