/*
 * Saves one SP product relation sent by the page. SetProductRelationsSP builds a
 * RaldalinProductRelations from the request parameters and gives it one 口味 attribute holding the
 * chosen ErpKWId and ErpKWName. It adds a single detail row that copies the same ERP, shop and
 * owner fields plus the 口味 code and a creation time. RaldalinDal.SetMoreSpecProductNorm then
 * stores it in the login shop's database using the current Raldalin configuration. The outcome
 * goes back as JSON: code 0 on success, or code -1 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SyncObject = RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.ProductsSP
{
    public class ajax : BaseHandler
    {
        public override void handler(HttpContext context)
        {

        }

        /// <summary>
        /// 设置关联
        /// </summary>
        public void SetProductRelationsSP()
        {
            // shopID always comes from the login, not from the request, so a relation is stored
            // under the caller's own shop.
            var ProductRelations = new SyncObject.RaldalinProductRelations()
            {
                shopID = LoginUser.getLoginShopId,
                ErpProductID = WebHelper.GetRequestParam("ErpProductID"),
                ErpProductNo = WebHelper.GetRequestParam("ErpProductNo"),
                ErpProductName = WebHelper.GetRequestParam("ErpProductName"),
                EcShopProductID = WebHelper.GetRequestParam("EcShopProductID"),
                EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID"),
                EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo"),
                EcShopSkuName = WebHelper.GetRequestParam("EcShopSkuName"),
                EcShopSpecification = WebHelper.GetRequestParam("EcShopSpecification"),
                OwnerID = WebHelper.GetRequestParam("OwnerID").ToInt32IfNull(0),
                OwnerNo = WebHelper.GetRequestParam("OwnerNo"),
                OwnerName = WebHelper.GetRequestParam("OwnerName"),
                skuAttributes = new List<SyncObject.RaldalinProductskuAttributes> {
                    new SyncObject.RaldalinProductskuAttributes(){
                       // Exactly one attribute, named "口味" with an empty attrId, holds exactly one
                       // value. That value's ID and name come from the ErpKWId and ErpKWName
                       // parameters, the same ones written into the detail row below.
                       attrName="口味",attrId=string.Empty, vals= new List<SyncObject.RaldalinProductskuAttributesVal>
                       {
                          new SyncObject.RaldalinProductskuAttributesVal()
                           {
                                valId= WebHelper.GetRequestParam("ErpKWId"),
                                valName=WebHelper.GetRequestParam("ErpKWName"),
                           }   
                       }
                    }}
            };
           var Type = WebHelper.GetRequestParam("Type");
            // The detail repeats the relation's ERP, EcShop and owner fields so that both records
            // agree. It also adds ErpKWCode, which the attribute does not carry, and CreateTime as
            // local time text such as "2024-01-31 14:05:09".
            SyncObject.RaldalinProductRelationsDetail relationsdetail = new SyncObject.RaldalinProductRelationsDetail()
            {
                ErpProductID = ProductRelations.ErpProductID,
                ErpProductNo = ProductRelations.ErpProductNo,
                ErpProductName = ProductRelations.ErpProductName,
                ErpKWId = WebHelper.GetRequestParam("ErpKWId"),
                ErpKWCode = WebHelper.GetRequestParam("ErpKWCode"),
                ErpKWName = WebHelper.GetRequestParam("ErpKWName"),
                EcShopProductID = ProductRelations.EcShopProductID,
                EcShopSkuID = ProductRelations.EcShopSkuID,
                EcShopSkuName = ProductRelations.EcShopSkuName,
                EcShopSkuNo = ProductRelations.EcShopSkuNo,
                OwnerID = ProductRelations.OwnerID,
                OwnerNo = ProductRelations.OwnerNo,
                OwnerName = ProductRelations.OwnerName,
                CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                shopID = ProductRelations.shopID
            };

            // The items list is replaced with a new list, so the save always carries exactly this
            // one detail row.
            ProductRelations.items = new List<SyncObject.RaldalinProductRelationsDetail>();
            ProductRelations.items.Add(relationsdetail);

            RaldalinDal qctdal = new RaldalinDal();
            IDataBase Mydatabase = Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            object result = null;
            // Only the save is inside the try. Any exception it throws becomes a code -1 response
            // whose msg is the exception message, instead of an error page.
            try
            {
                qctdal.SetMoreSpecProductNorm(Mydatabase, ProductRelations, GetRaldalinConfig());
                result = new { code = 0 };
            }
            catch (Exception ex)
            {
                result = new { code = -1, msg = ex.Message };
            }
            // The response is written the same way whether the save succeeded or failed; callers
            // tell the two apart by the code field.
            WebHelper.ResponseWrite(result.GetJsonByObj(), false);
        }
    }
}
