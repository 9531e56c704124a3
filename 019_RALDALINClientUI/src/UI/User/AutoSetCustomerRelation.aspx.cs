/*
 * On a POST, searches the remote store API by the posted ERP customer number and, when exactly one
 * store matches and that store has no relation row yet, saves a relation between that store and
 * the customer. Page_Load calls GetProductRelations. GetProductRelations uses GetEcShopStoreList
 * for the search, CheckEcShopStore for the existing-row check and RaldalinDal.SetStoreRelations
 * for the save. Every POST ends with a JSON body whose code is 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.UI.UI.User
{
    /// <summary>
    /// 设置自动关联客户
    /// </summary> 
    public partial class AutoSetCustomerRelation : BasePage
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected string json = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            // Page_Load does nothing on requests that are not POSTs.
            if (WebHelper.IsPost)
            {
                GetProductRelations();
            }
        }

        private void GetProductRelations()
        {
            // The relation is saved through the database picked by raldalinConfig.shopID.
            IDataBase idb = MyDBHelper.DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            //客户信息
            string ErpBtypeNo = WebHelper.GetRequestParam("ErpBtypeNo"); //客户编号
            string ErpBtypeName = WebHelper.GetRequestParam("ErpBtypeName");  //客户名称
            string ErpBtypeID = WebHelper.GetRequestParam("ErpBtypeID");

            //获取店铺信息           
            var _storeInfo = GetEcShopStoreList(ErpBtypeNo, "", "1", "50");//寻找系统中店铺

            // This stays false whenever the match rule below is not met, so the reply is code 0
            // and nothing is written.
            bool result = false;
            //匹配到有一个店铺信息就默认关联
            if (_storeInfo?.result?.storeList != null && _storeInfo.result.storeList.Count == 1 && CheckEcShopStore(_storeInfo.result.storeList[0].storeID) == null)
            {
                RaldalinCustomerRelations xsrelation = new RaldalinCustomerRelations
                {
                    ErpBtypeNo = ErpBtypeNo,
                    ErpBtypeName = ErpBtypeName,
                    ErpBtypeID = ErpBtypeID,
                    ERPType = WebHelper.GetRequestParam("ERPType"),
                    EcShopStoreID = StringExtension.ToInt(_storeInfo.result.storeList[0].storeID),
                    EcShopStoreName = _storeInfo.result.storeList[0].storeName,
                    EcShopStoreNo = _storeInfo.result.storeList[0].storeNo,
                    shopID = raldalinConfig.shopID
                };

                // The result of this call decides whether the reply is code 1 or code 0.
                result = raldalinDal.SetStoreRelations(idb, xsrelation, "1");
            }

            //返回关联结果
            WebHelper.ResponseWrite(new { code = result ? 1 : 0 }.GetJsonByObj());

        }
        #region 第三方接口相关方法

        /// <summary>
        /// 通过api取商城店铺对象
        /// </summary>
        /// <param name="ecShopSkuNo">店铺编号</param>
        /// <param name="ecShopSkuName">店铺名称</param>
        /// <param name="pageCurrent">页码</param>
        /// <param name="pageSize">每页条数</param>
        private CoreAPIResult<StoreResult> GetEcShopStoreList(string ecShopSkuNo, string ecShopSkuName, string pageCurrent, string pageSize)
        {
            try
            {
                // The API client is built from the logged-in user's app secret, access token and
                // shop id.
                RaldalinServiceAPI qb = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
                //封装接口
                Dictionary<string, string> _parameters = new Dictionary<string, string>()
                {
                    { "storeNo", ecShopSkuNo },
                    { "storeName", ecShopSkuName },
                    { "page", pageCurrent },
                    { "pageSize", pageSize }
                };
                //获取
                return qb.GetStoreList(_parameters);
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into null. The caller's null checks then treat
                // it as no match.
                new LogHelper().WriteTraceLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 判断电商店铺是否存在
        /// </summary>
        /// <param name="ecShopStoreId"></param>
        /// <returns></returns>
        public System.Data.DataRow CheckEcShopStore(string ecShopStoreId)
        {
            // This check uses LoginUser.getLoginShopId while the save uses raldalinConfig.shopID;
            // both must name the same shop for the check to cover the rows being written.
            var idb = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinDal qb = new RaldalinDal();

            // The lookup is limited to rows for the logged-in user's shop.
            return qb.CheckEcShopStore(idb, ecShopStoreId, LoginUser.getLoginShopId);
        }

        #endregion
    }
}
