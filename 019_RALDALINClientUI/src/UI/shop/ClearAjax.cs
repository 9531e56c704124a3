/*
 * Runs the clear actions of the shop settings page, each reporting back as a JSON object with code
 * and msg. handler itself always answers code 1 with a "service not found" message; the public
 * methods carry the actual actions. Each action loads the logged-in shop's configuration from its
 * database and refuses while the matching automatic sync is on. The refusal code is 0 in the
 * single-item clears and -1 in the two password-protected clears, so the client has to read msg to
 * tell a refusal from success. Actions that also clear data on the remote service call it first
 * and delete local rows only after it returns success. ClearAllStore and ClearAllProduct also
 * re-check the account password by logging in.
 */
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.Web;

namespace RALDALIN.Client.UI.UI.shop
{
    /// <summary>
    /// 动作相关
    /// </summary>
    public class ClearAjax : BaseHandler
    {
        /// <summary>
        /// Fallback reply for requests that reach the base handler entry point directly.
        /// </summary>
        public override void handler(HttpContext context)
        {
            Infrastructure.WebHelper.ResponseWrite(new { code = 1, msg = "未找到对应服务" }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 清除预设售价
        /// </summary>
        public void ClearProductPreSalePrice()
        {
            // Clears pre-sale prices on the remote service, then locally. A null result or any
            // non-zero code gives code 1 and leaves the local rows in place.
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            if (raldalinConfig.isSyncProductPrice)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "请关闭预设售价同步功能！" }.GetJsonByObj(), true);
                return;
            }

