/*
 * Pages through the products that may not be uploaded by passing filter and paging values to a
 * stored procedure. The procedure's first result table is mapped row by row to
 * RaldalinProductRelations, and the first cell of its second table is read as the total row count.
 * Together they form a QueryListResult that replaces the V992 result for this version.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class Product2 : V992.Product2
    {
        #region 获取不允许上传商品列表
        /// <summary>
        /// 获取不允许上传商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // The parameter set and names must match what the Raldalin_GetProductCanNot procedure
            // expects.
            db.AddInParam("Parid", "");
            db.AddInParam("ReasonType", ReasonType);
            db.AddInParam("usercode", ErpProductNo);
            db.AddInParam("fullname", ErpProductName);
            db.AddInParam("page", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            db.AddInParam("shopId", raldalinConfig.shopID);
            db.AddInParam("isPart", 1);

            var dataSet = db.GetDataSetByProc("Raldalin_GetProductCanNot");
            var dt = dataSet.Tables[0];
            // The second result table must exist and hold at least one row, because its first cell
            // is the total across all pages and not the size of this page.
            var rowCount = dataSet.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            List<RaldalinProductRelations> lstModel = dt.ToEntitiyList<RaldalinProductRelations>();
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = lstModel,
                pagecount = rowCount.getPageCount(pageSize),
                count = rowCount,
                pageindex = pageCurrent,
                pagesize = pageSize
            };
        }
        #endregion


    }
}
