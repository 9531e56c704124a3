/*
 * Page for matching an order log's items to local products. On GET it only picks the
 * relation-setting URL that the markup uses, choosing the FZ variant when LoginUser.IsFZ() is
 * true. On POST it loads the order log by logId for the current shop and parses its JSON content
 * as an OrderIndexResult. It then collects the sku id of each item and looks up product relations
 * for those skus with RaldalinDal. It writes back JSON holding the order and the relation list.
 * Error cases answer with a plain-text message instead.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.Web;

namespace RALDALIN.Client.UI.UI.Order
{
    public partial class SetProducts : BasePage
    {
        protected string jsonData = "{}";
        protected string jsonRelationData = "[]";
        protected string setProductRelationUrl = "/UI/Products/SetProductByEcShopSkuId.aspx";
        protected void Page_Load(object sender, EventArgs e)
        {

            // POST requests are treated as data calls and answered with JSON. Only GET requests
            // render the page itself.
            if (WebHelper.IsPost)
            {
                InitData();
            }
            else
            {
                if (LoginUser.IsFZ())
                {
                    setProductRelationUrl = "/UI/Products/SetProductByEcShopSkuIdFZ.aspx";
                }
            }
        }

        private void InitData()
        {
            int logId = WebHelper.GetRequestParam("logId").ToInt32IfNull(0);
            // A missing logId parses to 0 and is rejected with the same parameter-error text as a
            // negative id.
            if (logId < 1)
            {
                WebHelper.ResponseWrite("参数错误", true);
                return;
            }
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var dal = new RALDALINOrderLogDal();
            var logO = dal.GetModel(db, logId, shopId);
            if (logO == null)
            {
                WebHelper.ResponseWrite("数据已被移除", true);
                return;
            }
            // jsonData receives the raw log content before parsing, so it holds the stored JSON
            // even if the parse below returns null.
            jsonData = logO.content;
            List<string> skuList = new List<string>();

            var order = logO.content.ParseFormJson<OrderIndexResult>();
            if (order == null)
            {
                WebHelper.ResponseWrite("数据错误", true);
                return;
            }



            // Sku ids are added in item order without de-duplication. For example, two items with
            // sku A give the list [A, A].
            foreach (var demo in order.orderItems)
            {
                skuList.Add(demo.skuId);
            }


            var raldalinDal = new RaldalinDal();
            // The FZ lookup and the normal lookup give the same response shape, so the client
            // reads order and relationList either way.
            if (LoginUser.IsFZ())
            {
                var relationFZList = raldalinDal.GetProductBySkuIdsFZ(db, shopId, skuList);

                WebHelper.ResponseWrite(new
                {
                    order = order,
                    relationList = relationFZList
                }.GetJsonByObj(), true);
            }
            else
            {
                var relationList = raldalinDal.GetProductBySkuIds(db, shopId, skuList);

                WebHelper.ResponseWrite(new
                {
                    order = order,
                    relationList = relationList
                }.GetJsonByObj(), true);
            }

        }

    }
}
