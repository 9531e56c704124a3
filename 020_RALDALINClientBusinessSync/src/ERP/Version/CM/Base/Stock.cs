using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// 库存: the stock that can be synced, read through the sync procedures installed in the ERP
    /// database (actual stock, virtual stock, actual stock totals); each returns the page in its
    /// first table and the total count in its second. CM has GM's tables and procedures, so the
    /// totals and the virtual stock are read as GM's base reads them.
    /// </summary>
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Interface.IStock
    {
        /// <summary>
        /// 不能同步的实际库存总量 (GM's Raldalin_GetUnSyncActualStockTotal call)
        /// </summary>
        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            return new GM.Base.Stock().GetUnSyncActualStockTotal(db, param);
        }

        /// <summary>
        /// 可同步的实际库存
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", SkuIds(param));
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("isSyncTask", param.isSyncTask);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                throw new BusinessException("存储过程Raldalin_GetUnSyncActualStock执行失败", -1);
            }
            return Page(ds, param);
        }

        /// <summary>
        /// 可同步的虚拟库存 (GM's Raldalin_GetUnSyncVirtualStock call)
        /// </summary>
        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            return new GM.Base.Stock().GetVirtualStockCan(db, param);
        }

        /// <summary>
        /// The shop SKU ids of the query as a comma list of numbers ("" for all).
        /// </summary>
        private static string SkuIds(QueryStockCanParam param)
        {
            if (string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                return "";
            }
            List<int> skuList = param.EcshopSkuIds.ToInt32List(',');
            return skuList != null && skuList.Any() ? skuList.ToJoinString(',') : "";
        }

        private static PageResult<List<StockInfo>> Page(DataSet ds, QueryStockCanParam param)
        {
            int total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            return new PageResult<List<StockInfo>>
            {
                data = ds.Tables[0].ToEntitiyList<StockInfo>(),
                pageSize = param.pageSize,
                rowCount = total,
                pageCount = pageHelper.getPageCount(total, param.pageSize)
            };
        }
    }
}