            RALDALIN.SDK.RaldalinServiceAPI raldalinApi = new RALDALIN.SDK.RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);//--API接口调用对象
            var result = raldalinApi.ClearTypePrice();
            if (result == null || result.code != 0)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 1, msg = "清除失败" }.GetJsonByObj(), true);
                return;
            }
            var dalTrace = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinPriceTraceDal();
            dalTrace.DeleteRaldalinPreSalePrice(db, raldalinConfig.shopID);
            Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "清除成功" }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 清除价格跟踪
        /// </summary>
        public void ClearProductPriceTrace()
        {
            // Same flow for price tracing. A null extCfg counts as tracing being off, so the clear
            // proceeds.
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            if (raldalinConfig.extCfg!=null && raldalinConfig.extCfg.isSyncPriceTrace==1)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "请关闭价格跟踪同步！" }.GetJsonByObj(), true);
                return;
            }

            RALDALIN.SDK.RaldalinServiceAPI raldalinApi = new RALDALIN.SDK.RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);//--API接口调用对象
            var result = raldalinApi.ClearPriceTrace();
            if (result.code != 0)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 1, msg = "清除失败" }.GetJsonByObj(), true);
                return;
            }
            var dalTrace = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinPriceTraceDal();
            dalTrace.DeleteRaldalinPriceTrace(db, raldalinConfig.shopID);
            Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "清除成功" }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 清除库存
        /// </summary>
        public void ClearProductStock()
        {
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            // Refuses while stock sync is on, as stock pushed by sync would refill what is
            // cleared.
            if (raldalinConfig.isSyncStock)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "请关闭库存同步！" }.GetJsonByObj(), true);
                return;
            }

            RALDALIN.SDK.RaldalinServiceAPI raldalinApi = new RALDALIN.SDK.RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);//--API接口调用对象
            var result = raldalinApi.ProductClearAllSkuStock();
            // Code 96 is accepted like 0: the local stock rows are still deleted, and only the
            // reply message differs.
            if (result.code != 96&&result.code != 0)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 1, msg = "清除失败" }.GetJsonByObj(), true);
                return;
            }
            dal.DeleteRaldalinStock(db, raldalinConfig.shopID);
            Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = result.code== 96 ? "本地库存已清空":"清除成功" }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 清除往来单位
        /// </summary>
        public void ClearCustomer()
        {
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            // Customer sync counts as on if isSyncCustomer is above 0 or either flag is set. This
            // clear is local only: no remote call is made, and price trace rows are removed
            // together with the customers.
            if (raldalinConfig.isSyncDeleteCustomer || raldalinConfig.isSyncCustomer > 0 || raldalinConfig.isSyncUpdateCustomer)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "请关闭客户自动同步功能！" }.GetJsonByObj(), true);
                return;
            }
            dal.DeleteRaldalinCustomer(db, raldalinConfig.shopID);

            var dalTrace = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinPriceTraceDal();
            dalTrace.DeleteRaldalinPriceTrace(db, raldalinConfig.shopID);
            Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "清除成功"}.GetJsonByObj(), true);
        }

        /// <summary>
        /// 清除商品
        /// </summary>
        public void ClearProduct()
        {
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            // Local-only product clear. Product sync counts as on if isSyncProduct is above 0 or
            // either flag is set.
            if (raldalinConfig.isSyncProduct > 0|| raldalinConfig.isSyncUpdateProduct || raldalinConfig.isSyncDeleteProduct)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "请关闭商品自动同步功能！" }.GetJsonByObj(), true);
                return;
            }
            // FZ and SP accounts each have their own product delete, and all other accounts use
            // the general one.
            if (LoginUser.IsFZ())
            {
                dal.DeleteRaldalinProductFZ(db, raldalinConfig.shopID);
            }
            else if (LoginUser.IsSP())
            {
                dal.DeleteRaldalinProductSP(db, raldalinConfig.shopID);
            }
            else
            {
                dal.DeleteRaldalinProduct(db, raldalinConfig.shopID);
            }
            ClearProductOtherInfo(db, raldalinConfig);
            Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "清除成功" }.GetJsonByObj(), true);
        }

        /// <summary>
        /// Shared by ClearProduct and ClearAllProduct, after products are removed. It deletes the
        /// price trace, local stock and pre-sale price rows, then calls UpdateRaldalinBasePriceTime
        /// for the shop.
        /// </summary>
        private void ClearProductOtherInfo(Infrastructure.DataBase.IDataBase db, Client.Model.RaldalinConfig raldalinConfig)
        {
            var dalTrace = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinPriceTraceDal();
            dalTrace.DeleteRaldalinPriceTrace(db, raldalinConfig.shopID);
            //清除库存数据 库存本地数据
            var dalStock = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            dalStock.DeleteRaldalinStock(db, raldalinConfig.shopID);
            //清除预售价
            var dalPrice = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinPriceTraceDal();
            dalPrice.DeleteRaldalinPreSalePrice(db, raldalinConfig.shopID);
            var dalTraceTime = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinPriceTraceDal();
            dalTraceTime.UpdateRaldalinBasePriceTime(db, raldalinConfig.shopID);
        }
        /// <summary>
        /// 清除职员
        /// </summary>
        public void ClearEmployee()
        {
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            // Local-only clears follow for employees, suppliers and storage. Each is refused if
            // any of its three sync flags is set.
            if (raldalinConfig.isSyncEmployee || raldalinConfig.isSyncUpdateEmployee || raldalinConfig.isSyncDeleteEmployee)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "请关闭职员自动同步功能！" }.GetJsonByObj(), true);
                return;
            }
            dal.DeleteRaldalinEmployee(db, raldalinConfig.shopID);

            Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "清除成功" }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 清除供应商
        /// </summary>
        public void ClearSupplier()
        {
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            if (raldalinConfig.isSyncSupplier || raldalinConfig.isSyncUpdateSupplier || raldalinConfig.isSyncDeleteSupplier)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "请关闭供应商自动同步功能！" }.GetJsonByObj(), true);
                return;
            }
            dal.DeleteRaldalinSupplier(db, raldalinConfig.shopID);
            Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "清除成功" }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 清除仓库
        /// </summary>
        public void ClearStorage()
        {
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            if (raldalinConfig.isSyncStorage || raldalinConfig.isSyncUpdateStorage || raldalinConfig.isSyncDeleteStorage)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "请关闭仓库自动同步功能！" }.GetJsonByObj(), true);
                return;
            }
            dal.DeleteRaldalinStorage(db, raldalinConfig.shopID);
            Infrastructure.WebHelper.ResponseWrite(new { code = 0, msg = "清除成功" }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 清除多店铺数据
        /// </summary>
        public void ClearAllStore()
        {
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            // The password comes from the request and is checked by logging in with the stored
            // userName. This check runs before the sync check, so a wrong password is reported
            // first.
            var pswd = Infrastructure.WebHelper.GetRequestParam("password");
            RALDALIN.SDK.CoreAPI API = new RALDALIN.SDK.CoreAPI();
            if (API.Login(raldalinConfig.userName, pswd).code != 0)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = -1, msg = "登录密码不正确！" }.GetJsonByObj(), true);
                return;
            }
            if (raldalinConfig.isSyncDeleteCustomer ||raldalinConfig.isSyncCustomer>0|| raldalinConfig.isSyncUpdateCustomer)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = -1, msg = "请关闭客户自动同步功能！" }.GetJsonByObj(), true);
                return;
            }
            var infoSucc = false;
            string info = "删除失败！";
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // Sent as the string "False" to the remote delete-all call.
                dic.Add("OnlyDelRelation", "False");
                var raldalinApi = new SDK.RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);//--API接口调用对象
                var result = raldalinApi.DeleteAllStore(dic);
                // Local rows are removed, and success is reported, only when the shop reports
                // code 0.
                if (result.code == 0)
                {
                    dal.DeleteRaldalinCustomer(db, raldalinConfig.shopID);
                    infoSucc = true;
                    info = "删除成功";
                }
            }
            catch (Exception ex)
            {
                infoSucc = false;
                // Any exception in the remote call or the local delete is turned into a failure
                // reply with the exception message appended.
                info = "删除失败请稍后重试！"+ex.Message;
            }
            // code is 0 only after full success. A non-zero remote result without an exception
            // keeps the default failure message and gives code 1.
            Infrastructure.WebHelper.ResponseWrite(new { code = infoSucc ? 0 : 1, msg = info }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 清除多商品 
        /// </summary>
        public void ClearAllProduct()
        {
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var dal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            Client.Model.RaldalinConfig raldalinConfig = dal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            // Same password gate as ClearAllStore, checked before the product sync flags.
            var pswd = Infrastructure.WebHelper.GetRequestParam("password");
            RALDALIN.SDK.CoreAPI API = new RALDALIN.SDK.CoreAPI();
            if (API.Login(raldalinConfig.userName, pswd).code != 0)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = -1, msg = "登录密码不正确！" }.GetJsonByObj(), true);
                return;
            }
            if (raldalinConfig.isSyncDeleteProduct || raldalinConfig.isSyncProduct>0 || raldalinConfig.isSyncUpdateProduct)
            {
                Infrastructure.WebHelper.ResponseWrite(new { code = -1, msg = "请关闭商品自动同步功能！" }.GetJsonByObj(), true);
                return;
            }
            var infoSucc = false;
            string info = "删除失败！";
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("OnlyDelRelation", "False");
                var raldalinApi = new SDK.RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);//--API接口调用对象
                // Local product rows and their related data are cleared only when the remote
                // delete returns code 0.
                var result = raldalinApi.DeleteAllProduct(dic);
                if (result.code == 0)
                {
                    // As in ClearProduct, FZ and SP shops use their own product delete.
                    if (LoginUser.IsFZ())
                    {
                        dal.DeleteRaldalinProductFZ(db, raldalinConfig.shopID);
                    }
                    else if (LoginUser.IsSP())
                    {
                        dal.DeleteRaldalinProductSP(db, raldalinConfig.shopID);
                    }
                    else
                    {
                        dal.DeleteRaldalinProduct(db, raldalinConfig.shopID);
                    }
                    ClearProductOtherInfo(db, raldalinConfig);
                    infoSucc = true;
                    info = "删除成功";
                }
            }
            catch (Exception ex)
            {
                infoSucc = false;
                info = "删除失败请稍后重试！"+ ex.Message;
            }
            Infrastructure.WebHelper.ResponseWrite(new { code = infoSucc ? 0 : 1, msg = info}.GetJsonByObj(), true);
        }

    }
}
