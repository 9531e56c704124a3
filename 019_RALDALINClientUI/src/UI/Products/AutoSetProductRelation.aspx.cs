/*
 * Links one ERP product to a single matching online-shop SKU when the page is posted.
 * GetProductRelations reads the ERP product fields from the request and calls GetEcShopSkuList to
 * search the shop's SKUs by the ERP product number. It then asks CheckEcShopProduct whether that
 * SKU and owner already have a relation, and only if not does it save a new
 * RaldalinProductRelations row through RaldalinDal. The outcome goes back as a small JSON object
 * with code 1 or 0. initData separately projects products from GetAddProduct into the json field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;

using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK;
using RALDALIN.Client.Model.APIResult;
using System.Data;
using RALDALIN.Client.UI.UI.master;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.UI.UI.Products
{
    public partial class AutoSetProductRelation : BasePage
    {
        protected HtmlForm form1;

        protected string json = "";

        /// <summary>
        /// Only a POST does work here: it runs GetProductRelations, which writes its own JSON
        /// response, and then returns.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (WebHelper.IsPost)
            {
                this.GetProductRelations();
                return;
            }
        }

        private void initData()
        {
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            IProduct ip = SyncFactory.GetProduct(raldalinConfig.shopID.ToString());
            int shopId = raldalinConfig.shopID;
            // GetAddProduct is called for the configured shop with a last argument of 0, and each
            // item is cut down to ID, name and number before it is serialized.
            var result = ip.GetAddProduct(db, raldalinConfig, shopId, 0).Select(q => new
            {
                ErpProductID = q.ErpProductID,
                ErpProductName = q.ErpProductName,
                ErpProductNo = q.ErpProductNo
            });

            json = result.GetJsonByObj();
        }

        private void GetProductRelations()
        {
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            var _raldalinDal = new RaldalinDal();
            var ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            var ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            var ErpProductID = WebHelper.GetRequestParam("ErpProductID");
            // The SKU search uses the ERP product number as the shop-side number filter, with page
            // 1 and up to 50 rows.
            var skuModel = GetEcShopSkuList(ErpProductNo, "", "1", "50");
            bool ret = false;
            // A link is made only when the search yields exactly one SKU. Zero matches, two
            // matches or a failed search (null) all leave ret false and produce code 0.
            if (skuModel != null && skuModel.result != null && skuModel.result.skuList != null && skuModel.result.skuList.Count == 1 ) {
                // A null row means this SKU and owner have no relation yet in the login shop; an
                // existing row also leaves ret false.
                if (CheckEcShopProduct(skuModel.result.skuList[0].skuID, skuModel.result.skuList[0].ownerID) == null)
                {
                    RaldalinProductRelations model = new RaldalinProductRelations();
                    model.ErpProductNo = ErpProductNo;
                    model.ErpProductName = ErpProductName;
                    model.ErpProductID = ErpProductID;
                    model.EcShopProductID = skuModel.result.skuList[0].productID;
                    model.EcShopSkuID = skuModel.result.skuList[0].skuID;
                    model.EcShopSkuNo = skuModel.result.skuList[0].skuNo;
                    model.EcShopSkuName = skuModel.result.skuList[0].skuName;
                    model.EcShopSpecification = skuModel.result.skuList[0].specification;
                    model.OwnerID = skuModel.result.skuList[0].ownerID.ToInt32IfNull();
                    model.OwnerNo = skuModel.result.skuList[0].ownerNo;
                    model.OwnerName = skuModel.result.skuList[0].ownerName;
                    model.shopID = raldalinConfig.shopID;
                    ret = _raldalinDal.SetProductRelations(db, model, "1");
                }
            }
            // Replies {"code":1} when the DAL reports success and {"code":0} in every other case
            // handled above.
            WebHelper.ResponseWrite(new { code = ret ? 1 : 0 }.GetJsonByObj());
        }

        /// <summary>
        /// Queries the shop SKU list and reformats each specification. Returns null when the API
        /// reports a non-zero code or when anything in the block throws.
        /// </summary>
        private CoreAPIResult<SkuListResult> GetEcShopSkuList(string EcShopSkuNo, string EcShopSkuName, string pageCurrent, string pageSize)
        {
            try
            {
                Dictionary<string, string> skuDict = new Dictionary<string, string>();
                RaldalinServiceAPI api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
                skuDict["number"] = EcShopSkuNo;
                skuDict["skuNmae"] = EcShopSkuName;
                skuDict["page"] = pageCurrent;
                skuDict["pageSize"] = pageSize.ToString();
                var result = api.GetSkuList(skuDict);
                if (result.code != 0)
                {
                    return null;
                }
                else
                {
                    if (result.code == 0 && result.result != null && result.result.skuList != null)
                    {
                        foreach (SkuModel sku in result.result.skuList)
                        {
                            if (sku.specification != null)
                            {
                                // Each ';'-separated segment is split on ':' and its third and
                                // fourth parts are kept, so "a:b:Color:Red;c:d:Size:M" becomes
                                // "(Color:Red,Size:M)". A segment with fewer than four parts
                                // throws, and the catch then returns null for the whole call.
                                string[] str_list_one = sku.specification.Split(';');
                                string spec = "(";
                                foreach (string str_one in str_list_one)
                                {
                                    string[] str_list_two = str_one.Split(':');
                                    spec = spec + str_list_two[2] + ":" + str_list_two[3] + ",";
                                }
                                // Drops the trailing comma left by the loop before the closing
                                // parenthesis is added.
                                spec = spec.TrimEnd(',');
                                spec = spec + ")";
                                sku.specification = spec;
                            }
                        }
                    }
                    return result;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 检查该sku是否维护过关系
        /// </summary>
        /// <param name="EcShopSkuID"></param>
        /// <returns></returns>
        private DataRow CheckEcShopProduct(string EcShopSkuID, string ownerID)
        {
            // Looks up the relation by SKU ID and owner ID in the login shop's database and
            // returns that row, or null when there is none.
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var _raldalinDal = new RaldalinDal();
            int shopId = LoginUser.getLoginShopId;
            return _raldalinDal.CheckEcShopProduct(db, EcShopSkuID, ownerID, shopId);
        }
    }
}
