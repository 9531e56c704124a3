/*
 * Works on customers stored in the ERP item table t_Item, always filtered to item class
 * BtypeItemClassID. AddRaldalinSyncCustomer copies chosen items into RaldalinCustomerSelect.
 * GetBtypeList pages through the item tree and hides items already chosen for the shop.
 * GetCustomerCanNot unions reason-coded rows for new, changed, deleted, duplicated and failed
 * customers. Both paging methods set db.PageSize, AddSelect and, where used, filters and sort on
 * the shared db object before calling GetResultToTable. String arguments pass through EscapeSql
 * before being placed inside quoted SQL literals.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
    public class Customer2 : ICustomer2
    {
        /// <summary>
        /// 业务关系是往来单位对象客户的类型 取值为k3自带的往来单位对象类型
        /// </summary>
        public const byte BtypeItemClassID = 1;

        /// <summary>
        /// Doubling single quotes keeps a value inside its '...' literal: O'Neil becomes O''Neil. A
        /// null input stays null, and string.Format renders it as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        ///  添加需要同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bIds">客户编码集合</param>
        /// <returns></returns>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // bIds is a comma-separated list of item numbers. Wrapping both sides in commas makes
            // CHARINDEX match whole numbers only. With bIds "01,02" the list becomes ",01,02,",
            // which contains ",01," but not ",0,". FNumber fills both erpCustomerId and
            // erpCustomerNo.
            string sql =

                   string.Format(@"insert into {0}RaldalinCustomerSelect 
                            (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  
                            select FNumber, FNumber, FName,{1} 
                            from t_Item where FItemClassID={2} and CHARINDEX(',' + FNumber + ',', ',' + '{3}' + ',') > 0", "raldalin_sys_data..", shopId, BtypeItemClassID, EscapeSql(bIds));

            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取BType列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">商店ID</param>
        /// <param name="pageIndex">分页下标索引</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pareId">父Id</param>
        /// <param name="keyword">关键字</param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            // With no pareId the query returns top-level items (FParentID=0). Otherwise it returns
            // the direct children of the item whose number equals pareId.
            string where = "";
            if (string.IsNullOrWhiteSpace(pareId))
            {
                where += " and a.FParentID=0";
            }
            else
            {
                where += string.Format(" and FParentId = (select top 1 FItemID from t_Item where FItemClassID={0} and FNumber='{1}' )", BtypeItemClassID, EscapeSql(pareId));
            }
            // The keyword is a substring match on the item name.
            if (!keyword.IsNullOrEmpty())
            {
                where += string.Format(" and FName like '%{0}%'", EscapeSql(keyword));
            }
            // Items already picked for this shop in RaldalinCustomerSelect are excluded, so each
            // customer can be added only once. Soncount lets the caller tell whether a node has
            // children.
            string sql = string.Format(@"select 
                        FNumber as BtypeID,
                        (select FNumber from t_Item where FItemClassID={0} and FItemID=a.FParentId) as ParID,
                        (select count(0) from t_Item where FItemClassID={1} and FParentId=a.FItemID) as Soncount,
                        FNumber as BUserCode,
                        FName as BFullName 
                        from t_Item a 
                        where FItemClassID={2} 
                        and not exists(select erpCustomerId from {3}RaldalinCustomerSelect where a.FNumber = erpCustomerId and shopId = {4})  and a.FDeleted=0
                        {5} ", BtypeItemClassID, BtypeItemClassID, BtypeItemClassID, "raldalin_sys_data..", shopId, where);

            // The query is wrapped as derived table y and paged by y.BtypeID. GetResultToTable
            // returns the requested page and reports the total row and page counts through out
            // parameters.
            int TotalCount = 0, pageCount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            DataTable dtable = db.GetResultToTable(pageIndex, out TotalCount, out pageCount);
            // Rows map to BtypeInfo through the column aliases BtypeID, ParID, Soncount, BUserCode
            // and BFullName.
            return new QueryListResult<BtypeInfo>()
            {
                list = dtable.ToEntitiyList<BtypeInfo>(),
                count = TotalCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// Lists customers that need attention, each tagged with Reason 1 to 5. ReasonType is a
        /// comma-separated list of codes and must not be null. Results can be filtered by number
        /// and name and are paged.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg,
            string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            var querylist = new QueryListResult<RaldalinCustomerRelations>();

            int shopId = cfg.shopID;
            string[] types = ReasonType.Split(',');
            // An empty ReasonType splits into one empty entry, so it selects all types, as does
            // any "0" entry. For example, "1,3" builds only the new and deleted parts.
            bool getAll = types.Length == 0 || types.Contains("0") || types.Contains(""); // 获取所有类型的记录
            // Limits rows to picked customers. An item also matches when its FNumber starts with a
            // picked number followed by ".", so picking a group number takes in its members.
            var whereCustomer = string.Format(" and  EXISTS(  select ID from {0}RaldalinCustomerSelect where ", "raldalin_sys_data..")
                                + "( erpCustomerId=b.FNumber or erpCustomerId+'.'=LEFT(b.FNumber,len(erpCustomerId)+1) )"
                                + string.Format(" and shopId={0})", cfg.shopID);

            // Each selected part is appended here. " union ALL " is inserted only when a part
            // already exists, so no leading union appears.
            StringBuilder sqlAll = new StringBuilder();
            #region 1.没获取到客户资料
            if (getAll || types.Contains("1"))
            {
                // Reason 1 (new) covers detail, non-deleted items with no relation row and no fail
                // row for this shop, whose number no other such item shares, limited to chosen
                // customers.
                sqlAll.Append(string.Format(@" select b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,
                t.FMobilePhone as ErpBtypeTel,0 as YsTotal,0 as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from t_Item b 
                left join t_Organization t on t.FItemID=b.FItemID
                LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.FItemID and qc.shopID={1}
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.FItemID and qpf.shopID={3}
                where b.FItemClassID={4} and b.FDeleted=0 and b.FDetail=1 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select 1 from t_Item where FItemClassID={5} and FDeleted=0 and FDetail=1 and FNumber=b.FNumber and b.FItemID!=FItemID )
                {6}"
                        , "raldalin_sys_data..", shopId, "raldalin_sys_data..", shopId, BtypeItemClassID, BtypeItemClassID, whereCustomer));
            }
            #endregion
            #region 2.客户资料修改
            if (getAll || types.Contains("2"))
            {

                if (sqlAll.Length > 0)
                    sqlAll.AppendLine(" union ALL ");

                // Reason 2 (changed) covers items that have a relation row whose stored name or
                // number differs from t_Item. Unlike reasons 1 and 4, this part does not apply
                // whereCustomer.
                sqlAll.Append(string.Format(@" 
                --修改 
                 select b.FItemID as ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,
                 t.FMobilePhone as ErpBtypeTel,0 as YsTotal,0 as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from t_Item b 
                left join t_Organization t on t.FItemID=b.FItemID
                LEFT JOIN {0}RaldalinCustomerRelations qc on qc.ErpBtypeID=b.FItemID and qc.shopID={1}
                 left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.FItemID and qpf.shopID={3}
                 where FItemClassID={4} and b.FDeleted=0 and b.FDetail=1 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.FName!= qc.ErpBtypeName Or b.FNumber!=qc.ErpBtypeNo )
                 and Not EXISTS(select 1 from t_Item where FItemClassID={5} and FDeleted=0 and FDetail=1 and FNumber=b.FNumber and b.FItemID!=FItemID )"
                        , "raldalin_sys_data..", shopId, "raldalin_sys_data..", shopId, BtypeItemClassID, BtypeItemClassID));
            }
            #endregion
            #region 3.客户资料删除
            if (getAll || types.Contains("3"))
            {

                if (sqlAll.Length > 0)
                    sqlAll.AppendLine(" union ALL ");

                // Reason 3 (deleted) covers the shop's relation rows that have no matching
                // non-deleted item. Because FDeleted=0 sits in the join condition, a deleted item
                // also leaves b.FItemID NULL. Rows already in the fail table are skipped.
                sqlAll.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from {0}RaldalinCustomerRelations qc 
                LEFT JOIN t_Item b on qc.ErpBtypeID = b.FItemID  and  b.FDeleted=0  and qc.shopID ={1} 
                left join {2}RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={3} 
                where b.FItemID is NULL and qpf.ErpBtypeID is  null and qc.shopID ={4}"
                    , "raldalin_sys_data..", shopId, "raldalin_sys_data..", shopId, shopId));
            }
            #endregion
            #region 4.客户资料有重复名称、编号
            if (getAll || types.Contains("4"))
            {


                if (sqlAll.Length > 0)
                    sqlAll.AppendLine(" union ALL ");

                // Reason 4 (duplicates): one row for each repeated FNumber and one for each
                // repeated FName. The id and the other field come from an arbitrary top 1 match.
                sqlAll.Append(string.Format(@" 
               --编号重复
                select(select top 1 b1.FItemID from t_Item b1 where b1.FNumber = b.FNumber and b1.FItemClassID={2}) as ErpBtypeID,
                b.FNumber as ErpBtypeNo,
                (select top 1 b1.FName from t_Item b1 where b1.FNumber = b.FNumber and b1.FItemClassID={2}) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from t_Item b
                where b.FDeleted=0 and b.FDetail=1 and b.FItemClassID={2} 
                {0}
                and not exists (select 1 from raldalin_sys_data..RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.FItemID and qpf.shopID={1}) 
                GROUP BY b.FNumber HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.FItemID from t_Item b1 where b1.FName = b.FName and b1.FItemClassID={2}) as ErpBtypeID,
                (select top 1 b1.FNumber from t_Item b1 where b1.FName = b.FName and b1.FItemClassID={2}) as ErpBtypeNo,
                b.FName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from t_Item b
                where b.FDeleted=0 and b.FDetail=1 and b.FItemClassID={2} 
                {0}
                and not exists (select 1 from raldalin_sys_data..RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.FItemID and qpf.shopID={1})
                GROUP BY b.FName HAVING count(1) > 1", whereCustomer, shopId, BtypeItemClassID));
            }
            #endregion
            #region 5.客户资料同步失败
            // Reason 5 lists every fail row of the shop with its stored message. The left join
            // keeps the row and leaves number and name NULL when the item no longer exists.
            if (getAll || types.Contains("5"))
            {
                if (sqlAll.Length > 0)
                    sqlAll.AppendLine(" union ALL ");
                sqlAll.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.FNumber as ErpBtypeNo,b.FName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from {0}RaldalinCustomerFail qpf
                 left join t_Item b on qpf.ErpBtypeID=b.FItemID 
                 where qpf.shopID={1}"
                        , "raldalin_sys_data..", shopId));

            }
            #endregion
            //组合分页语句
            if (string.IsNullOrEmpty(sqlAll.ToString())) return querylist;

            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();

            // Reaching this point means at least one part was built. Codes that match no part,
            // such as "9", return the empty result earlier.
            int TotalCount = 0, pageCount = 0;
            db.PageSize = pageSize;
            // The whole union becomes derived table y, so the filters and sort below refer to y's
            // columns. ErpBtypeID is passed as the key column.
            db.AddSelect(string.Format("({0}) y", sqlAll.ToString()), "y.ErpBtypeID");
            // The number and name filters are added only when given, and both use Like on the
            // combined rows.
            if (!string.IsNullOrEmpty(ErpCustomerNo))
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            if (!string.IsNullOrEmpty(ErpCustomerName))
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            // Sorting by Reason keeps rows of the same kind together across pages.
            db.SortColumnNames = "y.Reason asc";
            DataTable dtable = db.GetResultToTable(pageCurrent, out TotalCount, out pageCount);
            // Rows map to RaldalinCustomerRelations through the column aliases shared by all five
            // parts.
            list = dtable.ToEntitiyList<RaldalinCustomerRelations>();

            querylist.list = list;
            querylist.count = TotalCount;
            querylist.pagecount = pageCount;
            querylist.pageindex = pageCurrent;
            querylist.pagesize = pageSize;
            return querylist;
        }

    }

   
}
