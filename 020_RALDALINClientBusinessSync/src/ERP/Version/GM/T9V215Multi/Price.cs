/*
 * Reads shop-controlled prices, and products not yet allowed to sync prices, from the selected
 * child account rather than the incoming connection. Both overrides throw BusinessException code
 * -1 when db.MultiDb or its DB is null. They then call the T9V210 base with the child database;
 * cfg, filters, paging and the rowCount and pageCount outputs pass straight through.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Price
    {
        #region 获取商城控制价格
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetProductPrice(db.MultiDb.DB, cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }
        #endregion

        #region 获取商城商品未允许同步控制价格
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            // Same guard as above; the out counts are whatever the base sets.
            return base.GetUnSyncProductPrice(db.MultiDb.DB, cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }
        #endregion
    }
}
