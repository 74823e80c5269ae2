/*
 * Checks a signed XML license file against an embedded RSA public key and the caller's expected
 * values, and returns a Result code. Authenticate drives the flow: ParseInputXML flattens the file
 * into name, value and attribute entries, and RemoveKey takes out the signature entry.
 * CreateLicenseInfo rebuilds the remaining entries into the string that VerifyData checks with
 * SHA-256. After that, the version, support-date and per-parameter checks run in turn. Entries
 * whose crypt attribute is on hold a signature instead of a readable value and are checked with
 * VerifyCryptParam. The non-crypt entries are stored on the instance for GetLicenseInfo once the
 * date checks pass.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace MELDARIA.LicenseAuth
{
    /// <summary>
    /// Outcome of Authenticate. NotFound means a missing file or folder. Invalid covers unreadable
    /// XML, a missing or failing signature, a short version, no version or date data, or a caller
    /// key absent from the license. Expiration means today is outside the support period.
    /// NewerAppVersion means the app's major version exceeds the license's. Inequality means a
    /// caller value does not match.
    /// </summary>
    public enum Result
    {
        OK,
        NotFound,
        Invalid,
        Expiration,
        NewerAppVersion,
        Inequality
    }
    
    /// <summary>
    /// One text-bearing element of the license: its element name, its text, and its attributes
    /// sorted by name, or null when none applied. The sorted order lets CreateLicenseInfo rebuild
    /// the attributes in a repeatable order for signature checking.
    /// </summary>
    public class MELDARIALicenseInfo
    {
        public MELDARIALicenseInfo(String name, String value, SortedDictionary<String, String> option)
        {
            Name = name;
            Value = value;
            Option = option;
        }

        public String Name { get; private set; }
        public String Value { get; private set; }
        public SortedDictionary<String, String> Option { get; private set; }
    }

    public class GalteDor
    {
        /// <summary>
        /// Name-to-value map of the license entries whose crypt option is not on. Authenticate
        /// fills it after the signature, version and date checks pass; until then it is null.
        /// </summary>
        private Dictionary<String, String> m_licenseParams;

        // RSACryptoServiceProvider.ToXmlString(xxx)
        private const String publicKey001 = "<RSAKeyValue><Modulus>tZFTIli8YNGjIMqk4EQ7Gdw+46UiXC2WKXWkNfxCGVB/vp72UXkWeWpdvzRA1qepR5oaiGh/JON6SoAQSt4FCG/Fx/ahBJQuYNNRXOBMdtUJoBFv3WRcVDzZC/jlMYdarxM+Q1l3A1dswi9q4HayHY7ay+h9M3ZZwlClOkgc8zU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// The single source of the verification key. Both the whole-file signature and each crypt
        /// entry are checked against it.
        /// </summary>
        private static String ReadPublicKey()
        {
            return publicKey001;
        }

        /// <summary>
        /// Flattens the XML into a list of entries in document order. It keeps text inside an info
        /// element, plus a signature element found outside info. The name used is the last start
        /// tag seen. Example:
        /// &lt;license&gt;&lt;info&gt;&lt;user&gt;a&lt;/user&gt;&lt;/info&gt;&lt;signature&gt;s&lt;/signature&gt;&lt;/license&gt;
        /// gives [user=a, signature=s]. Errors are logged and passed on so that Authenticate can
        /// map them to a Result.
        /// </summary>
        public static List<MELDARIALicenseInfo> ParseInputXML(String inputFilePath)
        {
            try
            {
                using (XmlTextReader reader = new XmlTextReader(inputFilePath))
                {
                    String current_element = "";
                    SortedDictionary<String, String> current_option = null;

                    List<MELDARIALicenseInfo> licenseInfo = new List<MELDARIALicenseInfo>();
                    List<MELDARIALicenseInfo> current_list = null;
                    
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                current_element = reader.Name;
                                // Entering info turns collection on; text read before its end tag
                                // is added to the result.
                                if (reader.Name == "info")
                                    current_list = licenseInfo;

                                if (reader.AttributeCount > 0)
                                {
                                    // A fresh map is made per element with attributes, so each
                                    // entry keeps its own options.
                                    current_option = new SortedDictionary<String, String>();
                                    reader.MoveToFirstAttribute();
                                    do
                                    { 
                                        current_option[reader.Name] = reader.Value;
                                    } while (reader.MoveToNextAttribute());
                                }
                                break;
                            case XmlNodeType.Text:
                                // Text read while no element name is set, such as text following a
                                // child's end tag, is dropped.
                                if (current_element.Length > 0) {
                                    if (current_list != null)
                                        current_list.Add(new MELDARIALicenseInfo(current_element, reader.Value, current_option));
                                    else if (current_element == "signature")
                                        licenseInfo.Add(new MELDARIALicenseInfo(current_element, reader.Value, current_option));
                                }
                                break;
                            case XmlNodeType.EndElement:
                                // Clearing the name and options at every end tag keeps later text
                                // from being attributed to the element that just closed.
                                current_element = "";
                                current_option = null;
                                if (reader.Name == "info")
                                    current_list = null;
                                break;
                        }
                    }

                    return licenseInfo;
                }
            }
            catch (Exception error)
            {
                MELDARIA.WPFHelper.LoggingHelper.ErrorLog(error);
                throw error;
            }
        }

        /// <summary>
        /// Splits on colons and spaces and drops the empty pieces. Example: "a: b" gives ["a",
        /// "b"].
        /// </summary>
        private static String[] ParseTagInfo(String tagInfo)
        {
            return tagInfo.Split(new char[] {':', ' '}).Where(obj => obj.Length > 0).ToArray();
        }

        /// <summary>
        /// Rebuilds the entries into the exact string the signature covers. Each entry becomes
        /// &lt;name k = "v"&gt;value&lt;/name&gt;, with attributes in sorted key order and a space
        /// around each equals sign, and entries are joined with nothing or with CRLF. Example:
        /// user=a with {crypt=on} becomes &lt;user crypt = "on"&gt;a&lt;/user&gt;. Values are
        /// written as the reader returned them, unescaped, so the signer must build the string the
        /// same way.
        /// </summary>
        private static String CreateLicenseInfo(List<MELDARIALicenseInfo> parameters, Boolean withCRLF, RSACryptoServiceProvider rsa)
        {
            String licenseInfo = "";
                        
            parameters.ForEach((obj) =>
            {
                licenseInfo += String.Format("<{0}", obj.Name);
                if (obj.Option != null)
                {
                    foreach (KeyValuePair<String, String> kvp in obj.Option)
                    {
                        licenseInfo += String.Format(" {0} = \"{1}\"", kvp.Key, kvp.Value);
                    }
                }
                licenseInfo += ">";
                licenseInfo += String.Format("{0}</{1}>", obj.Value, obj.Name);
                
                if (withCRLF)
                    licenseInfo += "\r\n";
            });

            return licenseInfo;
        }

        /// <summary>
        /// Verifies the Base64 signature over the UTF-8 bytes of the rebuilt string with SHA-256.
        /// Bad Base64, a bad key or any other exception is logged and reported as false, so
        /// Authenticate sees only pass or fail.
        /// </summary>
        private static Boolean VerifyData(String publickey, List<MELDARIALicenseInfo> parameters, String signature)
        {
            try
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(publickey);

                String licenseInfo = CreateLicenseInfo(parameters, false, rsa);

                byte[] sig = Convert.FromBase64String(signature);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(licenseInfo), "SHA256", sig);
            }
            catch (Exception error)
            {
                MELDARIA.WPFHelper.LoggingHelper.ErrorLog(error);
            }

            return false;
        }

        /// <summary>
        /// Checks that a crypt entry's stored text is a Base64 SHA-256 signature over exactly the
        /// given plain value. The license therefore carries a signature rather than the value
        /// itself. Any failure returns false.
        /// </summary>
        private static Boolean VerifyCryptParam(String publickey, String param, String signature)
        {   
            try
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(publickey);

                byte[] sig = Convert.FromBase64String(signature);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(param), "SHA256", sig);
            }
            catch (Exception error)
            {
                MELDARIA.WPFHelper.LoggingHelper.ErrorLog(error);
            }

            return false;
        }
        
        /// <summary>
        /// Takes out the first entry with the given name and returns its text, or null if there is
        /// none. Later entries with the same name stay in the list. Removing the signature matters
        /// because the signature cannot be part of the string it signs.
        /// </summary>
        private static String RemoveKey(String key, List<MELDARIALicenseInfo> parameters)
        {
            String value = null;

            MELDARIALicenseInfo info = parameters.FirstOrDefault(obj => obj.Name == key);
            if (info != null)
            {
                value = info.Value;
                parameters.Remove(info);
            }

            return value;
        }

        /// <summary>
        /// True only when the map exists, has the key, and its value is "on" in any letter case. A
        /// null map counts as off.
        /// </summary>
        public static Boolean IsOptionOn(String optionName, SortedDictionary<String, String> option)
        {
            if (option != null
                && option.ContainsKey(optionName)
                 && option[optionName].ToLower() == "on" )
                return true;

            return false;
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the first failure: file access, signature,
        /// app version, support period, then each caller parameter. At least one of app_version or
        /// the support_from/support_to pair must be present; otherwise even a correctly signed
        /// license is Invalid.
        /// </summary>
        public Result Authenticate(String licenseFilePath, String appVersion, Dictionary<String, String> parameters)
        {
            String publickey = ReadPublicKey();
            
            List<MELDARIALicenseInfo> inputParameters = null;

            try
            {
                // A missing file or folder maps to NotFound; any other failure, such as malformed
                // XML, maps to Invalid.
                inputParameters = ParseInputXML(licenseFilePath);
            }
            catch (FileNotFoundException error)
            {
                MELDARIA.WPFHelper.LoggingHelper.ErrorLog(error);
                return Result.NotFound;
            }
            catch (DirectoryNotFoundException error)
            {
                MELDARIA.WPFHelper.LoggingHelper.ErrorLog(error);
                return Result.NotFound;
            } 
            catch (Exception error)
            {
                MELDARIA.WPFHelper.LoggingHelper.ErrorLog(error);
                return Result.Invalid;
            }
            
            // The signature must come out before verification, since only the remaining entries
            // are covered by it.
            String signature = RemoveKey("signature", inputParameters);
            if (signature == null) {
                return Result.Invalid;
            }

            if (!VerifyData(publickey, inputParameters, signature))
            {
                return Result.Invalid;
            }
             

            // Name lookup for the version and date checks. This map includes crypt entries as
            // well.
            Dictionary<String, String> licenseParams = inputParameters.ToDictionary(obj => obj.Name, obj => obj.Value);
            
            Boolean ok = false;

            // App Version
            if (licenseParams.ContainsKey("app_version"))  // has app_version?
            {
                // 0.1.1.2
                String[] appVersionInLicense = licenseParams["app_version"].Split(new char[] { '.' });
                // Both versions need at least two dot-separated parts, but only the first part is
                // compared. Example: license 2.0 with app 3.1 gives NewerAppVersion, while license
                // 3.0 with app 2.9 or 3.9 passes.
                if (appVersionInLicense.Length < 2)
                    return Result.Invalid;

                String[] appVersionInput = appVersion.Split(new char[] { '.' });
                if (appVersionInput.Length < 2)
                    return Result.Invalid;

                Int32 vlicense01 = Convert.ToInt32(appVersionInLicense[0]);
                Int32 vinput01 = Convert.ToInt32(appVersionInput[0]);
                if (vlicense01 < vinput01)
                {
                    return Result.NewerAppVersion;
                }
                ok = true;
            }

            // Support Period
            if (licenseParams.ContainsKey("support_from")  // has support_from?
                && licenseParams.ContainsKey("support_to")) // has support_to?
            {
                // yyyy-mm-dd
                DateTime now = DateTime.Now;

                // Dates are parsed in the current culture and compared with local time. Support
                // fails before support_from. Because one day is added to support_to, a support_to
                // of day D still passes until midnight at the end of D.
                DateTime from = DateTime.Parse(licenseParams["support_from"]);
                if (now < from)
                {
                    return Result.Expiration;
                }

                DateTime to = DateTime.Parse(licenseParams["support_to"]);
                if (now > to.AddDays(1))
                {
                    return Result.Expiration;
                }
                ok = true;
            }

            // ok is set only by the version block or the date block, so a license with neither is
            // rejected.
            if (!ok)
            {
                return Result.Invalid;
            }

            // Crypt entries are left out because their value is a signature, not readable data.
            // The map is stored before the parameter loop, so GetLicenseInfo returns it even when
            // this call then returns Invalid or Inequality.
            m_licenseParams = inputParameters.Where(obj => !IsOptionOn("crypt", obj.Option)).ToDictionary(obj => obj.Name, obj => obj.Value);

            // Every caller key must appear in the license. Plain entries match on equal text or on
            // a * wildcard. Crypt entries match when their signature covers the caller's value or
            // the string *. Example: a plain host=* accepts any host, while a crypt entry signed
            // over "abc" accepts only "abc".
            foreach (KeyValuePair<String, String> kvp in parameters)
            {
                String keyname = kvp.Key;

                // First entry with this name, matching how RemoveKey picks.
                MELDARIALicenseInfo param = inputParameters.FirstOrDefault(obj => obj.Name == keyname);
                if (param == null)
                    return Result.Invalid;

                if (!IsOptionOn("crypt", param.Option))
                {
                    if (param.Value == kvp.Value || param.Value == "*")
                         continue;

                    return Result.Inequality;
                }

                if (!VerifyCryptParam(publickey, kvp.Value, param.Value))
                {
                    if (!VerifyCryptParam(publickey, "*", param.Value))
                        return Result.Inequality;
                }
            }


            return Result.OK;
        }


        /// <summary>
        /// Returns the stored map itself, not a copy, so changes made by a caller show up here. It
        /// is null until Authenticate passes its date checks.
        /// </summary>
        public Dictionary<String, String> GetLicenseInfo()
        {
            return m_licenseParams;
        }
    }
}
