/*
 * Builds a paged list of ERP customer rows that are out of step with this shop's saved customer
 * relations, each tagged with a numeric Reason: 1 new, 2 name or code changed, 3 relation with no
 * live record, 4 duplicated code, 5 recorded failure. Each requested reason adds one SQL branch,
 * and the branches are joined with UNION ALL into a derived table y. That table goes to the
 * IDataBase query builder, which applies reason, code and name filters, sorting and paging.
 * PageSize, the select, filters and sort must all be set on db before GetResultToTable runs.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    /// <summary>
    /// Inherits everything from the V989 Customer2 and overrides only GetCustomerCanNot.
    /// </summary>
    public class Customer2 : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.V989.Customer2
    {
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            // Every UNION branch must expose the same columns, so the three region columns default
            // to empty strings. The trailing comma lets the text sit directly before
            // b.TelAndAddress.
            string Address = "'' as Province,'' as city,'' as county," ;
            // Real region columns are used only when btype has a 'sheng' column.
            string sql = "SELECT 1 FROM sysCOLUMNs WHERE id =object_id('btype') and name = 'sheng'";
            if(db.GetBoolean(sql))
            {
                Address = "b.sheng as Province,b.shi as city,b.xian as county,";
            }
            QueryListResult<RaldalinCustomerRelations> r = new QueryListResult<RaldalinCustomerRelations>();
            string[] reason = ReasonType.Split(',');
            // An empty ReasonType splits into one empty item, so it counts as all. For example,
            // "0" runs all five branches, "1,3" runs branches 1 and 3 only, and "1," runs all five
            // because of its trailing empty item.
            bool IsReasonAll = reason.Length == 0 || reason.Contains("0") || reason.Contains("");  //如果是全部
            // Limits rows to btype entries selected for this shop, either directly by typeid or
            // through a selected id that is a prefix of ParId. For example, a selected "00001001"
            // matches any row whose ParId starts with "00001001". Only branches 1 and 4 use it.
            string wherestr = string.Format(@" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.typeid or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", cfg.shopID);

            StringBuilder sb = new StringBuilder();
            // New rows are live leaf rows (sonnum=0) under parid prefix 00001 with no relation and
            // no failure row for this shop. Their usercode must be unique among such rows, and
            // they must fall inside the selected scope.
            if (IsReasonAll || reason.Contains("1"))  //新增
            {
                sb.Append(string.Format(@" select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
               --0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message,
                {0}b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={1} 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={2}
                --left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                --left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and NOT EXISTS (select usercode from btype b1 where b1.deleted=0 and b1.sonnum=0 and LEFT(b1.parid,5)='00001' and b1.bid!=b.bid and b1.usercode=b.usercode)
                --and g1.usercode is null and g2.FullName is null 
                {3}
               ", Address, cfg.shopID, cfg.shopID, wherestr));
            }

            // Changed rows are related rows whose FullName or UserCode differs from the stored
            // ErpBtypeName or ErpBtypeNo. Codes shared by more than one leaf row are excluded
            // through g1, so they surface only under reason 4.
            if (IsReasonAll || reason.Contains("2"))  //修改
            {
                // The separator is added only when an earlier branch already wrote SQL, so the
                // text never starts with UNION ALL.
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                sb.Append(string.Format(@" 
                --修改
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
               -- 0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message,
                {0}b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={1}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={2} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00001' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1 
               
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00001'
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo  
                -- or isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                -- isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0)
                )
                and g1.usercode is null ", Address, cfg.shopID, cfg.shopID));
            }

            // Deleted means a relation row for this shop with no matching live btype under 00001. Shop
            // failures are excluded so they appear only under reason 5.
            if (IsReasonAll || reason.Contains("3"))  //删除
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                sb.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
               '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.bid and qc.shopID ={0} and LEFT(b.parid,5)='00001' and b.deleted=0
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", cfg.shopID);
            }

            // Groups the in-scope live leaf rows by UserCode and keeps codes used more than once,
            // giving one output row per code. The id and name are taken from one row that carries
            // that code.
            if (IsReasonAll || reason.Contains("4"))  //编号重复
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                sb.Append(@" 
               --编号重复
                select(select top 1 b1.bid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b 
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001' 
                " + wherestr + @"
                GROUP BY b.UserCode HAVING count(1) > 1 ");
            }

            // Failure rows come from this shop's failure table. The parid test in WHERE drops any
            // failure whose btype row is missing, because the outer-joined columns are then NULL.
            if (IsReasonAll || reason.Contains("5"))  //失败原因
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                sb.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,
                0 as EcShopStoreID,qpf.message,
               '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.bid
                 where  LEFT(b.parid,5)='00001'  and qpf.shopID={0} 
                ", cfg.shopID);
 
            }
            // When no branch matched, for example ReasonType "9", the result is returned without
            // querying.
            if (String.IsNullOrEmpty(sb.ToString())) return r;
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            
            db.PageSize = pageSize;
            // The whole union becomes the derived table y, with y.ErpBtypeID passed as the key
            // column.
            db.AddSelect(string.Format("({0}) y", sb.ToString()), "y.ErpBtypeID");
            // Only items that parse as integers enter the IN list. For example, "1,x,3" gives
            // "y.Reason in (1,3)", and if no item parses, no reason filter is added.
            if (ReasonType != "0" && !String.IsNullOrEmpty(ReasonType))
            {
                List<string> reasonIds = new List<string>();
                foreach (string item in reason)
                {
                    int id;
                    if (int.TryParse(item, out id)) { reasonIds.Add(id.ToString()); }
                }
                if (reasonIds.Count > 0)
                {
                    db.AddFilter("y.Reason in (" + string.Join(",", reasonIds) + ")");
                }
            }
            if (!String.IsNullOrEmpty(ErpCustomerNo))
            {
                // Code and name filters are keyword matches against the columns of the derived
                // table.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.LikeKeyword);
            }
            if (!String.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.LikeKeyword);
            }
            // Ordering by Reason keeps the groups in order 1 to 5 across pages.
            db.SortColumnNames = "y.Reason asc";
            int allPageSize = 0;
            int res = 0;
            // Runs the paged query, returning the page's rows plus the total row count and page
            // count through the out parameters. The rows are then mapped onto
            // RaldalinCustomerRelations.
            list = db.GetResultToTable(pageCurrent, out res, out allPageSize).ToEntitiyList<RaldalinCustomerRelations>();
            r.list = list;
            r.count = res;
            r.pagecount = allPageSize;
            r.pageindex = pageCurrent;
            r.pagesize = pageSize;

            return r;
        }
    }
}
