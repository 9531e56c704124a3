/*
 * Returns one page of available ERP stock for a shop by calling a SymeVia-specific stored
 * procedure, overriding the inherited stock query. The SKU id filter is normalised, every filter
 * and paging value is bound as a parameter, the first result set is mapped to StockInfo rows and
 * the second supplies the total row count used for the page count.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.SymeVia.Result;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SymeVia.H3V166
{
    /// <summary>
    /// 库存同步
    /// </summary>
    public class Stock : HH.V133.Stock
    {
        /// <summary>
        /// 【辅助接口】【有效】 获取erp可用库存信息(只取可用的)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">查询参数</param>
        /// <returns></returns>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            string ecshopSkuIds = string.Empty;
            //取传入得skuid，保证sku数据
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                // The comma-separated ids are parsed to integers and rejoined with commas. When
                // the input is empty or yields no ids, an empty string is passed to the procedure.
                var skuids = param.EcshopSkuIds.ToInt32List(',');
                if (skuids != null && skuids.Any())
                    ecshopSkuIds = skuids.ToJoinString(',');
            }
            db.AddInParam("shopId", param.shopID);
            //传入得skuid
            db.AddInParam("EcShopSkuIDs", ecshopSkuIds);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            //判断是否用于库存查询
            db.AddInParam("isSyncTask", param.isSyncTask); //如果是查询库存 1

            var dataset = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock_SymeVia");
            if (dataset == null || dataset.Tables == null || dataset.Tables.Count == 0)
                throw new BusinessException("存储过程Qct_GetUnSyncActualStock_HHMars执行失败");
            var dataTable = dataset.Tables[0];
            // The first cell of the second table is the total row count across all pages. A value
            // that cannot be parsed becomes 0.
            var rowCount = dataset.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            List<StockInfo> ls = dataTable.ToEntitiyList<StockInfo>();
            // The page count is derived from the total rows and the page size, not from the rows
            // returned in this page.
            return new PageResult<List<StockInfo>>
            {
                data = ls,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = global::RALDALIN.Client.Infrastructure.pageHelper.getPageCount(rowCount, param.pageSize)
            };
        }
    }
}
