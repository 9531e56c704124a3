/*
 * Lists and records ERP customer records (btype rows flagged isclient) for a shop's sync.
 * GetBtypeList pages client records the shop has not yet chosen, and AddRaldalinSyncCustomer
 * stores chosen ones in RaldalinCustomerSelect. GetCustomerCanNot compares that selection with
 * RaldalinCustomerRelations and RaldalinCustomerFail to list records to add, change or delete,
 * plus duplicates and past failures. Each query is built as SQL text and wrapped as a derived
 * table y. The IDataBase is given the page size, filters, sort and key column before
 * GetResultToTable runs it and returns the page with record and page counts.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    public partial class Customer2 : ICustomer2
    {
        /// <summary>
        /// Returns one page of client records under a parent id that the shop has not yet selected,
        /// optionally narrowed by a name keyword.
        /// </summary>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId,
                string keyword)
        {
            string strWhere = "";

            if (pareId.IsNullOrEmpty())
            {
                // An empty parent id falls back to "00000", so the list then shows the children of
                // that code.
                pareId = "00000";
            }

            // Single quotes are doubled so the value sits inside a SQL string literal.
            strWhere = string.Format(" and ParId = '{0}'  ", pareId.Replace("'", "''"));

            if (!keyword.IsNullOrEmpty())
            {
                // The keyword filter replaces the parent filter rather than adding to it, so a
                // search matches client records under any parent.
                strWhere = string.Format(" and fullname like '%{0}%'", keyword.Replace("'", "''"));
            }
            // The not exists clause hides records already in RaldalinCustomerSelect for this shop,
            // so they drop out of this list once AddRaldalinSyncCustomer has stored them.
            string sql = string.Format(@"select typeid BtypeID,parid ParID,sonnum Soncount,usercode BUserCode,fullname BFullName 
                                from btype a 
                             where  isclient = 1 AND a.deleted=0 AND not exists(select erpCustomerId from RaldalinCustomerSelect where a.typeid = erpCustomerId and shopId = {0}) {1} ", shopId, strWhere);
            int pageCount = 0;
            int recordCount = 0;
            db.PageSize = pageSize;
            // The query becomes derived table y keyed on y.BtypeID, the column the database helper
            // pages by.
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out recordCount, out pageCount);

            return new QueryListResult<BtypeInfo> { list = dt.ToEntitiyList<BtypeInfo>(), count = recordCount, pagecount = pageCount, pageindex = pageIndex, pagesize = pageSize };

        }


        /// <summary>
        /// Builds a union of up to five result sets, one per reason code, and pages it with
        /// optional like filters on code and name. Rows come back sorted by Reason, so the order is
        /// new, changed, deleted, duplicate, failed.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg,
            string ReasonType,
            string ErpCustomerNo,
            string ErpCustomerName,
            int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinCustomerRelations> listResult = new QueryListResult<RaldalinCustomerRelations>();
            int shopId = cfg.shopID;

            string[] eArr = ReasonType.Split(',');
            // ReasonType is a comma list of codes, and "0" or an empty entry selects all five. For
            // example, "" splits into one empty entry and picks all five, while "1,3" picks only
            // new and deleted.
            var flag = eArr.Length == 0 || eArr.Contains("0") || eArr.Contains("");

            // Limits rows to records selected for the shop or whose ParId begins with a selected
            // id, so choosing a parent also brings in its descendants. Only the new and duplicate
            // sets use this filter.
            string strWhere = string.Format(@" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", cfg.shopID);

            StringBuilder builder = new StringBuilder();

            //新增
            if (flag || eArr.Contains("1"))
            {
                // New: undeleted leaf clients with no relation row and no failure row for the
                // shop. The g1 and g2 joins find codes and names shared by more than one leaf
                // client. Requiring them to be null drops those records here, and they appear
                // under reason 4 instead.
                builder.Append(string.Format(@" select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0} 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId  
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={1}
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null AND b.isclient = 1
                and g1.usercode is null and g2.FullName is null 
                {2}
               ", shopId, shopId, strWhere));

            }

            //修改
            if (flag || eArr.Contains("2"))
            {
                if (builder.Length > 0)
                {
                    builder.AppendLine(" union ALL ");
                }
                // Changed: records already related to the shop whose name, code, or receivable or
                // payable totals differ from the stored copy, with nulls counted as 0. Unlike the
                // new set, this part has no selection filter.
                builder.Append(string.Format(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0} 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId  
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={1} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 AND b.isclient = 1 GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null AND b.isclient = 1
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                and g1.usercode is null and g2.FullName is null ", shopId, shopId));
            }

            //删除
            if (flag || eArr.Contains("3"))
            {
                if (builder.Length > 0)
                {
                    builder.AppendLine(" union ALL ");
                }
                // Deleted: relation rows for the shop with no failure row whose ErpBtypeID no
                // longer matches an undeleted client record. The stored code and name are
                // returned, since no btype row remains.
                builder.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.isclient = 1 and b.deleted = 0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopId);
            }

            //编号重复

            if (flag || eArr.Contains("4"))
            {
                if (builder.Length > 0)
                {
                    builder.AppendLine(" union ALL ");
                }
                // Duplicates: groups leaf clients by code, then by name, and keeps groups with
                // more than one member. For each group, top 1 picks one rec and the other field as
                // a representative. Example: two clients with code 001 give one row with message
                // 编号重复.
                builder.Append(string.Format(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid <> '0' and b.parid = bp.typeId  
                where b.deleted = 0 and b.sonnum = 0 AND b.isclient = 1
                {0}
                GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid <> '0' and b.parid = bp.typeId  
                where b.deleted = 0 and b.sonnum = 0 AND b.isclient = 1 
                {0}
                GROUP BY b.FullName HAVING count(1) > 1", strWhere));
            }
            //列表导入查询失败列表

            if (flag || eArr.Contains("5"))
            {
                if (builder.Length > 0)
                {
                    builder.AppendLine(" union ALL ");
                }
                // Failed: every failure row for the shop, joined to its btype record if one still
                // exists, keeping the stored failure message.
                builder.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,5 as Reason,
                0 as EcShopStoreID,qpf.message,b.Mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId  
                 where qpf.shopID={0}
                ", shopId);
            }

            // A ReasonType with no known code, such as "9", leaves the builder empty, and the
            // empty result is returned without querying.
            if (String.IsNullOrEmpty(builder.ToString()))
            {
                return listResult;
            }

            List<RaldalinCustomerRelations> l = new List<RaldalinCustomerRelations>();
            db.PageSize = pageSize;
            // Each union part keeps the same column list and order, because union all matches
            // columns by position. The outer filters and paging rely on the y.ErpBtypeID,
            // y.ErpBtypeNo and y.ErpBtypeName aliases.
            db.AddSelect(string.Format("({0}) y", builder.ToString()), "y.ErpBtypeID");

            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Filters apply to the outer derived table, so they narrow rows of every reason
                // alike.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }

            db.SortColumnNames = "y.Reason asc";
            var pageCount = 0;
            var recordCount = 0;
            l = db.GetResultToTable(pageCurrent, out recordCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
            listResult.list = l;
            listResult.count = recordCount;
            listResult.pagecount = pageCount;
            listResult.pageindex = pageCurrent;
            listResult.pagesize = pageSize;
            return listResult;
        }

        /// <summary>
        /// Stores as selected for the shop the client records whose typeid appears in the
        /// comma-separated bIds, and returns the result of ExecSQL.
        /// </summary>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // Wrapping both typeid and the list in commas matches whole ids only: for bIds
            // "00001,00002", ',00001,' is found in ',00001,00002,', while a typeid of 0000 is not.
            string sql = @"insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select typeid, usercode, fullname,{0} from btype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // A null bIds is treated as empty text, and quotes are doubled for the SQL literal.
            sql = string.Format(sql, shopId, (bIds ?? "").Replace("'", "''"));
            return db.ExecSQL(sql);
        }

    }

}
