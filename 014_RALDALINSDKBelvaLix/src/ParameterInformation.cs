/*
 * Holds the ERP connection settings and turns any request object into the signed form fields that
 * BaseApi posts. The list constructor reads the URL, the receiving-system id and a JSON list of
 * app configurations from key/value entries, then picks the entry for the given organization.
 * GetDic wraps the request in BaseData with the interface type, serializes it to JSON and
 * Base64-encodes it as UTF-8. It then signs timestamp + data + password with MD5. StringExt
 * supplies the Base64 conversions used here and for decoding replies.
 */
using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.SDK.BelvaLix.Model;
using RALDALIN.SDK.BelvaLix.Param;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.SDK.BelvaLix
{
    /// <summary>
    /// 参数
    /// </summary>
    public class ParameterInformation
    {
        public ParameterInformation()
        {

        }
        /// <summary>
        /// 导购宝的参数
        /// </summary>
        /// <param name="extInfo"></param>
        /// <param name="orgId"></param>
        public ParameterInformation(List<RaldalinExtConfig> extInfo,string orgId="01")
        {
            // A missing key leaves the property null rather than throwing.
            this.Url = extInfo.Find(x => x.KeyWord == EnumIdentification.Url.ToString())?.KeyValue;
            this.ReceivingSystemIdentification = extInfo.Find(x => x.KeyWord == EnumIdentification.ReceivingSystemIdentification.ToString())?.KeyValue;
            var AppConfigstr = extInfo.Find(x => x.KeyWord == EnumIdentification.AppConfig.ToString())?.KeyValue;
            var AppConfigs = AppConfigstr?.ParseFormJson<List<AppConfig>>();
            if (AppConfigs != null)
            {
                // When AppConfig is present, it must hold an entry for orgId: FirstOrDefault
                // returns null when nothing matches, and the next line then throws
                // NullReferenceException. Without an AppConfig entry, AppKey, AppPassword and
                // CorporateInstitutions stay null.
                var AppConfig = AppConfigs.Where(x => x.ErpAppNo == orgId).FirstOrDefault();
                CorporateInstitutions = AppConfig.ErpAppNo;
                AppPassword = AppConfig.ErpAppSecret;
                AppKey = AppConfig.ErpAppId;
            }
        }
        /// <summary>
        /// 该构造函数已经弃用
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="orgId"></param>
        public ParameterInformation(string shopId,string orgId)
        {
            this.ShopId = shopId;
            this.CorporateInstitutions = orgId;
        }
        /// <summary>
        /// Set only by the two-argument constructor and not read elsewhere in this class.
        /// </summary>
        string ShopId { get; }
        /// <summary>
        /// Url地址
        /// </summary>
        public string Url { get; set; }
        public string AppKey { get; set; }
        public string AppPassword { get; set; }
        /// <summary>
        /// Built fresh on each read, so two reads can differ; GetDic uses its own local timestamp
        /// instead.
        /// </summary>
        public string Timestamp
        {
            get { return DateTime.Now.ToString("yyyyMMddHHmmss"); }
        }
        public string Ver { get { return "1"; } }
        /// <summary>
        /// 接收方系统标识
        /// </summary>
        public string ReceivingSystemIdentification { get; set; }
        /// <summary>
        /// 公司机构
        /// </summary>
        public string CorporateInstitutions { get; set; }
        public string Storge { get { return "Storge"; } }
        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string GetSign(string data)
        {
            // Signs with the Timestamp value read at this moment, and the digest comes from
            // SignHelper.GetMD5 rather than Md5Helper.
            return SignHelper.GetMD5(Timestamp + data + AppPassword);
        }
        /// <summary>
        /// 接口参数集合
        /// </summary>
        /// <param name="data"></param>
        /// <param name="interfaceType"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDic<T>(T data, string interfaceType)
        {
            var BaseData = new BaseData<T>() { InterfaceData = data, InterfaceType = interfaceType, ReceivingSystemIdentification = ReceivingSystemIdentification };
            // A single timestamp is taken and used both for the timestamp field and inside the
            // sign, so the two always agree. Example: timestamp T, Base64 data D and password P
            // give sign = uppercase MD5 hex of the UTF-8 text T+D+P.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            return new Dictionary<string, string>() 
            { 
                { "appkey", AppKey },
                {"timestamp",timestamp },
                {"ver", "1" },
                {"data", StringExt.StrToBase64(JsonConvert.SerializeObject(BaseData))},
                { "sign", Md5Helper.GetMd5(timestamp+StringExt.StrToBase64(JsonConvert.SerializeObject(BaseData)) + AppPassword, "UTF-8")}
            };
        }
    }
    public static class StringExt
    {
        /// <summary>
        /// 字符串转base64
        /// </summary>
        /// <param name="str">字符串</param>
        public static string StrToBase64(string str)
        {
            // Null or empty input gives an empty string; otherwise the UTF-8 bytes are
            // Base64-encoded, e.g. hi gives aGk=.
            string strResult = "";
            if (!string.IsNullOrEmpty(str))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(str);
                strResult = Convert.ToBase64String(bytes, 0, bytes.Length);
            }
            return strResult;
        }

        /// <summary>
        /// base64转换为字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Base64ToStr(string str)
        {
            // Null or empty input gives an empty string. Text that is not valid Base64 is logged
            // along with the input and also gives an empty string, so callers cannot tell an empty
            // reply from a bad one.
            try
            {
                string strResult = "";
                if (!string.IsNullOrEmpty(str))
                {
                    var tempByte = Encoding.UTF8.GetBytes(str);
                    byte[] mybyte = Convert.FromBase64String(str);
                    strResult = Encoding.UTF8.GetString(mybyte);
                }
                return strResult;
            }
            catch (Exception ex)
            {
                var log = LogHelper.GetLogger();
                log.Caption = "转码错误";
                log.Content.AppendNewLine(ex.Message);
                log.Content.AppendNewLine(str);
                log.WriteLog(LogType.Error);
                return "";
            }
        }
    }
}
