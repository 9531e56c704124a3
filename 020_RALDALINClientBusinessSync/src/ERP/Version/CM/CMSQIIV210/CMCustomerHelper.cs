/*
 * Builds one SQL query that lists a shop's ERP customers needing sync attention. Each row is
 * tagged with a numeric Reason: 1 new, 2 changed, 3 removed, 4 duplicate number or name, 5
 * recorded failure. The method registers the number and name LIKE parameters on the passed db
 * object and returns only the SQL text, so the caller must run that text on the same db for
 * @ErpCustomerNo and @ErpCustomerName to be bound. Every branch selects the same columns in the
 * same order so the branches can be joined with UNION ALL. Customers with a row in
 * RaldalinCustomerFail for the shop are kept out of reasons 1 to 3 and show up under reason 5.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
   /// <summary>
   /// Holds static SQL builders only and keeps no state of its own.
   /// </summary>
   public class CMCustomerHelper
    {

       /// <summary>
       /// 客户信息修改 和同步SQL
       /// </summary>
       public static string GetCustomerCanNotSql(IDataBase db, GetCustomerCanNotQuery query, bool isPart = false)
       {
           // When isPart is set, only customers under a selection for this shop are kept: the
           // selected id equals the customer's typeId or is a leading prefix of its ParId, so
           // selecting a parent also covers its descendants. The new, changed and duplicate branches
           // apply this filter.
           string sp = "";
           if (isPart)
           {
               // shopId is formatted straight into the SQL text, while the name and number filters
               // go through db parameters.
               sp = string.Format(" and  EXISTS" +
                                   "(" +
                                   "  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) )" +
                                   " and shopId={0}" +
                                   ")", query.shopId);
           }

           StringBuilder search = new StringBuilder();
           // The delete branch starts from RaldalinCustomerRelations, and its btype row is null
           // there, so it filters on the stored qc columns instead of b.
           StringBuilder search2 = new StringBuilder();
           // Wrapping the value in % makes it a substring match, so "A1" is bound as "%A1%". Blank
           // or whitespace input adds neither a parameter nor a filter.
           if (!string.IsNullOrWhiteSpace(query.ErpCustomerNo))
           {
               db.AddInParam("ErpCustomerNo", "%" + query.ErpCustomerNo + "%");
               search.Append(" and b.usercode like @ErpCustomerNo");
               search2.Append(" and qc.ErpBtypeNo like @ErpCustomerNo");
           }
           if (!string.IsNullOrWhiteSpace(query.ErpCustomerName))
           {
               db.AddInParam("ErpCustomerName", "%" + query.ErpCustomerName + "%");
               search.Append(" and b.fullname like @ErpCustomerName");

               search2.Append(" and qc.ErpBtypeName like @ErpCustomerName");
           }



           // ReasonType is a comma-separated list of reason codes; "1,3" builds only the new and
           // removed branches. A "0" or an empty entry, as produced by "" or "1,", makes searchAll
           // true and builds every branch.
           var reasonLst = query.ReasonType.Split(',');

           bool searchAll = reasonLst.Length == 0 || reasonLst.Contains("0") || reasonLst.Contains("");

           StringBuilder strSql = new StringBuilder();




           //新增
           if (searchAll || reasonLst.Contains("1"))
           {
               // New customers are undeleted leaf (sonnum=0) client rows with no relation row and
               // no fail row for the shop. EcShopStoreID is 0 because no shop record exists yet.
               // parName is the parent btype found by parid=typeId, or '' when there is none.
               strSql.Append(string.Format(@"
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId  
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={1}
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null AND b.isclient = 1
                {2}
                {3}
                ", query.shopId, query.shopId, search, sp));

           }


           // Changed customers have a relation row whose stored name, number or receivable/payable
           // totals differ from btype. isnull maps null totals to 0, so a null compared with 0
           // does not count as a change. The row keeps the stored qc.EcShopStoreID.
           if (searchAll || reasonLst.Contains("2"))
           {
               // The separator is added only after an earlier branch, so the text never begins
               // with UNION ALL.
               if (strSql.Length > 0)
               {
                   strSql.AppendLine(" union ALL ");
               }

               strSql.Append(string.Format(@" 
                --修改
                select b.rec as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                b.ARTotal as YsTotal ,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,b.mobile as  ErpBtypeTel,
                '' as province,'' as city,'' as county,b.TelAndAddress as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId  
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.rec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.rec and qpf.shopID={1} 
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null AND b.isclient = 1
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0))
                {2}
                {3}
                ", query.shopId, query.shopId, search, sp));

           }

           // Removed customers are relation rows for the shop that no longer match an undeleted
           // client btype row; their totals and contact columns are returned as zeros or ''.
           if (searchAll || reasonLst.Contains("3"))
           {
               if (strSql.Length > 0)
               {
                   strSql.AppendLine(" union ALL ");
               }

               strSql.Append(string.Format(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.rec AND b.isclient = 1 and b.deleted = 0 and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={1} 
                where b.rec is NULL and qpf.ErpBtypeID is null and qc.shopID ={2}
                {3}
                ", query.shopId, query.shopId, query.shopId, search2));
           }
           // Duplicates come from two grouped selects, one by UserCode and one by FullName, each
           // giving one row per value shared by more than one leaf client. The id and the other
           // column are taken by a top 1 subquery over all btype rows with that value. These rows
           // ignore relation and fail records.
           if (searchAll || reasonLst.Contains("4"))
           {
               if (strSql.Length > 0)
               {
                   strSql.AppendLine(" union ALL ");
               }
               strSql.Append(string.Format(@" 
               --编号重复
                select(select top 1 b1.rec from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' as Remark,'' as parName
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.isclient = 1
                {0}
                {1}
                GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.rec from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'名称重复' as message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,'' as Remark,'' as parName
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 AND b.isclient = 1 
                {2}
                {3}
                GROUP BY b.FullName HAVING count(1) > 1", search, sp, search, sp));
           }

           // Failed customers are every fail row of the shop, with its stored message. btype is
           // joined only for number, name, comment and parent, so these are null when the btype
           // row is gone, and a name or number filter then drops such rows. The isPart filter is
           // not applied to this branch.
           if (searchAll || reasonLst.Contains("5"))
           {
               if (strSql.Length > 0)
               {
                   strSql.AppendLine(" union ALL ");
               }

               strSql.Append(string.Format(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal ,0 as YfTotal,
                5 as Reason,0 as EcShopStoreID,qpf.message,'' as  ErpBtypeTel,
                '' as province,'' as city,'' as county,'' as address,b.Comment Remark,isnull(bp.fullname,'') parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.rec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.typeId  
                 where qpf.shopID={0}
                {1}
                ", query.shopId, search));

           }


           // The result is an empty string when no listed code is in 0 to 5, for example "7".
           return strSql.ToString();
       }

    }
}
