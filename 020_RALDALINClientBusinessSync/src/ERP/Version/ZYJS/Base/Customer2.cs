/*
 * Manages which ERP clients a shop chooses to sync. Chosen clients are copied into
 * RaldalinCustomerSelect. GetBtypeList pages through the non-deleted clients under one parent that
 * have not been chosen yet, so a client disappears from it once added. GetCustomerCanNot builds a
 * filter limiting rows to chosen clients or clients under a chosen category, then hands the work
 * to CustomerHelper.GetCustomerCanNot.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    public class Customer2 : ICustomer2
    {
        /// <summary>
        /// Copies the chosen clients into RaldalinCustomerSelect for this shop. bIds is a
        /// comma-separated list of class_id values.
        /// </summary>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Both class_id and the list are wrapped in commas. So with bIds "12,30", id 12
            // matches ",12,", but 112 does not. A null bIds becomes "", which matches nothing and
            // inserts no rows.
            string sql = @"insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select class_id, serial_number, name,{0} from Clients where CHARINDEX(',' + class_id + ',', ',' + @bIds + ',') > 0";
            // shopId is an int formatted into the select list, so every copied row is stamped with
            // this shop.
            sql = string.Format(sql, shopId);
            db.AddInParam("bIds", bIds ?? "");
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取客户列表
        /// </summary>
        /// <param name="pareId">上级ID</param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {

            string whereKey = "";
            // With no parent given, the list starts at the root "000000".
            if (pareId.IsNullOrEmpty())
            {
                pareId = "000000";
            }
            whereKey = " and parent_id = @parId ";
            db.AddInParam("parId", pareId);
            if (!keyword.IsNullOrEmpty())
            {
                // The keyword is passed as a parameter and matched anywhere in the name.
                whereKey += " and name like '%' + @keyword + '%'";
                db.AddInParam("keyword", keyword);
            }
            // Clients already in RaldalinCustomerSelect for this shop are left out. child_count is
            // not filtered, so categories are listed as well as leaf clients.
            string sql = string.Format(@"select class_id BtypeID,parent_id ParID,child_count Soncount,serial_number BUserCode,name BFullName 
                from Clients a where a.deleted=0 and (csflag=0 or csflag=2)
                and not exists(select erpCustomerId from RaldalinCustomerSelect where a.class_id = erpCustomerId and shopId = {0})  {1} ", shopId, whereKey);
            db.AddSelect("(" + sql + ") y", "y.BtypeID");
            db.PageSize = pageSize;
            int rowCount;
            int pageCount;
            DataTable dBBase = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<BtypeInfo>()
            {
                list = dBBase.ToEntitiyList<BtypeInfo>(),
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize,
                count = rowCount
            };
        }

        /// <summary>
        /// rowCount comes from the helper, and the page count is worked out again from rowCount and
        /// pageSize. When the helper builds no query, list is null and count is 0.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {

            // A client counts as selected if its own id is in RaldalinCustomerSelect, or if the
            // selected id is a prefix of its parent_id. Selecting a category therefore also covers
            // the clients beneath it.
            string sqlSelectBtype = string.Format(@" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.class_id or erpCustomerId=LEFT(b.parent_id,len(erpCustomerId)) ) and shopId={0})", cfg.shopID);
            int rowCount;

            // The filter is appended only to the helper's "new" (1) and "duplicate number" (4)
            // branches. Example: erpCustomerId "000001" and a client with parent_id "000001000002"
            // gives LEFT(parent_id, 6) = "000001", so that client counts as selected.
            List<RaldalinCustomerRelations> RaldalinCustomerReltions = CustomerHelper.GetCustomerCanNot(db, ErpCustomerNo, ErpCustomerName, ReasonType,cfg.shopID,
                   pageCurrent, pageSize, out rowCount, sqlSelectBtype);
            QueryListResult<RaldalinCustomerRelations> result = new QueryListResult<RaldalinCustomerRelations>
            {
                list = RaldalinCustomerReltions,
                count = rowCount,
                pagecount = pageHelper.getPageCount(rowCount, pageSize),
                pageindex = pageCurrent,
                pagesize = pageSize
            };
            return result;
        }
    }
}
