/*
 * Customer-selection operations for multi-account H7V150, run against the account-set database
 * db.MultiDb.DB. Every method throws BusinessException when that database is missing.
 * GetCustomerCanNot and AddRaldalinSyncCustomer forward to the base class, while GetBtypeList
 * pages the btype table itself, listing customers under one parent that a shop can still choose.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Customer2 : ERP.Version.HHErp.H7V150.Customer2
    {
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetCustomerCanNot(db.MultiDb.DB, cfg, ReasonType, ErpCustomerNo, ErpCustomerName, pageCurrent, pageSize);
        }

        /// <summary>
        /// The query runs on the account-set connection, not on masterDb. Every parameter is added
        /// to that same object so the SQL it executes can see them.
        /// </summary>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase masterDb, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            if (masterDb.MultiDb == null || masterDb.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            IDataBase db = masterDb.MultiDb.DB;
            // A null or empty pareId becomes "0", so an absent parent id is queried as ParId 0.
            if(pareId.IsNullOrEmpty())
            {
                pareId = "0";
            }
            db.AddInParam("ParId", pareId);
            var where = " and ParId = @ParId ";
            // Keyword search is a substring match on bfullname: "abc" is bound as "%abc%".
            if (!keyword.IsNullOrEmpty())
            {
                db.AddInParam("Keyword", "%" + keyword + "%");
                where += " and bfullname like @Keyword";
            }
            // Lists only customers that are not stopped, not deleted, and not yet in
            // RaldalinCustomerSelect for this shop. This keeps already chosen customers from being
            // offered again.
            string sWhere = $@"select btypeid BtypeID,parid ParID,soncount Soncount,busercode BUserCode,bfullname BFullName 
                                from btype a where a.isStop=0 
                               and not exists(select erpCustomerId from RaldalinCustomerSelect where a.btypeid = erpCustomerId and shopId = {shopId})  and a.deleted=0 {where} ";

            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            // The page is taken from the subquery aliased y, with y.BtypeID given to AddSelect.
            // The count and pagecount of the result come back through GetResultToTable's out
            // parameters.
            db.AddSelect("(" + sWhere + ")y", "y.BtypeID");
            var dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = rowCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.AddRaldalinSyncCustomer(db.MultiDb.DB, shopId, bIds);
        }
    }
}
