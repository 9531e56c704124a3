/*
 * Client for a remote ERP gateway. Each public call turns a bill into JSON, and GetParam builds a
 * URL-encoded form body from it with RSA-protected credentials and, for business methods,
 * AES-encrypted content. ToServer POSTs that body to ApiUrl. A reply is returned raw, unless it
 * carries an AESKey field: that key is then RSA-decrypted with the client private key and used to
 * AES-decrypt the Result field. Encrypt and Descrypt share GetLegalKey and GetLegalIV, so both
 * directions derive the same key bytes and IV, and ToServer returns failures as strings instead of
 * throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.FxS3.Model;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
namespace RALDALIN.SDK.FxS3
{
    public class IxsaVanS3SDK
    {
        protected CookieContainer cookie;
        /// <summary>
        /// Base64 CSP key blob that RSAEncrypt imports to protect the AES key and the app secret;
        /// every request carries at least the encrypted AES key.
        /// </summary>
        protected string serverpublickey = "BgIAAACkAABSU0ExAAQAAAEAAQC5IDEF+VxvxRiqCM45XC7ZKgGKXAe/B3oQSs9+sDJZRI0skn5HpNW9/jsVPT3Ag6RuJEjQVgfnpeJsjCvfr1XhtrKDwDm86tKb9k7f3hzFNT23Vv7mHq2Rnpdkj/DTlItOBDdqA2A9Oc/n39afoE+pQ/S9JwPqTw03fnh9AFCipg==";
        protected string serverPrivatekey = "<SERVER_PRIVATE_KEY>";
        /// <summary>
        /// Key blob that ToServer uses to recover the AES key a response sends in its AESKey field.
        /// </summary>
        protected string clientprivatekey = "<CLIENT_PRIVATE_KEY>";
        protected string clientpublickey = "BgIAAACkAABSU0ExAAQAAAEAAQAJhiLn7du5H+n5Cob7Co+Iutgz7zg543bsjH+Uff/0BM8qrN0k0gPRVv7hoJTZMVnBz/rHJwTIUfxNyYtpkEeOC5I584s6MOnjyIgEpIhIeQdt8jQpYU8alkT9va73Ec8AMSYXDkZs6SyXlJ7Km0y1mcG6Qlk7IpOxvrJiE4aWzQ==";

        public string ApiUrl = "http://127.0.0.1/S3/FxApi/ApiGateway.Gspx";
        public string AppId = "";
        public string Appsecret = "";
        public string Token = "";
        /// <summary>
        /// Symmetric key for request content. It travels RSA-encrypted as the aeskey form field and
        /// is fitted to the AES key length by GetLegalKey.
        /// </summary>
        public string Aeskey = "<AES_KEY>";
        public IxsaVanS3SDK(string fxApiUrl, string appid, string appsecret, string token)
        {
            this.ApiUrl = BuildHttpPath(fxApiUrl);
            this.AppId = appid;
            this.Appsecret = appsecret;
            this.Token = token;
            // One container per instance, so cookies set by one response are sent with later
            // requests from the same object.
            this.cookie = new CookieContainer();
        }

        public IxsaVanS3SDK(IxsaVanS3SDKConfig cfg)
        {
            this.ApiUrl = BuildHttpPath(cfg.APIUrl);

            // Besides the connection settings, this constructor replaces the built-in server
            // public key with the configured one.
            this.serverpublickey = cfg.ServerPublicKey;
            this.AppId = cfg.APPID;
            this.Appsecret = cfg.AppSecret;
            this.Token = cfg.Token;
            this.Aeskey = cfg.AESKey;
        }

        protected string BuildHttpPath(string fxApiSite)
        {
            string path = "http://127.0.0.1/S3/FxApi/ApiGateway.Gspx";
            // Null, empty or whitespace input falls back to the local default gateway URL.
            if (string.IsNullOrWhiteSpace(fxApiSite))
            {
                return path;
            }
            path = path.TrimEnd('/');
            if (fxApiSite.StartsWith("http://") || fxApiSite.StartsWith("https://"))
            {
                path = fxApiSite + "/FxApi/ApiGateway.Gspx";
            }
            else
            {
                path = "http://" + fxApiSite + "/FxApi/ApiGateway.Gspx";
            }
            return path;
        }
        protected virtual string RSAEncrypt(string key, string source)
        {
            // The text is encoded as UTF-16 before encryption with PKCS#1 v1.5 padding (false
            // selects no OAEP), so the receiver must decode UTF-16 too, as RSADncrypt does.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportCspBlob(System.Convert.FromBase64String(key));
            byte[] EncryptByte;

            UnicodeEncoding ByteConverter = new UnicodeEncoding();
            EncryptByte = rsa.Encrypt((ByteConverter.GetBytes(source)), false);
            return System.Convert.ToBase64String(EncryptByte);
        }

        protected string RSADncrypt(string key, string source)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportCspBlob(System.Convert.FromBase64String(key));
            byte[] DecryptByte = rsa.Decrypt(System.Convert.FromBase64String(source), false);

            UnicodeEncoding ByteConverter = new UnicodeEncoding();
            return ByteConverter.GetString(DecryptByte);
        }

        protected virtual string GetParam(object ctx, string apiName)
        {
            // Builds the form body ToServer posts. Which credential and content fields appear
            // depends on the API name.
            IDictionary<string, string> dic = new Dictionary<string, string>();

            dic.Add("appid", AppId.Trim());
            dic.Add("aeskey", RSAEncrypt(serverpublickey, Aeskey.Trim()));
            dic.Add("method", apiName.Trim().ToLower());
            dic.Add("version", "1.2");
            // Uses the current culture's default date and time format.
            dic.Add("timestamp", DateTime.Now.ToString());

            // Both sides are lowercased, so the name match ignores case; the method field is also
            // sent lowercased.
            if (apiName.ToLower() == "FxApi.ApiBinding".ToLower() || apiName.ToLower() == "FxApi.AllocateToken".ToLower() || apiName.ToLower() == "FxApi.RefreshToken".ToLower())
            {
                if (apiName.ToLower() == "FxApi.ApiBinding".ToLower())
                {
                    // Binding sends the JSON unencrypted, with an uppercase 32-character MD5 hex
                    // of that same JSON as sign and the app secret as plain text.
                    var signString = ctx.GetJsonByObj();
                    dic.Add("sign", EncryptHelper.MD5By32(signString).ToUpper());
                    dic.Add("appsecret", Appsecret.Trim());
                    dic.Add("content", signString); //此处不需要加密
                }
                else
                {
                    // AllocateToken and RefreshToken send no token and no content, only the
                    // RSA-encrypted secret.
                    dic.Add("appsecret", RSAEncrypt(serverpublickey, Appsecret.Trim()));
                }
            }
            else
            {
                // Every other method needs a token and sends its JSON AES-encrypted with Aeskey.
                dic.Add("token", Token.Trim());
                dic.Add("appsecret", RSAEncrypt(serverpublickey, Appsecret.Trim()));
                dic.Add("content", Encrypt(ctx.GetJsonByObj(), Aeskey.Trim()));
            }

            dic.Add("userid", "2");

            StringBuilder sPara = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in dic)
            {
                // Values are URL-encoded as UTF-8 and keys are not; the trailing ampersand is
                // trimmed below.
                sPara.Append(kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, Encoding.UTF8) + "&");
            }
            return sPara.ToString().TrimEnd('&');
        }

        protected string Encrypt(string Source, string key)
        {
            using (RijndaelManaged Aes = new RijndaelManaged())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(Source);
                using (MemoryStream Memory = new MemoryStream())
                {
                    // Key and IV come from the same helpers Descrypt uses, so a string encrypted
                    // here decrypts there with the same key text.
                    Aes.Key = GetLegalKey(key);
                    Aes.IV = GetLegalIV();
                    var Encryptor = Aes.CreateEncryptor();
                    CryptoStream cryptoStream = new CryptoStream(Memory, Encryptor, CryptoStreamMode.Write);
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                    // Writes the final padded block; without it the last block would be missing
                    // from the output.
                    cryptoStream.FlushFinalBlock();
                    // MemoryStream.ToArray still returns the buffer after Close.
                    Memory.Close();
                    return Convert.ToBase64String(Memory.ToArray());

                }
            }
        }

        /// <summary>
        /// Generates a throwaway key only to learn the default key length (32 bytes for the default
        /// 256-bit key). For example, "abc" becomes "abc" plus 29 spaces, and longer text is cut to
        /// 32 characters. ASCII encoding gives one byte per character, so the length holds;
        /// non-ASCII characters become '?'.
        /// </summary>
        protected byte[] GetLegalKey(string Key)
        {
            using (RijndaelManaged Aes = new RijndaelManaged())
            {
                string sTemp = Key;
                Aes.GenerateKey();
                int KeyLength = Aes.Key.Length;
                if (sTemp.Length > KeyLength)
                    sTemp = sTemp.Substring(0, KeyLength);
                else if (sTemp.Length < KeyLength)
                    sTemp = sTemp.PadRight(KeyLength, ' ');
                return ASCIIEncoding.ASCII.GetBytes(sTemp);
            }
        }

        /// <summary>
        /// Same fitting as GetLegalKey, applied to fixed text and the IV length (16 bytes for the
        /// default 128-bit block), so every call returns the same IV.
        /// </summary>
        protected byte[] GetLegalIV()
        {
            using (RijndaelManaged Aes = new RijndaelManaged())
            {
                string sTemp = "E4ghj*Ghg7!rNIfb&95GUY86GfghUb#er57HBh(u%g6HJ($jhWk7&!hg4ui%$hjk";
                Aes.GenerateIV();
                int IVLength = Aes.IV.Length;
                if (sTemp.Length > IVLength)
                    sTemp = sTemp.Substring(0, IVLength);
                else if (sTemp.Length < IVLength)
                    sTemp = sTemp.PadRight(IVLength, ' ');
                return ASCIIEncoding.ASCII.GetBytes(sTemp);
            }
        }

        protected string Descrypt(string Source, string key)
        {
            using (RijndaelManaged Aes = new RijndaelManaged())
            {
                // Source must be base64 ciphertext made with the same key text and IV; the
                // StreamReader decodes the plaintext as UTF-8 by default.
                byte[] encryptedData = Convert.FromBase64String(Source);
                using (MemoryStream Memory = new MemoryStream(encryptedData, 0, encryptedData.Length))
                {
                    Aes.Key = GetLegalKey(key);
                    Aes.IV = GetLegalIV();
                    var Decryptor = Aes.CreateDecryptor();
                    CryptoStream cryptoStream = new CryptoStream(Memory, Decryptor, CryptoStreamMode.Read);
                    using (StreamReader reader = new StreamReader(cryptoStream))
                        return reader.ReadToEnd();
                }
            }
        }

        #region 协议规范接口
        public virtual FxERPS3APIBaseResult<FxERPS3APIGatheringBillResult> GatheringBillSave(FxERPS3GatheringBillIndex billInfo)
        {

            // The anonymous wrapper makes the posted JSON an object with a single property named
            // billInfo, and the returned string is parsed into the typed result.
            return ToServer("FxApi.GatheringBill.Save", new
            {
                billInfo
            }).ParseFormJson<FxERPS3APIBaseResult<FxERPS3APIGatheringBillResult>>();
        }
        public virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> SaleBillSave(FxERPS3OrderIndex fxS3Order)
        {

            // Same wrapping, with the property named fxS3Order.
            return ToServer("FxApi.SaleBill.Save", new
            {
                fxS3Order
            }).ParseFormJson<FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>>();
        }
        public virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> SaleOrderBillSave(FxERPS3SaleOrderIndex fxS3Order)
        {

            return ToServer("FxApi.SaleOrderBill.Save", new
            {
                fxS3Order
            }).ParseFormJson<FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>>();
        }
        public virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> SaleBackBillSave(FxERPS3SaleBackIndex billInfo)
        {
           
            return ToServer("FxApi.SaleBackBill.Save", new
            {
                billInfo
            }).ParseFormJson<FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>>();
        }
        #endregion


        #region 保税暴雨专用
        public virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> SaleBackBillSave(FxERPS3SaleBackIndex billInfo,bool isPass)
        {
            throw new Exception("暂未实现！");
        }
        public virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> BuyBillSave(FxERPS3BuyIndex billInfo, bool isPass)
        {
            throw new Exception("暂未实现！");
        }

        public virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> SaleBillSave(FxERPS3SaleIndex billInfo, bool isPass)
        {
            throw new Exception("暂未实现！");
        }
        public virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> BuyBackBillSave(FxERPS3BuyBackIndex billInfo, bool isPass)
        {
            throw new Exception("暂未实现！");
        }
        #endregion
        private bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Accepts the server certificate only when there are no SSL policy errors.
            return errors == SslPolicyErrors.None;
        }

        public string ToServer(string ApiName, object ctxEntity)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiUrl);
                // ServicePointManager settings are static, so the protocol list and the validation
                // callback apply to every request in the application domain, not only this
                // instance.
                if (ApiUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                    request = WebRequest.Create(ApiUrl) as HttpWebRequest;
                    request.ProtocolVersion = HttpVersion.Version11;
                    //这里设置了协议类型。
                }
                // An optional proxy is read from the WebProxy app setting; the true argument
                // bypasses it for local addresses.
                string WebProxy = WebConfigHelper.GetSiteAppSetting("WebProxy");
                if (!string.IsNullOrEmpty(WebProxy))
                {
                    request.Proxy = new WebProxy(WebProxy, true);
                }

                request.CookieContainer = cookie;
                byte[] data = Encoding.UTF8.GetBytes(GetParam(ctxEntity, ApiName));
                request.Method = "POST"; //注意method的值必须大写(或小写,只要保持一致)  
                request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";   //包内容类型,相当于在完整的包中加入Content-Type:...字段  
                request.ContentLength = data.Length;
                // 300000 ms is a five-minute timeout.
                request.Timeout = 300000;
                using (Stream myrequestStream = request.GetRequestStream())
                {
                    myrequestStream.Write(data, 0, data.Length);
                }


                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                {
                    string responseReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("utf-8")).ReadToEnd();

                    Dictionary<string, object> d = responseReader.getJsonDicStr();
                    // A non-empty AESKey marks an encrypted reply: the RSA-decrypted key decrypts
                    // Result, and any other reply body is returned as is.
                    if (!string.IsNullOrEmpty(GetValue<string>(d, "AESKey", string.Empty)))
                    {
                        string aeskey = RSADncrypt(clientprivatekey, GetValue<string>(d, "AESKey", string.Empty));
                        return Descrypt(GetValue<string>(d, "Result", string.Empty), aeskey);
                    }
                    else
                    {
                        return responseReader;
                    }
                }
            }
            catch (WebException webex)
            {
                // With no response, such as on a timeout or a failed connection, only the
                // exception message is returned.
                if (webex.Response == null)
                {
                    return webex.Message;
                }
                // For an HTTP error status with a body, the body text is returned in place of a
                // result.
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)webex.Response)
                {
                    return new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("utf-8")).ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Any other failure also comes back as a message string, so callers see it only
                // when parsing the result fails or gives unexpected values.
                return ex.Message;
            }
        }
        /// <summary>
        /// Returns defaultValue when the key is missing, when the stored value is not a T (the
        /// InvalidCastException is caught) or when the dictionary is null; for example, a numeric
        /// AESKey read as a string gives string.Empty.
        /// </summary>
        protected static T GetValue<T>(Dictionary<string, object> value, string key, T defaultValue)
        {
            try
            {
                object tmp;
                if (value.TryGetValue(key, out tmp))
                    return (T)tmp;
                return defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
