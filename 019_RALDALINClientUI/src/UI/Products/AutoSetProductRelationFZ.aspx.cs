/*
 * Links one ERP product's colour-and-size combination to a single online-shop SKU. A POST runs
 * GetProductRelations and returns; any other request runs initData, which serializes ERP products
 * together with their items into the json field. GetProductRelations searches the shop's SKUs by
 * the posted EcShopSkuNo through GetEcShopSkuList, then uses CheckErpProductFZ to confirm that
 * this ERP product, colour, size and owner are not yet linked. SetProductRelationsFZ then builds a
 * relation header with one detail row and saves it through RaldalinDal. The reply is JSON with
 * code 1 or 0.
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
    public partial class AutoSetProductRelationFZ : BasePage
    {
        protected HtmlForm form1;

        /// <summary>
        /// Holds the serialized ERP product list that initData produces on a non-POST request; it
        /// stays empty on a POST.
        /// </summary>
        protected string json = "";

        /// <summary>
        /// POST and other requests are exclusive: the early return keeps initData from running on a
        /// post, whose response is only the JSON code.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (WebHelper.IsPost)
            {
                this.GetProductRelations();
                return;
            }
            initData();
        }

        private void initData()
        {
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            IProduct ip = SyncFactory.GetProduct(raldalinConfig.shopID.ToString());
            int shopId = raldalinConfig.shopID;
            // GetAddProduct is called with 50 as its last argument, and each item keeps its items
            // collection, so the nested items are serialized as well.
            var result = ip.GetAddProduct(db, raldalinConfig, shopId, 50).Select(q => new
            {
                ErpProductID = q.ErpProductID,
                ErpProductName = q.ErpProductName,
                ErpProductNo = q.ErpProductNo,
                items = q.items
            });

            json = result.GetJsonByObj();
        }

        /// <summary>
        /// Same search-and-reformat as the other relation pages. It returns null on a non-zero API
        /// code or on any exception; otherwise each specification becomes "(name:value,...)", built
        /// from the third and fourth ':' parts of each ';' segment.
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
                                string[] str_list_one = sku.specification.Split(';');
                                string spec = "(";
                                foreach (string str_one in str_list_one)
                                {
                                    string[] str_list_two = str_one.Split(':');
                                    spec = spec + str_list_two[2] + ":" + str_list_two[3] + ",";
                                }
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

        private void GetProductRelations()
        {
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            var _raldalinDal = new RaldalinDal();
            var ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            var ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            var ErpProductID = WebHelper.GetRequestParam("ErpProductID");

            var EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            var ErpColorId = WebHelper.GetRequestParam("ErpColorId");
            var ErpSizeId = WebHelper.GetRequestParam("ErpSizeId");


            // Unlike the page without colours, the search key here is the shop SKU number sent by
            // the client.
            var skuModel = GetEcShopSkuList(EcShopSkuNo, "", "1", "50");
            bool ret = false;
            // The && chain short-circuits, so skuList[0] and CheckErpProductFZ are reached only
            // when exactly one SKU matched. A non-null row from the check means this product,
            // colour, size and owner are already linked, and nothing is saved.
            if (skuModel != null && skuModel.result != null && skuModel.result.skuList != null && skuModel.result.skuList.Count == 1&&CheckErpProductFZ(db,ErpProductID,ErpColorId,ErpSizeId, skuModel.result.skuList[0].ownerID) == null)
            {
                ret = SetProductRelationsFZ(db, skuModel.result.skuList[0]);
            }
            WebHelper.ResponseWrite(new { code = ret ? 1 : 0 }.GetJsonByObj());
        }

        /// <summary>
        /// Reads the ERP fields from the request rather than taking them as arguments, so it must
        /// run inside the posted request that GetProductRelations is handling.
        /// </summary>
        public bool SetProductRelationsFZ(IDataBase db, SkuModel skuModel)
        {
            var raldalinDal = new RaldalinDal();
            RaldalinProductRelations raldalinProductRelations = new RaldalinProductRelations();
            raldalinProductRelations.ErpProductID = WebHelper.GetRequestParam("ErpProductID");
            raldalinProductRelations.ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            raldalinProductRelations.ErpProductName = WebHelper.GetRequestParam("ErpProductName");

            raldalinProductRelations.EcShopProductID = skuModel.productID;
            raldalinProductRelations.EcShopSkuID = WebHelper.GetRequestParam("ErpProductID");
            raldalinProductRelations.EcShopSkuNo = WebHelper.GetRequestParam("ErpProductNo");
            raldalinProductRelations.EcShopSkuName = WebHelper.GetRequestParam("ErpProductName");
            raldalinProductRelations.EcShopSpecification = WebHelper.GetRequestParam("EcShopSpecification");
            // The owner fields come from the matched SKU and are copied into the detail row below.
            raldalinProductRelations.OwnerID = skuModel.ownerID.ToInt32IfNull();
            raldalinProductRelations.OwnerNo = skuModel.ownerNo;
            raldalinProductRelations.OwnerName = skuModel.ownerName;
            raldalinProductRelations.shopID = LoginUser.getLoginShopId;

            // Colour and size ids are converted to integers, and a value of 0 is stored as 1 in
            // the detail. For example, size 0 becomes 1 while size 7 stays 7.
            var ErpColorId = WebHelper.GetRequestParam("ErpColorId").ToInt();
            var ErpSizeId = WebHelper.GetRequestParam("ErpSizeId").ToInt();
            // The detail row combines the ERP product, the posted colour and size codes and names,
            // and the matched SKU's ID, name and number.
            RaldalinProductRelationsDetail ds = new RaldalinProductRelationsDetail() { 
                 ErpProductID=raldalinProductRelations.ErpProductID,
                 ErpProductNo=raldalinProductRelations.ErpProductNo,
                 ErpProductName=raldalinProductRelations.ErpProductName,
                 ErpColorId= ErpColorId==0? 1:ErpColorId,
                 ErpColorCode = WebHelper.GetRequestParam("ErpColorCode"),
                 ErpColorName = WebHelper.GetRequestParam("ErpColorName"),
                 ErpSizeId= ErpSizeId == 0 ? 1 : ErpSizeId,
                 ErpSizeCode = WebHelper.GetRequestParam("ErpSizeCode"),
                 ErpSizeName = WebHelper.GetRequestParam("ErpSizeName"),
                 EcShopSkuID =skuModel.skuID,
                 EcShopSkuName = skuModel.skuName,
                 EcShopSkuNo = skuModel.skuNo,
                 OwnerID = raldalinProductRelations.OwnerID,
                 OwnerNo = raldalinProductRelations.OwnerNo,
                 OwnerName = raldalinProductRelations.OwnerName,
                 CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                 shopID = raldalinProductRelations.shopID,
            };

            // The header carries exactly one detail row per call.
            raldalinProductRelations.items = new List<RaldalinProductRelationsDetail>();
            raldalinProductRelations.items.Add(ds);
            // Returns the DAL's result directly; GetRaldalinConfig() supplies the configuration
            // passed along with the save.
            return raldalinDal.SetMoreSpecProduct(db, raldalinProductRelations, GetRaldalinConfig());
        }

        /// <summary>
        /// 检查该sku是否维护过关系
        /// </summary>
        /// <returns></returns>
        public DataRow CheckErpProductFZ(IDataBase db, string ErpPId, string ErpColorId, string ErpSizeId, string ownerID)
        {
            // Passes the ids as received strings, together with the login shop id; a null DataRow
            // means no existing link.
            var _raldalinDal = new RaldalinDal();
            int shopId = LoginUser.getLoginShopId;
            return _raldalinDal.CheckErpProductFZ(db, ErpPId, ErpColorId, ErpSizeId, ownerID, shopId);
        }
    }


}
