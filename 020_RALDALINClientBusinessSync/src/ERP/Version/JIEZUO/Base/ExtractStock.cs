/*
 * Pages a shop's ERP stock through the RALDALIN_Extract_StockList procedure, or its _redo variant
 * when isRedo is set, using the database named by the shop's "dbname" setting. Each stock row is
 * copied into a RaldalinExtractStock. A blank warehouse number is filled from the warehouse name
 * and a blank product number from the product name. The second returned table supplies the total
 * row count.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.APIResult;
using System.Dynamic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO.Base
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// 获取仓库的库存列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ErpProductNo;
            // A missing ErpProductNo key leaves the value null, and that null is still sent as the
            // parameter.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            string dbName = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");

            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            var ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            var result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            // Anything other than exactly two tables, or an empty first table, returns zero counts
            // with null data.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            var list = new List<RaldalinExtractStock>();
            var dtList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();

            foreach (var item in dtList)
            {
                var stockExt = item.Copy<RaldalinExtractStock>();
                // For example, a row with a blank WarehouseNo and WarehouseName "Main" ends up
                // with WarehouseNo "Main".
                stockExt.WarehouseNo = stockExt.WarehouseNo.IsNullOrWhiteSpace() ? stockExt.WarehouseName : stockExt.WarehouseNo;
                stockExt.ErpProductNo = stockExt.ErpProductNo.IsNullOrWhiteSpace() ? stockExt.ErpProductName : stockExt.ErpProductNo;
                // OriginalInfo is serialized from the row as read, before the number fallbacks
                // above were applied.
                stockExt.OriginalInfo = item.GetJsonByObj();
                stockExt.ShopId = param.shopId;
                list.Add(stockExt);
            }
            result.data = list;
            // The total comes from the second table's first cell, read as 0 when null.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }
    }
}
