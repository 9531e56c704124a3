/*
 * Wraps calls to the core service as methods on one client object. Each method writes its
 * parameters and a method name into the inherited data dictionary. It then calls an inherited
 * submit, which adds timestamp, format and signature, posts everything and parses the JSON reply.
 * The constructor sets the signing secret, app id, the is-encrypt header and the endpoint from
 * site settings. Login and password updates send the user fields as AES-CBC ciphertext instead of
 * plain parameters. Because data is shared by every method and cleared after each submit, calls on
 * one instance must not overlap.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
namespace RALDALIN.SDK
{
    /// <summary>
    /// API调用接口
    /// </summary>
    public class CoreAPI : HttpRequestBase
    {
        public CoreAPI() {
            // The same constant becomes the Secret used by buildSign and is passed as EncryptAES's
            // second argument; AppId is its third.
            Secret = InternalConst.InternalSign;
            AppId = InternalConst.RaldalinClientAppId;
            // Keeps every data entry in the POST body, so buildUrl returns APIUrl with no query
            // string.
            base.IsAllParamIsPost = true;
            headers = new Dictionary<string, string>();
            // Only the generic submit overloads copy these headers onto the request; the string
            // overloads used by SetUserWebClientCookie and updateClientUrl do not.
            headers["is-encrypt"] = "1";
            // Debug mode uses the debug host unless the apicoreurl setting is non-empty, in which
            // case that setting, already lowercased by GetServerUrl, wins.
            if (IsDebug)
            {
                APIUrl = "http://core-debug.example";
                if (!string.IsNullOrEmpty(GetServerUrl))
                {
                    APIUrl = GetServerUrl;
                }
            }
            else {
                // Outside debug the scheme follows the enableSSL setting, compared
                // case-insensitively with "true".
                APIUrl = enableSSL ? "https://core-api.example" : "http://core-api.example";
            }
        }

        /// <summary>
        /// Hides the base property with the same setting read; base-class code such as EncodeBase64
        /// still calls the base version.
        /// </summary>
        public new bool IsDebug
        {
            get
            {
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }

        public bool enableSSL
        {
            get
            {
                return WebConfigHelper.GetSiteAppSetting("enableSSL").ToLower() == "true";
            }
        }

        public string GetServerUrl
        {
            get
            {
                // The whole value is lowercased, path included, before it is used as APIUrl.
                return WebConfigHelper.GetSiteAppSetting("apicoreurl").ToLower();
            }
        }

        public CoreAPIResult<Client.Model.APIResult.RaldalinUserResult> Login(string username, string psw)
        {
            // The credentials travel only inside the encrypted data entry, as JSON of this model.
            var loginModel = new Client.Model.APIResult.RaldalinUserResult() { UserName = username, Password = psw };

            data["data"] = EncryptHelper.EncryptAES(loginModel.GetJsonByObj(), Secret, AppId, CipherMode.CBC);
            data["method"] = "User.Login";
            var result = this.SumbitToServer<CoreAPIResult<RaldalinUserResult>>();
            // 绕过老后台的用户名返回为空
            if (result != null && result.result != null && result.result.UserName.IsNullOrWhiteSpace())
            {
                // Only applies when both the reply and its payload are non-null; otherwise the
                // result is returned untouched.
                result.result.UserName = username;
            }
            return result;
        }
        /// <summary>
        /// 获取商家列表
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<RaldalinUserEcshopResult> GetShopListByUserId(int userId)
        {
            // Defaults isSaas to false, which is sent as "false".
            return GetShopListByUserId(userId, false);
        }

        /// <summary>
        /// 获取商家列表
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="isSaas"></param>
        /// <returns></returns>
        public List<RaldalinUserEcshopResult> GetShopListByUserId(int userId, bool isSaas)
        {
            data["userid"] = userId.ToString();
            // bool.ToString gives "True" or "False", so it is lowercased to "true" or "false"
            // before sending.
            data["issaas"] = isSaas.ToString().ToLower();
            data["method"] = "EcShop.GetListByUserId";
            var shopResult = this.SumbitToServer<CoreAPIResult<List<RaldalinUserEcshopResult>>>();

            return shopResult.result;
        }

        public RaldalinUserEcshopResult GetUserEcshopByID(int id)
        {
            data["id"] = id.ToString();
            data["method"] = "EcShop.GetUserEcshopByID";
            return this.SumbitToServer<CoreAPIResult<RaldalinUserEcshopResult>>().result;
        }

        public RaldalinUserResult GetUserCache(string webClientCookie)
        {
            data["webcookie"] = webClientCookie.ToString();
            data["method"] = "User.GetUserByWebClientCookie";
            // The reply's result is itself a JSON string, so it is parsed a second time into the
            // user model.
            return this.SumbitToServer<CoreAPIResult<string>>().result.ParseFormJson<Client.Model.APIResult.RaldalinUserResult>();
        }

        public RaldalinUserResult GetUserByClientId(string clientId)
        {
            data["clientInfo"] = clientId;
            data["method"] = "User.GetUserByClientInfo";
            return this.SumbitToServer<CoreAPIResult<RaldalinUserResult>>().result;
        }
        public bool SetUserWebClientCookie(RaldalinUserResult user)
        {
            data["method"] = "User.UpdateUserWebClientCookie";

            // The serialized user goes in postParam, which the string submit both signs together
            // with data and posts as the body.
            var postParam = new Dictionary<string, string>();
            postParam["user"] = user.GetJsonByObj();
            SumbitToServer(postParam);
            // The reply text is discarded, so true is returned whenever SumbitToServer returns.
            return true;
        }
        /// <summary>
        /// 更新URL
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool updateClientUrl(string url, int shopId, string clientInfo)
        {
            data["method"] = "EcShop.updateClientUrl";
            // Like SetUserWebClientCookie, the three fields are signed and posted as post
            // parameters and the reply is ignored.
            var postParam = new Dictionary<string, string>();
            postParam["shopId"] = shopId.ToString();
            postParam["url"] = url;
            postParam["ClientInfo"] = clientInfo;
            SumbitToServer(postParam);
            return true;
        }

        public CoreAPIResult<RaldalinUserResult> GetUserByAccessToken(string AccessToken)
        {
            var postParam = new Dictionary<string, string>();
            postParam.Add("AccessToken", AccessToken);
            // Setdata merges into data; the AccessToken key is masked as *** if the request fails
            // and data is logged.
            this.Setdata(postParam);
            data["method"] = "User.GetUserByAccessToken";
            return this.SumbitToServer<CoreAPIResult<RaldalinUserResult>>();
        }

        public CoreAPIResult<int> UpdatePsw(int userId, string psw)
        {
            var loginModel = new Client.Model.APIResult.RaldalinUserResult() { ID = userId, Password = psw };

            // Same encrypted-model path as Login, carrying ID and the new password instead of a
            // user name.
            data["data"] = EncryptHelper.EncryptAES(loginModel.GetJsonByObj(), Secret, AppId, CipherMode.CBC);
            data["method"] = "User.UpdatePsw";
            return this.SumbitToServer<CoreAPIResult<int>>();
        }


        /// <summary>
        /// 获取商家状态
        /// </summary>
        /// <param name="shopIds">商家ID集合</param>
        /// <param name="domInfo">商家域名信息<{mainDomain:主域名,subDomian:子域名,일})</param>
        /// <returns></returns>
        public CoreAPIResult<List<RaldalinUserEcshopResult>> GetShopState(List<int> shopIds, object domInfo)
        {
            var postParam = new Dictionary<string, string>();
            // Both values are sent as JSON text; for example shop ids 3 and 7 become "[3,7]".
            postParam.Add("shopIds", shopIds.GetJsonByObj());
            postParam.Add("host", domInfo.GetJsonByObj());
            Setdata(postParam);
            data["method"] = "EcShop.GetShopState";
            // Reasserts POST mode, already set by the constructor, so parameters never land in the
            // URL.
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<List<RaldalinUserEcshopResult>>>();
        }

        /// <summary>
        /// 获取第一个待处理的指令
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<Client.Model.APIResult.RaldalinInstructionList> GetOneFirstWaitingIL(string code)
        {
            data["code"] = code;
            data["method"] = "Sys.GetOneFirstWaitingIL";
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<Client.Model.APIResult.RaldalinInstructionList>>();
        }

        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public CoreAPIResult<bool> UpdateInstructionList(Client.Model.APIResult.RaldalinInstructionList model)
        {
            // The whole instruction model travels as one JSON field.
            data["ILModel"] = model.GetJsonByObj();
            data["method"] = "Sys.UpdateInstructionList";
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<bool>>();
        }

        /// <summary>
        /// 获取nat穿透信息
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<RaldalinNatLog> GetNATLog(string shopId, string protocol)
        {
            data["shopId"] = shopId;
            data["protocol"] = protocol;
            data["method"] = "Sys.GetNATLog";
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<RaldalinNatLog>>();
        }


        /// <summary>
        /// 保存nat日志信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public CoreAPIResult<bool> SaveNATLog(RaldalinNatLog model)
        {
            // The log model travels as one JSON field, like UpdateInstructionList.
            data["model"] = model.GetJsonByObj();
            data["method"] = "Sys.SaveNATLog";
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<bool>>();
        }

    }
}
