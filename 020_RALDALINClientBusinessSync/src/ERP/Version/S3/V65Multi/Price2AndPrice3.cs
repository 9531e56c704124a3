/*
 * Price2 sends its two unsynced-price queries to the ledger database held in db.MultiDb.DB. When
 * that database is absent it throws BusinessException with code -1 before any query; otherwise it
 * runs the V50 logic unchanged. Price3 inherits V50.Price3 as is.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class Price2 : ERP.Version.S3.V50.Price2
    {
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            // The base call gets the ledger database, not the outer db passed in.
            return base.GetUnSyncProductPrice(db.MultiDb.DB, cfg, param);
        }
        public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetUnSyncPreSalePrice(db.MultiDb.DB, cfg, param);
        }
    }
    public class Price3 : ERP.Version.S3.V50.Price3
    {
    }
}
