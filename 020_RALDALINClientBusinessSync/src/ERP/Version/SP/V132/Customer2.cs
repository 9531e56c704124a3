/*
 * Supports choosing which ERP customers take part in sync for a shop and reports how the chosen
 * customers differ from the stored sync relations. The RaldalinCustomerSelect table ties the
 * methods together. AddRaldalinSyncCustomer inserts chosen btype rows into it, and GetBtypeList
 * hides customers already in it. For the new and name-duplicate reasons, GetCustomerCanNot only
 * counts customers that are in it directly or that sit under a chosen parent. Both list methods
 * page through db by wrapping their SQL as derived table y and calling GetResultToTable.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    public class Customer2 : ICustomer2
    {
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, 
            int pageSize, string pareId, string keyword)
        {
            var sub = "";
            // An empty parent id falls back to "00000", so the list always shows the children of
            // one parent.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            // Single quotes are doubled before the values are embedded in the SQL; for example
            // keyword "O'Neil" becomes like '%O''Neil%'.
            sub = $" and ParId = '{pareId.Replace("'", "''")}' ";
            if (!keyword.IsNullOrEmpty())
            {
                sub += $" and bfullname like '%{keyword.Replace("'", "''")}%'";
            }
            // Customers already selected for this shop are excluded. There is no bsonnum filter,
            // so rows that have children are listed too.
            var sql = $@"select btypeid BtypeID,parid ParID,soncount Soncount,busercode BUserCode,bfullname BFullName from btype a 
                        where not exists(select erpCustomerId from RaldalinCustomerSelect where a.btypeid = erpCustomerId and shopId = {shopId})  and a.deleted=0 {sub} ";
            int pagecount = 0;
            int totalCount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out totalCount, out pagecount);
            return new QueryListResult<BtypeInfo>
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = totalCount,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        /// <summary>
        /// 获取不符合同步的商家列表
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="cfg">配置信息</param>
        /// <param name="ReasonType">类型 (1:新增 2:修改 3:删除 4:编号重复 5:失败列表)</param>
        /// <param name="ErpCustomerNo">客户编号</param>
        /// <param name="ErpCustomerName">客户名称</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="pageSize">页大小</param>
        /// <returns>返回不符合同步的商家列表</returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, 
            string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinCustomerRelations> rtnResult = new QueryListResult<RaldalinCustomerRelations>();
            var shopId = cfg.shopID;
            // ReasonType must not be null because Split is called on it. An empty entry or "0"
            // selects every reason: "" gives [""], "1," gives ["1",""], while "1,3" selects only
            // new and deleted.
            string[] _ReasonType = ReasonType.Split(',');
            var query_all = (_ReasonType.Length == 0 || _ReasonType.Contains("0") || _ReasonType.Contains(""));
            // A customer is in scope if it was selected itself or if a selected id equals the
            // leading characters of its ParId; for example erpCustomerId "00001" and ParId
            // "0000100002" match because LEFT returns "00001".
            var rightCustomer = $" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.btypeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={cfg.shopID})";
            StringBuilder sb = new StringBuilder();
            // New: active, non-deleted leaf customers that have no relation and no failure row for
            // the shop, whose user code is unique among such rows, and that are in the selected
            // scope.
            if (query_all || _ReasonType.Contains("1"))
            {
                //新增
                sb.Append($@" select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={shopId}
                where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                {rightCustomer}
               ");
            }

            // Changed: customers that already have a relation but whose name, code or receivable
            // and payable totals differ from it, with nulls compared as 0. Unlike the new rows,
            // this branch is not narrowed by rightCustomer.
            if (query_all || _ReasonType.Contains("2"))
            {
                //修改
                if (sb.Length > 0) sb.AppendLine(" union ALL ");
                sb.AppendFormat(@" 
                --修改 
                 select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                 b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message
                 from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                 left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={0}
                 where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.bFullName!= qc.ErpBtypeName Or b.bUserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0) )
                 and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                ", shopId);
            }

            // Deleted: relations for this shop whose brec no longer matches a non-deleted btype
            // row and that have no failure row; the totals are reported as 0.
            if (query_all || _ReasonType.Contains("3"))
            {
                //删除
                if (sb.Length > 0) sb.AppendLine(" union ALL ");
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0  and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.brec is NULL and qpf.ErpBtypeID is  null and qc.shopID ={0}", shopId);
            }

            // Duplicates come from two grouped queries: user codes shared by more than one active
            // leaf where at least one holder is in scope, and full names shared by more than one
            // in-scope leaf. The id and name shown are the top 1 values from all btype rows with
            // that code or name.
            if (query_all || _ReasonType.Contains("4"))
            {
                //编号重复
                if (sb.Length > 0) sb.AppendLine(" union ALL ");
                sb.Append($@" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeID,
                b.BUserCode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 
                and EXISTS(select b2.brec from btype b2 where b2.deleted = 0 and b2.bsonnum = 0 and b2.bUserCode = b.bUserCode
                    and EXISTS(select ID from RaldalinCustomerSelect where ( erpCustomerId=b2.btypeId or erpCustomerId=LEFT(b2.ParId,len(erpCustomerId)) ) and shopId={cfg.shopID}))
                GROUP BY b.bUserCode HAVING count(1) > 1
                
                UNION all--名称重复
                select(select top 1 b1.brec from btype b1 where b1.bFullName = b.bFullName) as ErpBtypeID,
                (select top 1 b1.bUserCode from btype b1 where b1.bFullName = b.bFullName) as ErpBtypeNo,
                b.bFullName as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message
                 from btype b
                where b.deleted = 0 and b.bsonnum = 0 
                {rightCustomer}
                GROUP BY b.bFullName HAVING count(1) > 1");
            }

            // Failed: every failure row for the shop, with the current code and name taken from
            // btype and the message from the failure row.
            if (query_all || _ReasonType.Contains("5"))
            {
                //失败列表
                if (sb.Length > 0) sb.AppendLine(" union ALL ");
                sb.AppendFormat($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.bUserCode as ErpBtypeNo,b.bfullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec 
                 where qpf.shopID={shopId}
                ");
            }

            // If no reason matched, for example ReasonType "9", nothing is queried and the empty
            // result is returned.
            if (string.IsNullOrEmpty(sb.ToString()))
                return rtnResult;
            List<RaldalinCustomerRelations> plist = new List<RaldalinCustomerRelations>();
            int pagecount = 0;
            int totalCount = 0;
            db.PageSize = pageSize;
            db.AddSelect($"({sb.ToString()}) y", "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // The code and name filters are applied to the unioned result as exact matches.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Equal);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Equal);
            }
            // Sorting by Reason groups the page as new, changed, deleted, duplicate and failed, in
            // that order.
            db.SortColumnNames = "y.Reason asc";

            plist = db.GetResultToTable(pageCurrent, out totalCount, out pagecount).ToEntitiyList<RaldalinCustomerRelations>();
            rtnResult.list = plist;
            rtnResult.count = totalCount;
            rtnResult.pagecount = pagecount;
            rtnResult.pageindex = pageCurrent;
            rtnResult.pagesize = pageSize;
            return rtnResult;
        }

        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Commas are wrapped around both the id list and each btypeid, so only whole entries
            // match. With bIds "01,0102", btypeid "01" finds ",01," in ",01,0102,", while "0" does
            // not match.
            string sql = "insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) " +
                " select btypeid, busercode, bfullname,{0} from btype where CHARINDEX(',' + btypeid + ',', ',' + '{1}' + ',') > 0";
            // A null bIds is treated as an empty string, and quotes are doubled before the list is
            // embedded in the SQL.
            sql = string.Format(sql, shopId, (bIds ?? "").Replace("'", "''"));
            return db.ExecSQL(sql);
        }
    }
}
