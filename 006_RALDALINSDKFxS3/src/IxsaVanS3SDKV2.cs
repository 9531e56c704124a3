/*
 * Wraps the base SDK client with a version 2.0 request format and turns version 2 replies back
 * into the base result types. GetParam serializes a request object to JSON and builds a
 * URL-encoded form body around it: credential and format fields, an MD5 sign over the fields added
 * before it, then the method name, AES key, user id and, for most calls, the token. Sign and
 * GetSignContent are a second signing path: keys are sorted, blank pairs dropped, an optional
 * secret appended, the string logged through writeLog with the secret masked, then hashed. Each
 * bill method picks an API name (a Save endpoint, or a Pass endpoint when isPass is true) and
 * sends the bill through the inherited ToServer. It then maps the reply: a code other than
 * "success" becomes Code 1 with the reply's message as the only error, while success unwraps the
 * nested Content JSON into Result and Errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using System.Web;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.Encrypt;
using RALDALIN.SDK.FxS3.Model;

namespace RALDALIN.SDK.FxS3
{
    /// <summary>
    /// Reads AppId, Appsecret, Aeskey and Token from the base class and sends every bill through
    /// the base's ToServer; the members below replace the base request building and reply parsing
    /// for the version 2 protocol.
    /// </summary>
    public class IxsaVanS3SDKV2 : IxsaVanS3SDK
    {
        /// <summary>
        /// All four values go straight to the base constructor with no checks here; if AppId, Token
        /// or Aeskey is null when GetParam runs, its Trim call throws NullReferenceException.
        /// </summary>
        public IxsaVanS3SDKV2(string fxApiUrl, string appid, string appsecret, string token)
            : base(fxApiUrl, appid, appsecret, token)
        {
        }

        /// <summary>
        /// Same as the string overload, but the settings come from a config object handled by the
        /// base constructor.
        /// </summary>
        public IxsaVanS3SDKV2(IxsaVanS3SDKConfig cfg)
            : base(cfg)
        {
        }

        /// <summary>
        /// Returns a form-encoded body such as
        /// "appid=...&amp;appkey=...&amp;content=...&amp;...&amp;userid=2"; ctx is the bill or
        /// request object and apiName the dotted API name.
        /// </summary>
        protected override string GetParam(object ctx, string apiName)
        {
            // The whole request object travels as one JSON string in the content field, so its
            // shape never shows up as separate form fields.
            var content = ctx.GetJsonByObj();
            // Entries are added in a fixed order, and that order matters: everything added before
            // the sign step is hashed, everything after is not.
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("appid", AppId.Trim());
            parameters.Add("appkey", Appsecret);
            parameters.Add("content", content);
            // Local time with millisecond precision in the pattern yyyy-MM-dd HH:mm:ss.fff,
            // formatted with the current culture.
            parameters.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            parameters.Add("version", "2.0");
            parameters.Add("charset", "utf-8");
            // The key is spelled "encrytype" and must stay that way; renaming it changes both the
            // sent field and the sign input.
            parameters.Add("encrytype", "AES");
            parameters.Add("format", "json");
            parameters.Add("signtype", "md5");
            // The sign covers only the nine entries added so far, from appid to signtype. Moving
            // any Add from below this line to above it, or the reverse, changes the hash. The sign
            // string comes from SignUtils, not from this class's GetSignContent.
            string sign = MD5Utils.GetCustomMD5(SignUtils.GetSignContent(parameters));
            parameters.Add("sign", sign);
            // The name is trimmed and lower-cased, so " FxApi.SaleBill.Save" is sent as
            // "fxapi.salebill.save"; this is also why mixed casing such as "SelfMadeMaterial.save"
            // below has no effect on the sent method.
            parameters.Add("method", apiName.Trim().ToLower());
            // Sent as "0" while encrytype above says AES; the content field here is plain JSON,
            // not encrypted.
            parameters.Add("isencry", "0");
            parameters.Add("aeskey", Aeskey.Trim());
            // The check ignores case. A call named "fxapi.refreshtoken", "FxApi.ApiBinding" or
            // "FxApi.AllocateToken" gets no token field, because those calls run before a token
            // exists or are used to renew one. Any other name, such as "FxApi.SaleBill.Pass", gets
            // the trimmed Token.
            if (apiName.ToLower() != "FxApi.ApiBinding".ToLower() && apiName.ToLower() != "FxApi.AllocateToken".ToLower() && apiName.ToLower() != "FxApi.RefreshToken".ToLower())
            {
                parameters.Add("token", Token.Trim());
            }
            // The user id is a fixed "2" for every request and is not part of the sign.
            parameters.Add("userid", "2");
            StringBuilder data = new StringBuilder();
            // Pairs are written in the dictionary's own enumeration order; no sorting is done
            // here, unlike GetSignContent.
            foreach (var item in parameters)
            {
                // Only values are URL-encoded as UTF-8. Keys are written raw, which works because
                // they are fixed ASCII names. HttpUtility turns a space into "+", so "a b&c"
                // becomes "a+b%26c", and the JSON in content arrives encoded.
                data.Append(item.Key + "=" + HttpUtility.UrlEncode(item.Value, Encoding.UTF8) + "&");
            }
            // Strips the one trailing separator left by the loop; the dictionary is never empty
            // here, so the result is never an empty string.
            string param = data.ToString().TrimEnd('&');
            return param;
        }

        /// <summary>
        /// Builds the sorted sign string, logs it, and returns the upper-cased output of
        /// EncryptHelper.MD5By32; the secret, when given, is hashed as a trailing "secret=" pair.
        /// </summary>
        protected virtual string Sign(IDictionary<string, string> parameters, string secret = "")
        {
            string sp = GetSignContent(parameters, secret);
            // Every occurrence of the secret in the logged text is replaced with "******",
            // including a value that happens to equal it, so the log can be compared with the
            // server's string without showing the secret. The hash itself uses the unmasked
            // string.
            writeLog(string.IsNullOrEmpty(secret) ? sp : sp.Replace(secret, "******"));
            return EncryptHelper.MD5By32(sp).ToUpper();
        }

        /// <summary>
        /// Returns "key=value" pairs joined by '&amp;' in sorted key order, with the secret pair
        /// appended last, or an empty string if no pair survives.
        /// </summary>
        protected virtual string GetSignContent(IDictionary<string, string> parameters, string secret = "")
        {
            // Copying into a SortedDictionary sorts keys with the default string comparer, so
            // {"b":"2","a":"1"} is walked as a, then b. A null parameters argument makes this
            // constructor throw ArgumentNullException.
            var enumerator = new SortedDictionary<string, string>(parameters).GetEnumerator();
            StringBuilder query = new StringBuilder();
            while (enumerator.MoveNext())
            {
                var key = enumerator.Current.Key;
                var val = enumerator.Current.Value;
                // Pairs with a null, empty or whitespace-only key or value are left out. For
                // example {"a":"1","b":" ","c":"3"} yields "a=1&c=3&". Values are not URL-encoded
                // here.
                if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(val))
                {
                    query.Append(string.Format("{0}={1}&", key, val));
                }
            }

            // With no usable pairs the result is empty even when a secret was passed, so the
            // secret alone is never hashed through this path.
            if (query.Length <= 0)
                return string.Empty;

            // The secret is appended after the sorted pairs instead of being sorted in, so it
            // always ends the string: "a=1&c=3&secret=s&".
            if (!string.IsNullOrWhiteSpace(secret))
                query.Append(string.Format("secret={0}&", secret));

            // Cuts the final '&', turning "a=1&c=3&secret=s&" into "a=1&c=3&secret=s"; the early
            // return above keeps the length from being zero here.
            return query.ToString().Substring(0, query.Length - 1);
        }

        /// <summary>
        /// Writes one business-level log entry whose caption marks the text as the S3 string before
        /// signing, with str as its content.
        /// </summary>
        protected void writeLog(string str)
        {
            // A logger is fetched on each call, and its caption and content are set before the
            // write, so the write must come last.
            var logger = LogHelper.GetLogger();

            logger.Caption = "S3签名前字符串:";
            logger.Content.AppendNewLine(str);
            logger.WriteLog(LogType.Business);
        }
        #region doc.(1)生成订单

        /// <summary>
        /// 收款单[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <returns></returns>
        public override RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIGatheringBillResult> GatheringBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3GatheringBillIndex billInfo)
        {
            // The reply is first parsed as a version 2 envelope with Code, Msg and a Content
            // string; a null Code makes ToLower throw.
            var jresult = ToServer("FxApi.GatheringBill.Save", billInfo).ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3APIGatheringBillResult> result = new FxERPS3APIBaseResult<FxERPS3APIGatheringBillResult>();
            // The text code is mapped to the base numeric convention, ignoring case: "success" or
            // "SUCCESS" gives 0, anything else gives 1.
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            // An empty list is set first so callers see a non-null Errors on the failure path; the
            // success path replaces it below.
            result.Errors = new List<FxERPS3APIErrorResult>();
            // On failure Result is left at its default and the only error carries the server's
            // Msg; Content is not parsed.
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            // Content is itself a JSON string holding the bill result and any item-level errors,
            // so it needs a second parse.
            FxERPS3APIContentV2<FxERPS3APIGatheringBillResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3APIGatheringBillResult>>();
            result.Result = CI.Result;
            // Errors here come from the payload and replace the empty list, so they may be null or
            // non-empty even though Code is 0.
            result.Errors = CI.Errors;
            return result;
        }

        /// <summary>
        /// 销货单[保存 ]
        /// </summary>
        /// <param name="fxS3Order"></param>
        /// <returns></returns>
        public override RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SaleBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3OrderIndex fxS3Order)
        {
            // Same envelope handling as GatheringBillSave, using the save endpoint for sales bills
            // with an order-shaped argument.
            var jresult = ToServer("FxApi.SaleBill.Save", fxS3Order).ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            // Code 0 means only that the envelope said "success"; item errors may still be
            // reported in CI.Errors below.
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            // The payload type here is the shared sale-order success result; most of the bill
            // methods below reuse it.
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }

        /// <summary>
        /// 销售订单[保存]
        /// </summary>
        /// <param name="fxS3Order"></param>
        /// <returns></returns>
        public override RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SaleOrderBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3SaleOrderIndex fxS3Order)
        {
            // Sales orders use their own SaleOrderBill endpoint; the reply mapping matches the
            // other save methods.
            var jresult = ToServer("FxApi.SaleOrderBill.Save", fxS3Order).ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            // A Content value that is not valid JSON for this type is handled by ParseFormJson,
            // not by this method.
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }

        /// <summary>
        /// 销售退货单[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <returns></returns>
        public override RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SaleBackBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3SaleBackIndex billInfo)
        {
            // Save only; the overload below that takes isPass can call the Pass endpoint for the
            // same bill type.
            var jresult = ToServer("FxApi.SaleBackBill.Save", billInfo).ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            // The payload is parsed only after a successful envelope, so a failed call never
            // touches Content.
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }
        /// <summary>
        /// 销售退货单[保存]
        /// </summary>
        /// <param name="billInfo">销售退货单数据</param>
        /// <param name="isPass">是否审核</param>
        public override RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SaleBackBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3SaleBackIndex billInfo, bool isPass)
        {
            // Starts empty and is always replaced by one of the two branches, so the parse below
            // never sees this initial value.
            string rt = "";
            if (isPass)
            {
                // With isPass true the Pass endpoint is called instead of Save; no separate Save
                // call is made first from here.
                rt = ToServer("FxApi.SaleBackBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.SaleBackBill.Save", billInfo);
            }
            // From here on the handling is the same for both endpoints; only the API name differs.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }
        /// <summary>
        /// 进货单[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public override RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> BuyBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3BuyIndex billInfo, bool isPass)
        {
            // Purchase bills follow the same Save or Pass choice as the sales return above.
            string rt = "";
            if (isPass)
            {
                // Both endpoint names are neither binding nor token calls, so GetParam adds the
                // token for them.
                rt = ToServer("FxApi.BuyBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.BuyBill.Save", billInfo);
            }
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            // A failed Pass call and a failed Save call look the same to the caller: Code 1 with
            // the server's Msg.
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }

        /// <summary>
        /// 销货单[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public override RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SaleBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3SaleIndex billInfo, bool isPass)
        {
            // This overload takes a different bill type than the order-based SaleBillSave above
            // but sends to the same SaleBill endpoints.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.SaleBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.SaleBill.Save", billInfo);
            }
            // The raw reply string rt is parsed once into the envelope; it is not kept after this.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }

        /// <summary>
        /// 采购退货[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public override RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> BuyBackBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3BuyBackIndex billInfo, bool isPass)
        {
            // Purchase returns use the BuyBackBill endpoints.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.BuyBackBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.BuyBackBill.Save", billInfo);
            }
            // Reply mapping is the same as for the other Save or Pass methods.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }

        /// <summary>
        /// 生产领料[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SelfMadeMaterialBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3LLDIndex billInfo, bool isPass)
        {
            // Unlike the overrides above, this and the methods below are declared virtual here, so
            // subclasses of this class can replace them.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.SelfMadeMaterial.Pass", billInfo);
            }
            else
            {
                // The lower-case "save" differs only in case from the other endpoint names;
                // GetParam lower-cases the name it receives, so the sent method is the same as
                // with "Save".
                rt = ToServer("FxApi.SelfMadeMaterial.save", billInfo);
            }
            // Code 1 on any non-"success" code, with the server Msg as the only error; otherwise
            // Content is unwrapped.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }

        /// <summary>
        /// 生产退料[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SelfMadeMaterialBackBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3TLDIndex billInfo, bool isPass)
        {
            // Uses the SelfMadeMaterialBack endpoints for material returns.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.SelfMadeMaterialBack.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.SelfMadeMaterialBack.Save", billInfo);
            }
            // Same two-stage parse: the envelope first, then Content only on success.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }

        /// <summary>
        /// 外购入库单[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SelfMadeReceiveBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3WGYSDIndex billInfo, bool isPass)
        {
            // Uses the SelfMadeReceiveBill endpoints.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.SelfMadeReceiveBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.SelfMadeReceiveBill.Save", billInfo);
            }
            // Result stays unset on failure, so callers should check Code before reading it.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }

        /// <summary>
        /// 调拨单[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SelfMoveBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3MoveBillIndex billInfo, bool isPass)
        {
            // Transfer bills map to the AllotBill endpoints.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.AllotBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.AllotBill.Save", billInfo);
            }
            // Same reply mapping as the other Save or Pass methods.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }


        /// <summary>
        /// 调拨价格[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SelfMoveBjBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3MoveBillIndex billInfo, bool isPass)
        {
            // Takes the same argument type as SelfMoveBillSave but sends it to the AllotPriceBill
            // endpoints, so the API name alone picks the target.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.AllotPriceBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.AllotPriceBill.Save", billInfo);
            }
            // The envelope and payload handling match SelfMoveBillSave.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }



        /// <summary>
        /// 盘点单[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> SelfStockCheckBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3PDDIndex billInfo, bool isPass)
        {
            // Stock check bills use the StockCheckBill endpoints.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.StockCheckBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.StockCheckBill.Save", billInfo);
            }
            // Reply is mapped to Code 0 or 1 the same way as above.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }



        /// <summary>
        /// 其他入库[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> OtherInBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3OtherBillIndex billInfo, bool isPass)
        {
            // OtherInBillSave and OtherOutBillSave share one argument type; only the endpoint
            // names tell them apart.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.OtherInBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.OtherInBill.Save", billInfo);
            }
            // Same envelope mapping as the other bill methods.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }


        /// <summary>
        /// 其他出库[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> OtherOutBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3OtherBillIndex billInfo, bool isPass)
        {
            // Sends the shared other-bill type to the OtherOutBill endpoints.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.OtherOutBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.OtherOutBill.Save", billInfo);
            }
            // On success, Result and Errors come from the unwrapped Content.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }


        /// <summary>
        /// 报损单[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> LoseBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3BaoSunBaoYiIndex billInfo, bool isPass)
        {
            // LoseBillSave and OverFlowBillSave share one argument type; the endpoint name picks
            // which bill the server records.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.LoseBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.LoseBill.Save", billInfo);
            }
            // Same two-stage parse of envelope and Content.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }


        /// <summary>
        /// 溢余单[保存]
        /// </summary>
        /// <param name="billInfo"></param>
        /// <param name="isPass"></param>
        /// <returns></returns>
        public virtual RALDALIN.SDK.FxS3.ModelResult.FxERPS3APIBaseResult<RALDALIN.SDK.FxS3.ModelResult.FxERPS3SaleOrderSuccessResult> OverFlowBillSave(RALDALIN.SDK.FxS3.ModelParam.FxERPS3BaoSunBaoYiIndex billInfo, bool isPass)
        {
            // Sends the shared loss and overflow bill type to the OverFlowBill endpoints.
            string rt = "";
            if (isPass)
            {
                rt = ToServer("FxApi.OverFlowBill.Pass", billInfo);
            }
            else
            {
                rt = ToServer("FxApi.OverFlowBill.Save", billInfo);
            }
            // Reply handling matches LoseBillSave: Code 1 with Msg on failure, unwrapped Content
            // on success.
            var jresult = rt.ParseFormJson<FxERPS3APIBaseResultV2>();
            FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> result = new FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult>();
            result.Code = jresult.Code.ToLower() == "success" ? 0 : 1;
            result.Errors = new List<FxERPS3APIErrorResult>();
            if (jresult.Code.ToLower() != "success")
            {
                result.Errors.Add(new FxERPS3APIErrorResult() { ErrorMessage = jresult.Msg });
                return result;
            }
            FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult> CI = jresult.Content.ParseFormJson<FxERPS3APIContentV2<FxERPS3SaleOrderSuccessResult>>();
            result.Result = CI.Result;
            result.Errors = CI.Errors;
            return result;
        }

        #endregion
    }
}
