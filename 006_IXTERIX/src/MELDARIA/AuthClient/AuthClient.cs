/*
 * Checks a license file by loading a GalteDor assembly by strong name and calling its Authenticate
 * method through reflection, once for each Ethernet or Wi-Fi MAC address found on the machine. The
 * public Authenticate collects the addresses, runs the per-address loop, turns the resulting
 * Result into a Japanese message, and passes the code, the message and the collected license info
 * to a callback. Result holds the overall code plus an optional field name and code saying which
 * license entry was missing or did not match. License info returned by GalteDor is merged into one
 * dictionary that is shared across all attempts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;

namespace MELDARIA.AuthClient
{
    /// <summary>
    /// With the one-argument constructor Detail stays at default(KeyValuePair), so Detail.Key is
    /// null.
    /// </summary>
    public class Result
    {
        public Result(ResultCode resultCode)
        {
            this.ResultCode = resultCode;
        }
        /// <summary>
        /// resultCode is the overall outcome, while name and result name the field that decided it,
        /// e.g. ("productname", NotFound).
        /// </summary>
        public Result(ResultCode resultCode, string name, ResultCode result)
        {
            this.ResultCode = resultCode;
            this.Detail = new KeyValuePair<string, ResultCode>(name, result);
        }

        /// <summary>
        /// 結果
        /// </summary>
        public ResultCode ResultCode { get; private set; }

        /// <summary>
        /// 詳細
        /// ResuleCode内でまったくNGだった場合に表示する
        /// </summary>
        public KeyValuePair<string, ResultCode> Detail { get; private set; }
    }

    public class AuthClient
    {
        #region 認証内容隠ぺい用定数
        // 下記定数のVersionの値とGalteDor側のBuild&Revisionを合わせる必要がある。
        // PublicKeyTokenは本家プロダクトキーと対となるように設定されたトークン。
        private const string s_version = "1.0.0.3";
        /// <summary>
        /// Together with s_version this forms the strong name passed to Assembly.Load; if no
        /// assembly with that identity can be loaded, the load throws and the result is CannotAuth.
        /// </summary>
        private const string s_publicKeyToken = "5fe7dc571c804d35";
        #endregion

        #region プライベート

        #region アセンブリ認証
        /// <summary>
        /// アセンブリ認証
        /// </summary>
        /// <param name="version">アセンブリバージョン</param>
        /// <param name="publicKeyToken">公開キートークン</param>
        /// <param name="licenseFilePath">ライセンスファイルパス</param>
        /// <param name="appVersion">アプリケーションバージョン</param>
        /// <param name="parameters">認証データ辞書</param>
        /// <param name="licenseInfo">戻り値で返却する情報格納辞書</param>
        /// <returns>認証結果</returns>
        static ResultCode Authenticate(string version,
            string publicKeyToken, string licenseFilePath, string appVersion, Dictionary<string, string> parameters, Dictionary<string, string> licenseInfo)
        {
            // メソッド名
            const string method_name = "Authenticate";

            // Any exception here, including a failed load, a failed invoke or a result string with
            // no mapping, is written to the console and ends in CannotAuth.
            try
            {
                // アセンブリをロードする
                var loadedAssembly = Assembly.Load(string.Format("GalteDor, Version={0}, Culture=neutral, PublicKeyToken={1}", version, publicKeyToken));
                // アセンブリのロードに失敗
                if (loadedAssembly == null)
                {
                    return ResultCode.CannotAuth;
                }

                // クラスを取得
                var authType = loadedAssembly.GetType("MELDARIA.LicenseAuth.GalteDor");
                // クラスのロードに失敗
                if (authType == null) 
                {
                    return ResultCode.CannotAuth;
                }

                // 認証メソッドを取得
                var authMehod = authType.GetMethod(method_name);
                // メソッドのロードに失敗
                if (authMehod == null)
                {
                    return ResultCode.CannotAuth;
                }

                // インスタンスを生成
                var instance = Activator.CreateInstance(authType);

                // パラメータを設定
                object[] methodParams = new object[] { licenseFilePath, appVersion, parameters };

                // メソッドを実行して結果を取得
                var result = authMehod.Invoke(instance, methodParams);
                // 未定義の場合は認証自体が無理だったと判断し、CannotAuthを返す。
                if (result == null)
                {
                    return ResultCode.CannotAuth;
                }
                // 名前文字列と認証結果のマッピングを作成
                var resultCodeMap = new Dictionary<string, ResultCode>();
                resultCodeMap["OK"] = ResultCode.OK;
                resultCodeMap["NotFound"] = ResultCode.NotFound;
                resultCodeMap["Invalid"] = ResultCode.Invalid;
                resultCodeMap["Expiration"] = ResultCode.Expiration;
                resultCodeMap["NewerAppVersion"] = ResultCode.NewerAppVersion;
                resultCodeMap["Inequality"] = ResultCode.Inequality;

                // ライセンスの情報取得
                if (licenseInfo != null)
                {
                    // GetLicenseInfo is optional; if the method is missing or does not return a
                    // Dictionary<string,string>, licenseInfo is left unchanged.
                    var authInfoMethod = authType.GetMethod("GetLicenseInfo");
                    if (authInfoMethod != null)
                    {
                        var info = authInfoMethod.Invoke(instance, null) as Dictionary<string, string>;
                        if (info != null)
                        {
                            // The code is chosen by the string form of the invoke result; a name
                            // outside the six mapped ones throws KeyNotFoundException, which the
                            // catch turns into CannotAuth.
                            var resultCode = resultCodeMap[result.ToString()];
                            // License info is merged for every mapped code except NotFound.
                            switch (resultCode)
                            {
                                case ResultCode.OK:
                                case ResultCode.Invalid:
                                case ResultCode.Expiration:
                                case ResultCode.NewerAppVersion:
                                case ResultCode.Inequality:
                                    // Ref型なので各キーの値を入れ替えるように代入
                                    foreach (var item in info)
                                    {
                                        // Existing keys are overwritten, so after several address
                                        // attempts licenseInfo holds the values from the latest
                                        // call.
                                        if (!licenseInfo.ContainsKey(item.Key))
                                        {
                                            licenseInfo.Add(item.Key, item.Value);
                                        }
                                        else
                                        {
                                            licenseInfo[item.Key] = item.Value;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }

                // 名前文字列と認証結果のマッピングから結果を返す。
                return resultCodeMap[result.ToString()];

            }
            catch (Exception e)
            {
                Console.Write(e.Message);
            }
            return ResultCode.CannotAuth;
        }

        /// <summary>
        /// アセンブリ認証
        /// </summary>
        /// <param name="licenseFilePath">ライセンスファイルパス</param>
        /// <param name="appVersion">アプリケーションバージョン</param>
        /// <param name="authInfo">認証データ辞書</param>
        /// <param name="licenseInfo">戻り値で返却する情報格納辞書</param>
        /// <returns>認証結果</returns>
        static ResultCode Authenticate(string licenseFilePath, string appVersion, Dictionary<string, string> authInfo, Dictionary<string, string> licenseInfo)
        {
            // 認証アセンブリのバージョンと公開キートークンでアセンブリロード
            return Authenticate(s_version, s_publicKeyToken, licenseFilePath, appVersion, authInfo, licenseInfo);
        }
        #endregion

        /// <summary>
        /// アセンブリファイルのバージョンを取得する.
        /// </summary>
        /// <returns></returns>
        public static FileVersionInfo GetFileVersion()
        {
            // GetCallingAssembly gives the assembly that called GetFileVersion; here that is the
            // assembly holding AuthClient, and its file version is sent as the application
            // version.
            Assembly ass = System.Reflection.Assembly.GetCallingAssembly();
            return FileVersionInfo.GetVersionInfo(ass.Location);
        }

        /// <summary>
        /// MACアドレスリストを使用して総当たりで認証
        /// </summary>
        /// <param name="licenseFilePath">ライセンスファイルパス</param>
        /// <param name="aryMacAddress">MACアドレスリスト</param>
        /// <param name="licenseInfo">戻り値で返却する情報格納辞書</param>
        /// <returns></returns>
        static Result Authenticate(string licenseFilePath, List<byte[]> aryMacAddress, Dictionary<string, string> licenseInfo)
        {
            // 列挙された値でそれぞれ認証を行う
            foreach (var address in aryMacAddress)
            {
                // A fresh dictionary is made for each address, so each call sends only that one
                // device code.
                var authInfo = new Dictionary<string, string>();

                // mac addressを設定する
                authInfo["productname"] = "ai-200ml";
                // Writes the first six bytes as uppercase two-digit hex separated by colons, e.g.
                // bytes 0x0A,0x1B,0x2C,0x3D,0x4E,0x5F give "0A:1B:2C:3D:4E:5F".
                authInfo["authdevicecode"] = String.Format("{0:X02}:{1:X02}:{2:X02}:{3:X02}:{4:X02}:{5:X02}", address[0], address[1], address[2], address[3], address[4], address[5]);

                // 認証を行う
                ResultCode resultCode = Authenticate(licenseFilePath, AuthClient.GetFileVersion().FileVersion, authInfo, licenseInfo);

                // エラー以外が返ってきたら、終了
                if (ResultCode.Inequality != resultCode)
                {
                    // Any code other than Inequality ends the loop at once, so OK, Invalid,
                    // Expiration or CannotAuth from the first address is final.
                    return new Result(resultCode);
                }
                // 判定に必要なkeyがなかった場合は、ライセンスファイルが対象外とし、終了
                if (!licenseInfo.ContainsKey("productname"))
                {
                    // When an Inequality comes back, productname and authdevicecode are checked in
                    // order; the first one missing or differing decides the Detail.
                    return new Result(resultCode, "productname", ResultCode.NotFound);
                }
                // プロダクト名が一致しない場合は、ライセンスファイルが対象外とし、終了
                if (licenseInfo["productname"] != authInfo["productname"])
                {
                    return new Result(resultCode, "productname", ResultCode.Inequality);
                }
                // 判定に必要なkeyがなかった場合は、ライセンスファイルが対象外とし、終了
                if (!licenseInfo.ContainsKey("authdevicecode"))
                {
                    // If the product name matches and a device code is present, the mismatch is
                    // taken to be the address itself, and the loop moves on to the next one.
                    return new Result(resultCode, "authdevicecode", ResultCode.NotFound);
                }
            }
            // 上記すべてでInequalityを返した場合は認証失敗
            return new Result(ResultCode.Inequality, "authdevicecode", ResultCode.Inequality);
        }

        /// <summary>
        /// MACアドレスのリスト(総当たり認証時に使うリスト)を取得する.
        /// </summary>
        /// <returns>MACアドレスリスト</returns>
        static List<byte[]> GetMACAddressList()
        {
            // 返却用リストを作成 
            List<byte[]> result_info = new List<byte[]>();
            // ネットワークインターフェイスを全件取得 
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // ネットワークインターフェイスタイプを取得
                var iface_type = ni.NetworkInterfaceType;
                // ネットワークインターフェイスタイプがイーサネット(ケーブル)、IEEE 802.11無線以外は除外する
                if (iface_type != NetworkInterfaceType.Ethernet &&
                    iface_type != NetworkInterfaceType.Wireless80211)
                {
                    // Other interface types, such as loopback or tunnel adapters, are skipped.
                    continue;
                }
                // 物理アドレスを取得 
                var phyAddress = ni.GetPhysicalAddress();
                // PhysicalAddress.ToString gives the hex digits with no separators; an empty
                // string means the interface has no address, and such interfaces are left out.
                var address = phyAddress.ToString();
                // 物理アドレスの文字列が1以上の場合はMACアドレスリストに加える
                if (0 < address.Length)
                {
                    result_info.Add(phyAddress.GetAddressBytes());

                    // trace出力
                    Console.WriteLine(ni.Name);
                    Console.WriteLine(ni.Description);
                    Console.WriteLine(address);
                }
            }
            
            // 作成したMACアドレスのリストを返す
            return result_info;
        }

        #endregion

        #region パブリック
        /// <summary>
        /// アセンブリ認証
        /// </summary>
        /// <param name="licenseFilePath">ライセンスファイルパス</param>
        /// <param name="callback">認証実行後のコールバック</param>
        public static void Authenticate(string licenseFilePath, Action<ResultCode, string, Dictionary<string, string>> callback)
        {
            // Checked in this order when the result is Invalid; the first missing key names the
            // message.
            var requiredKey = new string[] { "productname", "authdevicecode" };

            // 戻り値で返却する情報格納用のハッシュテーブルを作成
            var info = new Dictionary<string, string>();

            // MACアドレスリスト作成
            var macaddressList = AuthClient.GetMACAddressList();

            // 認証実行
            var result = Authenticate(licenseFilePath, macaddressList, info);

            // 戻り値の結果ごとに処理を実施
            var message = "";
            // Each code maps to one message; if message stays empty, the callback is not called at
            // all.
            switch (result.ResultCode)
            {
                case ResultCode.OK:
                    message = "認証に成功しました。";
                    break;

                case ResultCode.NotFound:
                    message = "ライセンスファイルが見つかりません。";
                    break;

                case ResultCode.Invalid:
                    // Invalid with no license info gives a generic failure message. Otherwise the
                    // first missing required key is named; if both keys are present, message stays
                    // empty.
                    if (info.Count == 0)
                    {
                        message = "ライセンスファイルの認証に失敗しました。";
                    }
                    else
                    {
                        foreach (var item in requiredKey)
                        {
                            if (!info.ContainsKey(item))
                            {
                                var name = "";
                                var body = "";
                                // プロダクト名の値が見つからない場合はエラー対象とする
                                if (item == "productname")
                                {
                                    name = "プロダクト名";
                                }
                                else if (item == "authdevicecode")
                                {
                                    name = "認証用MACアドレス";
                                }
                                if (name.Length > 0)
                                {
                                    body = "がライセンスファイル内にありません。";
                                    if (name.Length > 0)
                                    {
                                        message = name + body;
                                        // This break leaves only the foreach; the case's own break
                                        // follows after it.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;

                case ResultCode.Expiration:
                    message = string.Format("ライセンスの有効期限が切れています。");
                    break;

                case ResultCode.NewerAppVersion:
                    message = string.Format("ライセンス認証できないアプリケーションバージョンです。");
                    break;

                case ResultCode.CannotAuth:
                    message = "認証用ライブラリのロードに失敗しました。";
                    break;

                // Covers Inequality and any other unlisted code. Detail names the field and
                // whether it was missing or different, e.g. (Inequality, "productname", NotFound)
                // gives "プロダクト名がライセンスファイル内にありません。".
                default:
                    // Resultから詳細な結果が取れる場合はこちらを使用する
                    if (result.Detail.Key.Length > 0)
                    {
                        var name = "";
                        var body = "";
                        if (result.Detail.Key == "productname")
                        {
                            name = "プロダクト名";
                        }
                        else if (result.Detail.Key == "authdevicecode")
                        {
                            name = "認証用MACアドレス";
                        }
                        if (result.Detail.Value == ResultCode.NotFound)
                        {
                            body = "がライセンスファイル内にありません。";
                        }
                        else if (result.Detail.Value == ResultCode.Inequality)
                        {
                            body = "が一致しません。";
                        }
                        // nameが空で無ければmessageを作る
                        if (name.Length > 0)
                        {
                            message = name + body;
                        }
                    }
                    break;
            }
            // callbackが空でなく、メッセージがあれば通知する
            if ((callback != null) && (message.Length > 0))
            {
                // info holds whatever GetLicenseInfo returned during the attempts and may be
                // empty.
                callback(result.ResultCode, message, info);
            }
        }
        #endregion


    }
}
