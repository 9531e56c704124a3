/*
 * Loads the ERP product spec results for the group given in the groupId request parameter. The
 * query covers products with no relation set yet, any name, and the faHuoDanWei analysis type. The
 * list is handed to the markup as JSON text in ProcuctJson.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using SyncObject = RALDALIN.Client.Model;
using RALDALIN.Client.UI.UI.master;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.UI.UI.Products
{
    /// <summary>
    /// 工厂品牌款名称自动辨识功能
    /// </summary>
    public class UploadSpecProduct : BasePage
    {
        /// <summary>
        /// Starts as empty array text, so every early return in InitData still leaves valid JSON
        /// for the markup.
        /// </summary>
        protected string ProcuctJson = "[]";

        protected void Page_Load(object sender, EventArgs e)
        {
            InitData();
        }

        private void InitData()
        {
            int itemId = WebHelper.GetRequestParam("groupId").ToInt32IfNull(0);
            // A negative groupId returns with ProcuctJson still "[]". A groupId that converts to 0
            // is not rejected and is queried as Prec 0.
            if (itemId < 0)
            {
                return;
            }
            List<RaldalinProductRelations> queryResult = ProductHelper.GetErpProductSpecResultList(new QuerySpecParam() { HaveSetRelation = false, ErpProductName = "", Prec = itemId, AnlysisType = productSpecAutoAnlysisTypeEnum.faHuoDanWei });
            // A null result from the helper also keeps the "[]" default.
            if (queryResult == null)
            {
                return;
            }
            ProcuctJson = queryResult.GetJsonByObj();
        }
    }
}
