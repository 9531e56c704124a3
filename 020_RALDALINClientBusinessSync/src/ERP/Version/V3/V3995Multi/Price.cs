/*
 * Price queries for matched goods, unmatched goods, price relations and synced or unsynced retail
 * prices run only against the ledger database in db.MultiDb.DB. Each method first checks that both
 * MultiDb and its DB are present and throws BusinessException if not. It then passes the ledger
 * connection and all other arguments unchanged to the base implementation, including the out row
 * and page counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    /// <summary>
    /// 第三方开放平台价格相关操作
    /// (Hopson、J6、OpenPlant、奕阳通)多账套版本
    /// </summary>
    [global::RALDALIN.Client.Infrastructure.Version("3.9.9.5")]
    public class Price : A8.V993.Price
    {
        #region 获取已存在对应的商品价格(ERP侧)
        /// <summary>
        /// Prices of goods that already have a match are read from the ledger. rowCount and
        /// pageCount come straight from the base call.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }

            return base.GetProductPrice(db.MultiDb.DB,cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }
        #endregion

        #region 获取不能对应的商品价格
        /// <summary>
        /// Goods whose prices cannot be matched are listed from the ledger with the same filter
        /// dictionary and paging.
        /// </summary>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            
            return base.GetUnSyncProductPrice(db.MultiDb.DB,cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }
        #endregion

        #region 获取商品价格关系
        /// <summary>
        /// Price relations are filtered by keyword, relation type and shop inside the ledger. The
        /// total count is returned through rowCount.
        /// </summary>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            
            return base.GetRaldalinPriceRelations(db.MultiDb.DB, keyWord, RelationsType, shopID, pageCurrent, pageSize, out rowCount);
        }
        #endregion

        #region 未同步商品零售价
        /// <summary>
        /// The unsynced retail price page is built by the base from the ledger. param is not
        /// changed here.
        /// </summary>
        public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetUnSyncPreSalePrice(db.MultiDb.DB, cfg, param);
        }
        #endregion

        #region 已同步商品零售价列表
        /// <summary>
        /// Synced retail prices for shopID come back as a DataTable from the ledger, with no
        /// fallback to db.
        /// </summary>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetSyncPreSalePrice(db.MultiDb.DB,shopID,query);
        }
        #endregion
    }
}
