/*
 * Reads ERP client records from the btype table and tracks which of them a shop has picked for
 * syncing. GetBtypeList pages through undeleted clients that the shop has not picked yet, and
 * AddRaldalinSyncCustomer stores chosen ids in RaldalinCustomerSelect. GetCustomerCanNot then
 * limits btype to picked clients and unions one sub-query per reason code: new, changed, removed,
 * duplicate code or name, and failed. Each query goes through the paging IDataBase in a fixed
 * order: set PageSize, call AddSelect with a key column, optionally add where clauses and a sort,
 * then call GetResultToTable for the page and its counts.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// Holds no fields; every method is handed the IDataBase it queries, so paging state is set up
    /// on that object for each call.
    /// </summary>
    public class Customer2 : ICustomer2
    {
        /// <summary>
        /// 通过ERP获取客户基础信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string strWhere = "";

            // An empty parent id falls back to the fixed id "00000", so a query without a parent
            // still filters on one ParId.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            // Single quotes are doubled so an id that contains a quote stays inside the SQL
            // literal.
            strWhere = string.Format(" and ParId = '{0}'  ", pareId.Replace("'", "''"));
            if (!keyword.IsNullOrEmpty())
            {
                // The keyword filter replaces the parent filter instead of adding to it, so a
                // search covers every parent: pareId "00001" with keyword "abc" gives only " and
                // fullname like '%abc%'".
                strWhere = string.Format(" and fullname like '%{0}%'", keyword.Replace("'", "''"));
            }
            // Clients already in RaldalinCustomerSelect for this shop are left out, so the picker
            // only offers ones not yet chosen.
            string erpSql = string.Format(@"select typeid BtypeID,parid ParID,sonnum Soncount,usercode BUserCode,fullname BFullName from btype a 
                        where a.deleted=0 and isclient = 1 AND not exists(select erpCustomerId from RaldalinCustomerSelect where a.typeid = erpCustomerId and shopId = {0}) {1} ", shopId, strWhere);

            int recordCount = 0, pageCount = 0;
            // PageSize must be set before GetResultToTable runs; AddSelect wraps the query as
            // derived table y and pages it on y.BtypeID.
            db.PageSize = pageSize;
            db.AddSelect("(" + erpSql + ")y", "y.BtypeID");
            DataTable pageData = db.GetResultToTable(pageIndex, out recordCount, out pageCount);

            return new QueryListResult<BtypeInfo>
            {
                list = pageData.ToEntitiyList<BtypeInfo>(),
                count = recordCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        /// <summary>
        /// 获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="ReasonType"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            var result = new QueryListResult<RaldalinCustomerRelations>();
            int shopId = cfg.shopID;
            // An empty ReasonType splits to [""], which counts as "all", and so does any "0"
            // entry. Otherwise only the listed codes add their branch, so "1,3" builds only the
            // new and removed branches.
            string[] ReasonTypes = ReasonType.Split(',');
            bool filterAll = ReasonTypes.Length == 0 || ReasonTypes.Contains("0") || ReasonTypes.Contains("");
            // A client counts as selected when its own typeid is in RaldalinCustomerSelect, or when
            // a selected id equals the leading characters of its ParId. Choosing a parent class
            // therefore brings in every client beneath it.
            string strWhere = string.Format(@" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", cfg.shopID);
            var customerCanNottrade = new StringBuilder();
            // Reason 1 covers picked leaf clients (sonnum=0) that have neither a relation row nor
            // a failure row for this shop. EcShopStoreID is 0 because no store mapping exists yet.
            if (filterAll || ReasonTypes.Contains("1"))
            {//待上传
                customerCanNottrade.Append(string.Format(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={1}
                -- left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                -- left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null AND b.isclient = 1
                -- and g1.usercode is null 
                {2}
               ", shopId, shopId, strWhere
               ));
                // The line break ends this branch, so the text added next starts on a fresh line
                // and not inside the last line of this SQL.
                customerCanNottrade.AppendLine();
            }
            // Reason 2 covers mapped clients whose name, code or receivable or payable total
            // differs from the values stored in the relation row. isnull turns a missing total
            // into 0 on both sides, so null and 0 count as equal. strWhere is not added here, so
            // every mapped client of the shop is compared.
            if (filterAll || ReasonTypes.Contains("2"))
            {
                // A separator is added only when an earlier branch exists, so the first chosen
                // branch never starts with UNION ALL.
                if (customerCanNottrade.Length > 0) customerCanNottrade.AppendLine(" union ALL ");
                customerCanNottrade.Append(string.Format(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={1} 
                -- left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                -- left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null AND b.isclient = 1
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                -- and g1.usercode is null and g2.FullName is null 
                ", shopId, shopId));
            }
            if (filterAll || ReasonTypes.Contains("3"))
            {
                if (customerCanNottrade.Length > 0) customerCanNottrade.AppendLine(" union ALL ");
                // Waiting to be removed: a relation row whose client no longer exists as an undeleted client.
                // Rows that already failed are excluded so they appear only under reason 5.
                customerCanNottrade.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.isclient = 1 and b.deleted = 0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopId);
            }
            // Reason 4 groups picked leaf clients by usercode and then by fullname, and keeps each
            // value that occurs more than once; the message column tells the two cases apart. The
            // id, name or code shown comes from a top 1 lookup over all btype rows that share the
            // value, with no deleted or client filter and no ordering. For example, two clients
            // with code "A01" give one row with ErpBtypeNo "A01".
            if (filterAll || ReasonTypes.Contains("4"))
            {
                if (customerCanNottrade.Length > 0) customerCanNottrade.AppendLine(" union ALL ");
                customerCanNottrade.Append(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.isclient = 1
                " + strWhere + @"
                GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.isclient = 1 
                " + strWhere + @"
                GROUP BY b.FullName HAVING count(1) > 1");

                customerCanNottrade.AppendLine();
            }

            // Reason 5 lists every failure row for the shop with its stored message. btype is
            // left-joined, so a failure whose client row is gone still appears, with empty code
            // and name.
            if (filterAll || ReasonTypes.Contains("5"))
            {
                if (customerCanNottrade.Length > 0) customerCanNottrade.AppendLine(" union ALL ");
                customerCanNottrade.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId 
                 where qpf.shopID={0}", shopId));
            }

            // The builder is empty only when no branch was chosen, for example ReasonType "6". In
            // that case an empty result is returned and no query runs.
            if (string.IsNullOrEmpty(customerCanNottrade.ToString()))
            {
                return result;
            }
            var list = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // The union becomes derived table y, so the code and name filters below apply to every
            // branch alike.
            db.AddSelect(string.Format("({0}) y", customerCanNottrade.ToString()), "y.ErpBtypeID");
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason keeps rows grouped by reason code across pages; this line sets no
            // order within a reason.
            db.SortColumnNames = "y.Reason asc";
            int pagecount;
            int recountcount = 0;
            list = db.GetResultToTable(pageCurrent, out recountcount, out pagecount).ToEntitiyList<RaldalinCustomerRelations>();
            result.list = list;
            result.count = recountcount;
            result.pagecount = pagecount;
            result.pageindex = pageCurrent;
            result.pagesize = pageSize;

            return result;
        }


        /// <summary>
        /// 更新ERP/QCT客户本地映射表信息
        /// </summary>
        /// <returns></returns>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Commas are wrapped around both the id and the list so that only whole ids match.
            // With bIds "001,00101", ",001,00101," contains ",001," and ",00101,", but typeid "00"
            // gives ",00," and does not match.
            string sql = "insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId) " +
                " select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // A null bIds becomes an empty list, and quotes are doubled so the list stays one SQL
            // literal; shopId is an int and goes in as written.
            sql = string.Format(sql, shopId, (bIds ?? string.Empty).Replace("'", "''"));
            // Returns whatever ExecSQL reports for the insert.
            return db.ExecSQL(sql);
        }
    }
}
