/*
 * Prepares the SP relation page for the product in erpPid. For an SP login it loads the product
 * record for the login shop. It builds the list of 口味 options, either the full norm list or a
 * single "无口味" placeholder. It also loads the product's existing relation details, and each result
 * is stored as JSON text for the markup. Other logins keep the query parameters and the JSON
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.ProductsSP
{
    public class SetRelationByPId : BasePage
    {
        protected string ErpSkuNo = "";
        protected string ErpPname = "";
        protected string erpPid = "";
        /// <summary>
        /// Like ProductInfo and RelationInfo, this keeps its empty JSON default when the login is
        /// not SP or no product is found.
        /// </summary>
        protected string KWInfoList = "[]";
        protected string ProductInfo = "{}";

        protected string RelationInfo = "[]";

        protected void Page_Load(object sender, EventArgs e)
        {
            this.ErpSkuNo = WebHelper.GetRequestParam("ErpSkuNo");
            this.ErpPname = WebHelper.GetRequestParam("ErpPname");
            this.erpPid = WebHelper.GetRequestParam("erpPid");
            if (LoginUser.IsSP())
            {
                int shopid = LoginUser.getLoginShopId;

                Infrastructure.DataBase.IDataBase database = DataBaseHelper.GetDB(shopid.ToString());
                IProduct product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
                // This overload also takes the shop ID, so the lookup is scoped to the login shop.
                PtypeInfo ptype = SyncFactory.GetConfig(shopid.ToString()).GetPtypeInfoByPrec(database, shopid, erpPid);
                if (ptype != null)
                {
                    // A blank ErpKWIds or the value "0" means the product has no 口味 options. The
                    // page then gets one placeholder with Id 0, an empty Code and the name "无口味"
                    // instead of the full norm list.
                    if (!string.IsNullOrWhiteSpace(ptype.ErpKWIds) && (ptype.ErpKWIds != "0"))
                        this.KWInfoList = product.GetNormList(database).GetJsonByObj();
                    else
                        this.KWInfoList = new List<BaseModel> { new BaseModel { Id = 0, Code = "", Name = "无口味" } }.GetJsonByObj();

                    // The found product's code and full name replace the ErpSkuNo and ErpPname
                    // from the query string.
                    this.ErpSkuNo = ptype.PUserCode;
                    this.ErpPname = ptype.PFullName;
                    this.ProductInfo = ptype.GetJsonByObj();
                    // Prec is converted to an int with 0 as the fallback before the relation
                    // details for this shop are read.
                    var relationinfo = product.GetProductRelationsDetails(database, shopid, ptype.Prec.ToInt32IfNullOrEmpty(0));
                    this.RelationInfo = relationinfo.GetJsonByObj();
                }
            }
        }
    }
}
