/*
 * Mini-program login. It validates the parameters, URL-decodes and Base64-decodes the password,
 * checks that the shop's database is reachable, and authenticates through the core API. It then
 * confirms that the requested shop is among the user's allowed shops. Session login state and the
 * shop's authority text are written only after every check passes. The caller receives the shop's
 * ID and name.
 */
using System;
using System.Linq;
using RALDALIN.Client.UI.Models.MiniApi;
 using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.UI.MiniAPI
{
    public class LoginHandler : api
    {
        /// <summary>
        /// 小程序登录
        /// </summary>
        /// <returns></returns>
        public object Login(LoginParam param)
        {
            if (param == null ||
                string.IsNullOrEmpty(param.username) ||
                string.IsNullOrEmpty(param.psw) ||
                param.shop == 0)
                throw new ApiException("参数异常");

            string userName = param.username;
            // The password arrives URL-encoded Base64; it is URL-decoded first, then
            // Base64-decoded, and checked again below because decoding can yield an empty string.
            string passWord = EncryptHelper.DecodeBase64(WebHelper.UrlDecode(param.psw));
            int shopId = param.shop;

            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(passWord) || shopId == 0)
                throw new ApiException("参数异常");

            
            var db = DataBaseHelper.GetDB(shopId.ToString());
            // Database reachability is checked before contacting the core API, so an offline
            // dealer service fails the login early.
            if (!db.CheckConnection())
                throw new ApiException("经销商服务已掉线，登录失败");

            var coreClient = new SDK.CoreAPI();
 
            var m = coreClient.Login(userName, passWord);
            // Any non-zero code leaves user null, and the core API's own message becomes the
            // error.
            var user = m.code == 0 ? m.result : null;
            if (user == null)
                throw new ApiException(m.message);
        
            var shopList = coreClient.GetShopListByUserId(user.ID);
            // Shops whose EcshopType is in DefaultData.DisableLoginEcshopType are dropped before
            // matching.
            shopList = shopList.FindAll(x => !DefaultData.DisableLoginEcshopType.Contains(x.EcshopType));

            // Matches the requested shop id and excludes EcshopType 5; shopTmp is a deferred
            // query, re-evaluated by each Any and FirstOrDefault call.
            var shopTmp = shopList.Where(q => q.EcshopType != 5 && q.ID == shopId.ToInt32IfNull(0)).Select(q => new { ID = q.ID, Name = q.EcshopName });
            if (shopTmp == null || shopList.Count <= 0 || !shopTmp.Any())
                throw new ApiException("未找到指定的网店");

            // Looks up the full shop record again, because shopTmp holds only the ID and name.
            var shop = shopList.Find(x => x.ID == shopTmp.FirstOrDefault().ID);

            // Login user, client info, shop and cache are written in this order, only after all
            // checks above have passed.
            LoginUser.setLoginInfo(user);
            LoginUser.PostClientInfo(coreClient, shopId);

            LoginUser.setLoginShop(shop);
            LoginUser.SetCacheInfo(false);
            var raldalinDal = new RaldalinDal();
            raldalinDal.UpdateConfigAuthority(db, shopId, shop.EcshopAuthorityText);
            // The response is an anonymous object with only ID and Name.
            return shopTmp.FirstOrDefault();
        }
    }
}
