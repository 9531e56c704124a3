/*
 * Runs the V50 product-price queries against the ledger database selected on the incoming
 * connection. Both overrides throw a BusinessException when db.MultiDb.DB is missing. Otherwise
 * they pass cfg, the filter dictionary and paging through unchanged, and rowCount and pageCount
 * come back from the base call.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V50.Price
    {
        /// <summary>
        /// 同步价格
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dicWhere">查询条件，条件：【ProNo，erp商品编码，proName，erp商品名称，ProModel,erp商品规格】</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // There is no fallback to db, so price lists are never read from the unselected
                // connection.
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            return base.GetProductPrice(db.MultiDb.DB, cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }

        /// <summary>
        /// 待同步价格列表
        /// </summary>
        /// <param name="cfg">店铺配置</param>
        /// <param name="dicWhere">查询条件 【ErpProId，erp商品编码，ErpProName,erp商品名称，ErpProModel,erp商品规格】</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // Unsynced prices have the same requirement. Nothing is queried when no ledger is
                // selected.
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            return base.GetUnSyncProductPrice(db.MultiDb.DB, cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }

    }
}
