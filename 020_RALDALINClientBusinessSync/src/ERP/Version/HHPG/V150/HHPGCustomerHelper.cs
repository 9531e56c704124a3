/*
 * Builds one SQL query that lists the ERP customers (btype rows) that need attention when syncing
 * to one shop, each row tagged with a numeric Reason and a text message. The query is assembled
 * from up to five SELECT branches: new, changed, deleted, duplicate code and recorded failures.
 * Branches are chosen from query.ReasonType and joined with UNION ALL. Optional code and name
 * filters are registered as parameters on the passed db, and the caller must run the returned text
 * on that same db so the parameters bind.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class HHPGCustomerHelper
    {
        /// <summary>
        /// When isPart is true, the new, changed and duplicate branches are limited to customers
        /// chosen for the shop in RaldalinCustomerSelect. The method returns only SQL text, and any
        /// LIKE parameters are left added on db.
        /// </summary>
        public static string GetCustomerCanNotSql(IDataBase db, GetCustomerCanNotQuery query, bool isPart = false)
        {
            string bussSql = "";
            if (isPart)
            {
                // A row qualifies if its own btypeId is selected, or if its ParId starts with a
                // selected id, compared over the selected id's length. This also pulls in records
                // nested under a selected group.
                bussSql = $@" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.btypeId or erpCustomerId=LEFT(b.ParId,length(erpCustomerId)) ) and shopId={query.shopId})";
            }
            StringBuilder whereSql = new StringBuilder();
            StringBuilder whereSql2 = new StringBuilder();
            // whereSql filters btype columns; whereSql2 holds the same filters on relation columns
            // for the deleted branch, where b is null. For example, "A01" becomes the pattern
            // "%A01%", a substring match.
            if (!string.IsNullOrWhiteSpace(query.ErpCustomerNo))
            {
                db.AddInParam("ErpCustomerNo", "%" + query.ErpCustomerNo + "%");
                whereSql.Append(" and b.busercode like @ErpCustomerNo");
                whereSql2.Append(" and qc.ErpBtypeNo like @ErpCustomerNo");
            }
            if (!string.IsNullOrWhiteSpace(query.ErpCustomerName))
            {
                db.AddInParam("ErpCustomerName", "%" + query.ErpCustomerName + "%");
                whereSql.Append(" and b.bfullname like @ErpCustomerName");
                whereSql2.Append(" and qc.ErpBtypeName like @ErpCustomerName");
            }
            // For example, "1,3" selects only the new and deleted branches. An entry of "0" or an
            // empty entry, as from "" or "1,", selects all five branches.
            var types = query.ReasonType.Split(',');
            var allReason = types.Length == 0 || types.Contains("0") || types.Contains("");

            StringBuilder allSql = new StringBuilder();

            //--新增 
            if (allReason || types.Contains("1"))
            {
                // New: an active, non-stopped leaf record (bsonnum=0) with no relation row and no
                // failure row for this shop, whose code is not shared with another leaf record.
                allSql.Append($@"
                select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.moPhone as ErpBtypeTel,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,
                b.province,b.city,b.region as county,
                b.Area as address,
                b.bcomment Remark,COALESCE(bp.bfullname,'') parName 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID::int=b.brec and qc.shopID={query.shopId}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID::int=b.brec and qpf.shopID={query.shopId}
                where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                {whereSql}                
                {bussSql}
                ");
            }
            //--修改
            if (allReason || types.Contains("2"))
            {
                // Every branch must return the same 15 columns in the same order for UNION ALL to
                // work, so a new column has to be added to all five branches.
                if (allSql.Length > 0) { allSql.AppendLine(" union ALL "); }
                // Changed: the relation exists, but the name, the code, or the receivable or
                // payable total differs from the stored values. Null totals are compared as 0.
                allSql.Append($@" 
                --修改 
                select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.moPhone as ErpBtypeTel,
                b.ARTotal as YsTotal,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,
                b.province,b.city,b.region as county,
                b.Area as address,
                b.bcomment Remark,COALESCE(bp.bfullname,'') parName 
                from btype b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID::int=b.brec and qc.shopID={query.shopId} 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID::int=b.brec and qpf.shopID={query.shopId}
                where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                and (b.bFullName!= qc.ErpBtypeName Or b.bUserCode!=qc.ErpBtypeNo or COALESCE(b.ARTotal,0)!=COALESCE(qc.YsTotal,0) or COALESCE(b.APTotal,0)!=COALESCE(qc.YfTotal,0) )
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                {whereSql}
                {bussSql}
                 ");
            }
            //--删除
            if (allReason || types.Contains("3"))
            {
                if (allSql.Length > 0) { allSql.AppendLine(" union ALL "); };
                // Deleted: relation rows for this shop whose btype is missing or marked deleted.
                // Values come from the relation, and address fields are blank.
                allSql.Append($@" 
                --删除
                select qc.ErpBtypeID::int,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID::int = b.brec  and  b.deleted=0  and qc.shopID ={query.shopId} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={query.shopId} 
                where b.brec is NULL and qpf.ErpBtypeID is  null and qc.shopID ={query.shopId}
                {whereSql2}
                ");
            }

            //--编号重复
            if (allReason || types.Contains("4"))
            {
                if (allSql.Length > 0) { allSql.AppendLine(" union ALL "); }
                // Duplicate codes: leaf records are grouped by code and a group is kept only if it
                // has more than one record. The id and name come from one arbitrary record with
                // that code (limit 1).
                allSql.Append($@" 
               --编号重复
                select(select b1.brec from btype b1 where b1.bUserCode = b.bUserCode limit 1) as ErpBtypeID,
                b.BUserCode as ErpBtypeNo,
                (select b1.bfullname from btype b1 where b1.bUserCode = b.bUserCode limit 1) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as province,'' as city,'' as county,'' as address,'' as Remark,'' as parName 
                 from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid <> '0' and b.parid = bp.btypeid  
                where b.deleted = 0 and b.bsonnum = 0 
                {whereSql}                
                {bussSql}
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID::int=b.brec and qpf.shopID={query.shopId}) 
                GROUP BY b.bUserCode HAVING count(1) > 1
                ");
            }

            //--失败明细
            if (allReason || types.Contains("5"))
            {
                if (allSql.Length > 0) { allSql.AppendLine(" union ALL "); }
                // Failures: each failure row stored for the shop, with its own message. When a
                // code or name filter is set, failures whose btype no longer exists drop out,
                // because the filter tests b columns that are null.
                allSql.Append($@"
                 ---失败列表
                 select qpf.ErpBtypeID::int,b.bUserCode as ErpBtypeNo,b.bfullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                '' as province,'' as city,'' as county,'' as address,b.bcomment Remark,COALESCE(bp.bfullname,'') parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID::int=b.brec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                 where qpf.shopID={query.shopId}
                {whereSql} 
                ");

            }
            // The result may be an empty string when ReasonType names no known code.
            return allSql.ToString();
        }
    }
}
