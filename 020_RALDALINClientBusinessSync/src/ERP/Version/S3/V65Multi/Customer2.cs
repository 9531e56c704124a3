/*
 * Applies the V50 Customer2 listing and sync-customer operations to the selected ledger. All four
 * overrides require db.MultiDb.DB and throw a BusinessException without it. They then delegate
 * with the original arguments to the base method on that ledger database.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class Customer2 : global::RALDALIN.Client.Business.Sync.ERP.Version.S3.V50.Customer2
    {
        /// <summary>
        /// 原末级供应商，往前端界面传能关联的客户，返回的数据也是客户对象
        /// </summary>
        /// <param name="cfg">配置参数</param>
        /// <param name="ErpCustomerNo">供应商编码</param>
        /// <param name="ErpCustomerName">供应商名称</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns>满足条件的供应商</returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // ReasonType, filters and paging go to the base call unchanged, only with the
                // ledger database swapped in.
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            return base.GetCustomerCanNot(db.MultiDb.DB, cfg, ReasonType, ErpCustomerNo, ErpCustomerName, pageCurrent, pageSize);
            
        }

        /// <summary>
        /// 客户列表
        /// </summary>
        /// <param name="cfg">配置参数</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页显示几条</param>
        /// <returns>客户列表</returns>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase masterDb, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            if (masterDb.MultiDb == null || masterDb.MultiDb.DB == null)
            {
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            // masterDb is only the carrier of the selection. The list query runs in the ledger
            // database taken from it.
            IDataBase db = masterDb.MultiDb.DB;
            return base.GetBtypeList(db, shopId, pageIndex, pageSize, pareId, keyword);
        }


        /// <summary>
        /// 添加客户
        /// </summary>
        /// <param name="masterDb">数据库事物</param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="bIds">ERP客户ID</param>
        /// <returns>新生成数量</returns>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                // The IDs in bIds are added inside the selected ledger, so the same IDs refer to
                // that ledger's customers.
                throw new global::RALDALIN.Client.Business.Sync.CustomEx.BusinessException("账套信息不能为空");
            }
            return base.AddRaldalinSyncCustomer(db.MultiDb.DB, shopId, bIds);
        }
    }
}
