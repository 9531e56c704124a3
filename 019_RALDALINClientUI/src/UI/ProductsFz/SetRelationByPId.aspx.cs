/*
 * Prepares the FZ relation page for the product in erpPid. For an FZ login it reads the colour and
 * size lists, the product record and its existing relations from the shop's database, and stores
 * each as JSON text in fields the markup reads. The ErpSkuNo and ErpPname query parameters serve
 * only until a product record is found. Other logins get just the raw query parameters and the
 * JSON defaults.
 */
using System;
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
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88;

namespace RALDALIN.Client.UI.UI.ProductsFz
{
    public class SetRelationByPId : BasePage
    {
        protected string ErpSkuNo = "";
        protected string ErpPname = "";
        protected string erpPid = "";
        /// <summary>
        /// These defaults, empty JSON array or object text, remain when the login is not FZ or no
        /// product matches erpPid.
        /// </summary>
        protected string ColorInfo = "[]";
        protected string SizeInfo = "[]";
        protected string ProductInfo = "{}";

        protected string RelationInfo = "[]";

        protected void Page_Load(object sender, EventArgs e)
        {
            this.ErpSkuNo = WebHelper.GetRequestParam("ErpSkuNo");
            this.ErpPname = WebHelper.GetRequestParam("ErpPname");
            this.erpPid = WebHelper.GetRequestParam("erpPid");
            if (LoginUser.IsFZ())
            {
                int shopid = LoginUser.getLoginShopId;

                Infrastructure.DataBase.IDataBase database = DataBaseHelper.GetDB(shopid.ToString());
                Product product = new Product();
                // Colour and size lists are looked up by erpPid even when no product record is
                // found below.
                this.ColorInfo = product.GetColorList(database,erpPid).GetJsonByObj();
                this.SizeInfo = product.GetSizeList(database, erpPid).GetJsonByObj();
                PtypeInfo ptype = SyncFactory.GetConfig(shopid.ToString()).GetPtypeInfoByPrec(database, erpPid);
                if (ptype != null)
                {
                    // A found product overwrites the ErpSkuNo and ErpPname taken from the query
                    // string with its own code and full name.
                    this.ErpSkuNo = ptype.PUserCode;
                    this.ErpPname = ptype.PFullName;
                    this.ProductInfo = ptype.GetJsonByObj();
                    // Relations are fetched by the product record's Prec, not by the raw erpPid,
                    // and are scoped to the login shop.
                    var relationinfo = product.GetItems(database, ptype.Prec.ToString(),shopid);
                    this.RelationInfo = relationinfo.GetJsonByObj();
                }
            }
        }
    }
}
