/*
 * Serves FZ product spec data as JSON. GetProductSpeInfo reads erpPid from the request. It then
 * fetches the colour and size lists for erpPid, the product record, and that record's relations
 * from the login shop's database. All of these go out in one response object. Here the product
 * sync object comes from SyncFactory.GetProduct, not the concrete Product class.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SyncObject = RALDALIN.Client.Model;

namespace RALDALIN.Client.UI.UI.ProductsFz
{
    public class ajax : BaseHandler
    {
        public override void handler(HttpContext context)
        {

        }

        /// <summary>
        /// 获取商品规格信息
        /// </summary>
        public void GetProductSpeInfo()
        {
            string code = "";
            string name = "";
            string erpPid = WebHelper.GetRequestParam("erpPid");
            int shopid = LoginUser.getLoginShopId;
            IDataBase database = Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());
            IProduct product = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // The colour and size lists are fetched before the product record is checked, so they
            // are returned even when erpPid matches no product.
            var colorlist = product.GetColorList(database,erpPid);
            var sizelist = product.GetSizeList(database, erpPid);

            SyncObject.PtypeInfo ptype = SyncFactory.GetConfig(shopid.ToString()).GetPtypeInfoByPrec(database, erpPid);
            // A new PtypeInfo and an empty relation list are the fallbacks. With no matching
            // product the response has empty code and name, this blank PtypeInfo and no relations.
            SyncObject.PtypeInfo returnptype = new SyncObject.PtypeInfo();
            List<SyncObject.RaldalinProductRelationsDetail> relationinfo = new List<SyncObject.RaldalinProductRelationsDetail>() ;
            if (ptype != null)
            {
                code = ptype.PUserCode;
                name = ptype.PFullName;
                returnptype = ptype;
                // Relations are keyed by the record's Prec and the login shop.
                relationinfo = product.GetItems(database, ptype.Prec.ToString(), shopid);
            }
            // The response always carries the erpPid that was asked for, next to code, name,
            // colorInfo, sizelist, ptypeinfo and relationinfo.
            var result = new
            {
                code = code,
                name = name,
                colorInfo=colorlist,
                sizelist=sizelist,
                ptypeinfo= returnptype,
                relationinfo= relationinfo,
                erpPid=erpPid
            };
            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }
    }
}
