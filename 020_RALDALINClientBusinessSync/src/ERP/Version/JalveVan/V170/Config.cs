/*
 * Validates the shop's settings by trading the enterprise authorization code stored under
 * TPlusCode for tokens through the JalveVan SDK. CheckSDK first turns the code into a refresh
 * token, then exchanges that for an access token. It appends both tokens and their absolute expiry
 * times to the same config list it was given, so the caller receives them there.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V170
{
    public class Config : V160.Config
    {
        #region 成员方法

        /// <summary>
        /// SDK系统设置
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool CheckSDK(IDataBase db, List<RaldalinExtConfig> cfList, int shopId)
        {
            JalveVanSDK2 sdk = RaldalinConfigHelper.GetSDK(db, shopId, false);

            // A missing TPlusCode entry leaves nothing to verify, so the check passes. An entry
            // with an empty value is dropped from the list, and the check also passes.
            var code = cfList.Find(i => i.KeyWord == "TPlusCode");
            if (code == null) return true;
            string tPlusCode = code?.KeyValue;

            if (tPlusCode.IsNullOrEmpty()) {
                cfList.Remove(code);
                return true;
            }

            // Each SDK step throws when it returns null or a code other than "200", so the list is
            // only extended when both exchanges succeed.
            ResultBase<TokenResult> ret = sdk.GetPerpetualUserToken(tPlusCode);//企业刷新Token
            if (ret == null)
            {
                throw new Exception("获取用户刷新码失败，请重新获取企业授权码");
            }
            else if (ret.code != "200")
            {
                throw new Exception("获取用户刷新码失败：" + ret.message + "。" + "请重新获取企业授权码");
            }
            //用户刷新Token
            ret = sdk.GetRefreshToken(ret.result.refresh_token);
            if (ret == null)
            {
                throw new Exception("获取用户访问Token失败，请重新获取企业授权码");
            }
            else if (ret.code != "200")
            {
                throw new Exception("获取用户访问Token失败：" + ret.message + "，请重新获取企业授权码");
            }

            cfList.Add(new RaldalinExtConfig { KeyWord = "RefreshToken", KeyValue = ret.result.refresh_token, KeyDesc = "T+刷新Token", ShopId = shopId });
            cfList.Add(new RaldalinExtConfig { KeyWord = "AccessToken", KeyValue = ret.result.access_token, KeyDesc = "T+会话Token", ShopId = shopId });

            // Expiry seconds are turned into local clock times; for example, an expires_in of 7200
            // stores the time two hours after this call.
            cfList.Add(new RaldalinExtConfig { KeyWord = "ExpiresIn", KeyValue = DateTime.Now.AddSeconds(ret.result.expires_in.ToInt32IfNull()).ToString(), KeyDesc = "T+会话过期时间", ShopId = shopId });
            cfList.Add(new RaldalinExtConfig { KeyWord = "RefreshExpiresIn", KeyValue = DateTime.Now.AddSeconds(ret.result.refresh_expires_in.ToInt32IfNull()).ToString(), KeyDesc = "T+更新令牌过期时间", ShopId = shopId });

            return true;
        }

        #endregion
    }
}
