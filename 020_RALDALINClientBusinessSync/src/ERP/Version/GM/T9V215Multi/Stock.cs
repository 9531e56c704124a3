using System;
using System.Collections.Generic;
using System.Linq;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Config;
using System.Transactions;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    /// <summary>
    /// 库存管理  GM ERP v9.2.15 多账套
    /// </summary>
    public class Stock : GM.T9V210.Stock
    {
        #region ERP 仓库信息

        /// <summary>
        /// 获取ERP删除的对照关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">店铺ID</param>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // The storage relation cleanup is scoped to the selected account set's database.
            base.GetErpDeleteRaldalinStorageRelations(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// 根据查询条件获取已经对映的ERP仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopStorageName">仓库名称  为空则不作为查询条件</param>
        /// <param name="EcShopStorageNo">店铺仓库编码  为空则不作为查询条件</param>
        /// <param name="RelationsType">关联状态  为空则不作为查询条件</param>
        /// <param name="stypeType">关联类别  为空则不作为查询条件</param>
        /// <param name="shopID">查询店铺ID</param>
        /// <param name="pageCurrent">当前页码</param>
        /// <param name="pageSize">每页显示数</param>
        /// <param name="rowCount">总行数 0 表示不统计</param>
        /// <returns>QCT仓储关联列表</returns>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }

            // rowCount of 0 is documented as "no count"; this call passes it straight through from
            // the base method.
            return base.GetRaldalinStorageRelations(db.MultiDb.DB, EcShopStorageNo, EcShopStorageName, RelationsType, stypeType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// 获取已对映的ERP仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo">ERP仓库编码 为空则不作为查询条件</param>
        /// <param name="ErpStorageName">ERP仓库名称 为空则不作为查询条件</param>
        /// <param name="pageCurrent">当前页码</param>
        /// <param name="pageSize">每页记录数量</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>ERP仓库信息列表</returns>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // This has no MultiDb check. It reads the shared RaldalinMultiStorageRelations table
            // through the outer db, so mapped warehouses from every account set for the shop come
            // back, each tagged with DbInfoId and DbName.
            var t = string.Format(@"select 
                                qs.ErpStorageID,
                                qs.ErpStorageNo,
                                qs.ErpStorageName,
                                qs.DbInfoId,
                                qs.DbName
                            from RaldalinMultiStorageRelations qs
                            where qs.shopID={0}",
                                shopID);
            // Blank or whitespace-only input adds no filter. A value becomes a parameterised
            // contains-match, so "01" is sent as "%01%".
            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                db.AddInParam("ErpStorageNo", "%" + ErpStorageNo + "%");
                t += " and qs.ErpStorageNo like @ErpStorageNo";
            }

            // The name filter follows the same rule as the number filter: it applies only when
            // non-blank, matches substrings, and stays parameterised.
            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("ErpStorageName", "%" + ErpStorageName + "%");
                t += " and qs.ErpStorageName like @ErpStorageName";
            }


            // Wrapping the query as derived table y lets the pager sort on DbInfoId then
            // ErpStorageID. That gives a stable order across pages, because a storage ID alone can
            // repeat between account sets.
            db.AddSelect("(" + t + ") y", "y.DbInfoId,y.ErpStorageID");
            // PageSize must be set before GetResultToTable, which reads it to cut the page.
            db.PageSize = pageSize;
            int pageCount;
            // pageCount is required by the call signature but is not used here; only rowCount is
            // returned to the caller.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取未对映的Erp仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo">ERP仓库编码 为空则不作为查询条件</param>
        /// <param name="ErpStorageName">ERP仓库名称 为空则不作为查询条件</param>
        /// <param name="ReasonType">原因类别 为空则不作为查询条件</param>
        /// <param name="pageCurrent">当前页码</param>
        /// <param name="pageSize">每页记录数量</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>ERP仓库信息列表</returns>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType,int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Unmapped storages come only from the selected account set, unlike GetStorageCan,
            // which spans all sets.
            return base.GetStorageCanNot(db.MultiDb.DB, ErpStorageNo, ErpStorageName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// 分页根据条件查询实时库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">查询条件</param>
        /// <returns>库存列表</returns>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Real-time stock paging and filtering are done by the base method against the
            // account-set database.
            return base.GetActualStockCan(db.MultiDb.DB, param);
        }

        /// <summary>
        /// 分页根据查询条件获取未能对映的实时库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">查询条件</param>
        /// <returns>仓储信息列表</returns>
        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // The unsynced stock totals are counted within the selected account set only.
            return base.GetUnSyncActualStockTotal(db.MultiDb.DB, param);
        }


        /// <summary>
        /// 分页根据条件查询虚拟库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">查询条件</param>
        /// <returns>库存列表</returns>
        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Virtual stock is calculated from the account-set database, the same as real-time
            // stock.
            return base.GetVirtualStockCan(db.MultiDb.DB, param);
        }

        /// <summary>
        /// 根据查询条件获取已经对映的实时库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo">ERP商品编码 为空则不作为查询条件</param>
        /// <param name="ErpProductName">ERP商品名称 为空则不作为查询条件</param>
        /// <param name="ErpStorageNo">ERP仓库编码 为空则不作为查询条件</param>
        /// <param name="ErpStorageName">ERP仓库名称 为空则不作为查询条件</param>
        /// <param name="pageCurrent">当前页码</param>
        /// <param name="pageSize">每页记录数量</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>库存列表</returns>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // The mapped-stock search uses the single-set logic, with all filters and paging
            // passed through unchanged.
            return base.GetStockAlready(db.MultiDb.DB, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// 获取未对映的实时库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo">ERP商品编码 为空则不作为查询条件</param>
        /// <param name="ErpProductName">ERP商品名称 为空则不作为查询条件</param>
        /// <param name="ErpStorageNo">ERP仓库编码 为空则不作为查询条件</param>
        /// <param name="ErpStorageName">ERP仓库名称 为空则不作为查询条件</param>
        /// <param name="pageCurrent">当前页码</param>
        /// <param name="pageSize">每页记录数量</param>
        /// <param name="rowCount">总行数</param>
        /// <returns>库存列表</returns>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName,int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            // Unmapped stock comes from the selected account set. rowCount is the base method's
            // total for that set.
            return base.GetStockCanNot(db.MultiDb.DB, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopID, pageCurrent, pageSize, out rowCount);
        }
        #endregion
    }
}
