/*
 * Prepares display data for linking an online-shop SKU to an ERP product. Page_Load copies the SKU
 * identifiers from the request into protected fields and looks the SKU up through GetEcShopSkuList
 * to fill in the owner number and name. For FZ logins only, it also loads colour and size lists as
 * JSON from the S_II_topPlus88 product provider. The lookup and parsing helper matches the one on
 * the automatic relation pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.UI.master;
namespace RALDALIN.Client.UI.UI.Products
{
    public partial class SetProductByEcShopSkuId : BasePage
    {
        protected string EcShopSkuID = "";
        protected string EcShopSkuNo = "";
        protected string EcShopSkuName = "";
        protected string EcShopSpecification = "";

        /// <summary>
        /// Taken from the request, unlike skuOwnerNo and skuOwnerName, which come from the SKU
        /// search.
        /// </summary>
        protected string skuOwnerID = "";
        //电商的供应商编号
        protected string skuOwnerNo = "";
        //电商的供应商名称
        protected string skuOwnerName = "";

        //商品线上ID
        protected string EcShopProductID = "";

        /// <summary>
        /// Defaults to an empty JSON array, which is the value a non-FZ login keeps.
        /// </summary>
        protected string ColorInfo = "[]";
        protected string SizeInfo = "[]";


        protected void Page_Load(object sender, EventArgs e)
        {
            EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID");
            EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            EcShopSkuName = WebHelper.GetRequestParam("EcShopSkuName");
            EcShopSpecification = WebHelper.GetRequestParam("EcShopSpecification");
            skuOwnerID = WebHelper.GetRequestParam("skuOwnerID");
            EcShopProductID = WebHelper.GetRequestParam("EcShopProductID");
            // Searches page 1, up to 50 rows, filtering by both number and name.
            CoreAPIResult<SkuListResult> skumodel = GetEcShopSkuList(EcShopSkuNo, EcShopSkuName, "1", "50");

            // Owner values come from the first match only. A failed search, a null list or no
            // match leaves both fields null through the ?. chain.
            skuOwnerNo = skumodel?.result?.skuList?.FirstOrDefault()?.ownerNo;
            skuOwnerName = skumodel?.result?.skuList?.FirstOrDefault()?.ownerName;
            // Only FZ logins reach the colour and size lookup, which builds its own database
            // handle and provider for the login shop and passes an empty filter string.
            if (LoginUser.IsFZ())
            {
                var shopId = LoginUser.getLoginShopId;
                var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
                var ip = new RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88.Product();
                ColorInfo = ip.GetColorList(db, "").GetJsonByObj();
                SizeInfo = ip.GetSizeList(db, "").GetJsonByObj();
            }
        }

        /// <summary>
        /// Returns null on a non-zero API code or on any exception. Otherwise it rewrites each
        /// specification to "(name:value,...)" from the third and fourth ':' parts of every ';'
        /// segment; for example, "a:b:Size:M" becomes "(Size:M)".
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
    }
}
