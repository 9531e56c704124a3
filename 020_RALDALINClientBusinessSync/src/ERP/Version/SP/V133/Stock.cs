/*
 * Lists stock that has not yet been synced, one page at a time, for V133; the other V132 stock
 * operations are inherited unchanged. The SKU id filter is normalised first, all filters and
 * paging values go to one stored procedure, and its first table becomes StockInfo entities.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V133
{
    /// <summary>
    /// 库存同步操作
    /// </summary>
    public class Stock : SP.V132.Stock
    {
        /// <summary>
        /// Pages through stock not yet synced by calling Raldalin_GetUnSyncActualStock. Table 0 holds
        /// the rows and table 1 holds the total count.
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // The comma-separated SKU ids are parsed by ToInt32List and re-joined with commas.
            // When the input is empty, or parsing yields no ids, an empty string is sent instead.
            string EcshopSkuIdsConvert = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                List<int> eList = param.EcshopSkuIds.ToInt32List(',');
                if (eList != null && eList.Any())
                {
                    EcshopSkuIdsConvert = eList.ToJoinString(',');
                }
            }

            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", EcshopSkuIdsConvert);
            db.AddInParam("ErpProductNo", param.ErpProductNo);//设置产品编号
            db.AddInParam("ErpProductName", param.ErpProductName);//设置产品名称
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);//设置仓库编号
            db.AddInParam("ErpStorageName", param.ErpStorageName);//设置仓库名称
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            DataSet dataSet = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock");
            // A missing DataSet or one with no tables raises a BusinessException with code -1
            // instead of returning an empty page.
            if (null == dataSet || dataSet.Tables == null || dataSet.Tables.Count == 0)
            {
                throw new BusinessException("存储过程Qct_GetUnSyncActualStock执行失败", -1);
            }
            var localDataDataTable = dataSet.Tables[0];
            // The count cell is read as a string and converted with a default of 0, so a null cell
            // gives a rowCount of 0.
            var rowCount = dataSet.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            var list= localDataDataTable.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>
            {
                data = list,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize)
            };
        }


    }
}
