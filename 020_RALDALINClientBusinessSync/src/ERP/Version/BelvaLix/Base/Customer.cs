/*
 * Reads customer-to-shop relations and their scope sync logs for this ERP version.
 * GetSyncedCustomerScopeList turns the optional dicWhere keys into extra AND clauses, then wraps a
 * joined select as a derived table so the db helper can page it. The other list methods call
 * stored procedures, reading the rows from table 0 and the total count from table 1, and work out
 * the page count with pageHelper.getPageCount. GetCustomerScopeInfoByErpId reuses the
 * unsynced-scope procedure for a single ERP id and returns its first row.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BelvaLix.Base
{
    public class Customer : ICustomer
    {
        /// <summary>
        /// Joins the relation to [客商] on the ERP id within the shop and returns the customer linked
        /// to shop user userId.
        /// </summary>
        public override BtypeInfo GetErpBtypeByEcShopUserId(IDataBase db, int shopId, string userId)
        {
            var sql = $@" select a.EcShopStoreID,b.[编号] as BUserCode,b.[名称] as BFullname,b._id as BTypeId 
                            from RaldalinCustomerRelations a
                            inner join [客商] b on a.ErpBtypeID = b._id and a.shopID ={shopId}
                            where a.EcShopStoreID =@userId";
            db.AddInParam("userId", userId);

            return db.GetEntity<BtypeInfo>(sql);
        }

        public override QueryListResult<RaldalinCustomerScopeLog> GetSyncedCustomerScopeList(IDataBase db, QueryPageParam query)
        {
            // Collects AND clauses that are appended after the fixed where on shopID; each clause
            // starts with " and".
            StringBuilder strWhereSyncState = new StringBuilder();
            string keywords = "";
            if (query.dicWhere.TryGetValue("keyword", out keywords) && !string.IsNullOrWhiteSpace(keywords))
            {
                // The code must match exactly, while the name is a substring match. Keyword "A1"
                // finds code A1 or any name containing A1.
                strWhereSyncState.Append(" and (b.编号=@ErpUserCode or b.名称 like @ErpFullName)");
                db.AddInParam("ErpUserCode", keywords);
                db.AddInParam("ErpFullName", "%" + keywords + "%");
            }
            string selectType = "";
            if (query.dicWhere.TryGetValue("selectType", out selectType) && !string.IsNullOrWhiteSpace(selectType))
            {
                // Only "1" (has a log row) and "2" (no log row) add a clause; other values add
                // nothing.
                switch (selectType)
                {
                    case "1":
                        strWhereSyncState.Append(" and qpcf.Id is not null");
                        break;
                    case "2":
                        strWhereSyncState.Append(" and qpcf.Id is null");
                        break;
                }
            }
            string syncState_str;
            if (query.dicWhere.TryGetValue("syncState", out syncState_str) && !string.IsNullOrWhiteSpace(syncState_str))
            {
                // 0 means no log row exists yet. Any other value is compared with SyncState, so
                // "2" yields qpcf.SyncState=2.
                int syncState = syncState_str.ToInt32IfNullOrEmpty();
                db.AddInParam("syncState", syncState);
                if (syncState == 0)
                    strWhereSyncState.Append(" and qpcf.Id is null");
                else
                    strWhereSyncState.Append(" and qpcf.SyncState=@syncState");
            }
            else
            {
                // With no syncState, customers never logged are kept, and any whose log has
                // SyncState 2 are left out.
                strWhereSyncState.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");
            }

            var sql = $@"select 
                                qp.Id,
                                qp.ShopId,
                                qp.ErpBtypeID as ErpCustomerId,
                                b.编号  as ErpCustomerNo,
                                b.名称 as  ErpCustomerName,
                                qp.EcShopStoreID as EcShopCustomerId,
                                qpcf.ScopeInfo,
                                qpcf.SyncState,
                                qpcf.ErrorMsg,
                                qpcf.CreateTime,
                                qpcf.UpdateTime
                                from RaldalinCustomerRelations qp
                                INNER JOIN 客商 b on b._id = qp.ErpBtypeID and qp.shopID=@ShopId
                                LEFT JOIN RaldalinCustomerScopeLog qpcf on qpcf.ErpCustomerId=qp.ErpBtypeID and qpcf.ShopId=@ShopId
                                where qp.shopID=@ShopId {strWhereSyncState}";

            db.AddInParam("ShopId", query.shopId);

            int rowCount = 0, reCount = 0;

            db.PageSize = query.pageSize;
            // The full query becomes derived table y, and y.Id is given as the paging key, so
            // filters apply before paging.
            db.AddSelect($"({sql})y", "y.Id");

            var list = db.GetResultToTable(query.pageIndex, out rowCount, out reCount).ToEntitiyList<RaldalinCustomerScopeLog>();

            query.rowCount = rowCount;
            query.pageCount = reCount;

            return new QueryListResult<RaldalinCustomerScopeLog>()
            {
                list = list,
                count = rowCount,
                pagecount = reCount,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
        }

        public override QueryListResult<ErpScopeDto> GetScopeList(IDataBase db, QueryPageParam query)
        {
            // dicWhere is not read; code and name are sent empty, and only the page and shop vary.
            db.AddInParam("usercode", "");
            db.AddInParam("fullname", "");
            db.AddInParam("page", query.pageIndex);
            db.AddInParam("pageSize", query.pageSize);
            db.AddInParam("shopId", query.shopId);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetScopeList");
            int rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            // The procedure returns only a total, so the page count is computed from it and the
            // page size.
            int pageCount = pageHelper.getPageCount(rowCount, query.pageSize);
            List<ErpScopeDto> list = ds.Tables[0].ToEntitiyList<ErpScopeDto>();
            return new QueryListResult<ErpScopeDto>()
            {
                list = list,
                count = rowCount,
                pagecount = pageCount,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
        }

        public override QueryListResult<RaldalinCustomerScopeLog> GetUnSyncCustomerScopeList(IDataBase db, QueryPageParam query)
        {
            string bRec = "";
            string parId = "";
            // If dicWhere is null, both values stay "". If a key is missing, TryGetValue sets it
            // to null.
            query.dicWhere?.TryGetValue("bRec", out bRec);
            query.dicWhere?.TryGetValue("parId", out parId);
            db.AddInParam("Parid", parId);
            db.AddInParam("usercode", "");
            db.AddInParam("fullname", "");
            // The procedure takes parameters by name, so "seletType" must keep exactly this
            // spelling.
            db.AddInParam("seletType", "");
            db.AddInParam("syncState", -1);
            db.AddInParam("page", query.pageIndex);
            db.AddInParam("pageSize", query.pageSize);
            db.AddInParam("shopId", query.shopId);
            db.AddInParam("bRec", bRec);
            DataSet ds = db.GetDataSetByProc("RALDALIN_GetUnSyncCustomerScopeList");
            int rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            int pageCount = pageHelper.getPageCount(rowCount, query.pageSize);
            List<RaldalinCustomerScopeLog> list = ds.Tables[0].ToEntitiyList<RaldalinCustomerScopeLog>();
            return new QueryListResult<RaldalinCustomerScopeLog>()
            {
                list = list,
                count = rowCount,
                pagecount = pageCount,
                pageindex = query.pageIndex,
                pagesize = query.pageSize
            };
        }

        /// <summary>
        /// Reuses the unsynced-scope procedure with bRec set to erpId, reading page 1 with up to
        /// 1000 rows.
        /// </summary>
        public override RaldalinCustomerScopeLog GetCustomerScopeInfoByErpId(IDataBase db, int shopId, string erpId)
        {
            db.AddInParam("Parid", "");
            db.AddInParam("usercode", "");
            db.AddInParam("fullname", "");
            db.AddInParam("seletType", "");
            db.AddInParam("syncState", -1);
            db.AddInParam("page", 1);
            db.AddInParam("pageSize", 1000);
            db.AddInParam("shopId", shopId);
            db.AddInParam("bRec", erpId);
            DataSet ds = db.GetDataSetByProc("RALDALIN_GetUnSyncCustomerScopeList");
            List<RaldalinCustomerScopeLog> list = ds.Tables[0].ToEntitiyList<RaldalinCustomerScopeLog>();
            // No row returns null; otherwise only the first row is used.
            if (list == null || list.Count <= 0)
            {
                return null;
            }
            return list[0];
        }
    }
}
