/*
 * Adapts the CMSQIIV210 price queries and the price update to a connection that has a selected
 * account set. Each override checks that the incoming db carries an account set in db.MultiDb with
 * its own DB connection. If either is null, it throws a BusinessException with code -1. Otherwise
 * it calls the same base method with db.MultiDb.DB, so the base logic runs against the chosen
 * account set's database instead of the outer connection. Paging arguments and out parameters pass
 * through unchanged.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    /// <summary>
    /// Any CMSQIIV210 price member that is not overridden here is inherited as is and runs against
    /// whatever db the caller passes.
    /// </summary>
    public class Price : CMSQIIV210.Price
    {
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetProductPrice(db.MultiDb.DB, cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetUnSyncProductPrice(db.MultiDb.DB, cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetRaldalinPriceRelations(db.MultiDb.DB, keyWord, RelationsType, shopID, pageCurrent, pageSize, out rowCount);
        }
        public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetUnSyncPreSalePrice(db.MultiDb.DB, cfg, param);
        }
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetSyncPreSalePrice(db.MultiDb.DB, shopID, query);
        }
        /// <summary>
        /// The write path follows the same guard as the reads: with no account set selected, the
        /// row never reaches the base update and nothing is written.
        /// </summary>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.SetRaldalinProductPrice(db.MultiDb.DB, dr);
        }
    }
}
