/*
 * Builds the text of one SQL query that lists a shop's ERP customers needing attention, by joining
 * up to five SELECT parts with UNION ALL, each tagged with a Reason number and a message. The
 * comma-separated ReasonType decides which parts are included. Optional code and name filters are
 * bound as LIKE parameters on the supplied db, and isPart adds a clause that limits rows to
 * customers selected for the shop. Every part returns the same fifteen columns in the same order,
 * so the union is valid. The method only returns text, and that text refers to parameters it has
 * added to db.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class HHCustomerHelper
    {
        public static string GetCustomerCanNotSql(IDataBase db, GetCustomerCanNotQuery query, bool isPart = false)
        {
            // When isPart is set, a customer passes if its own id equals a selected erpCustomerId
            // for the shop, or if its ParId starts with that id; for example, a selected "0001"
            // matches a ParId of "000100002" because LEFT takes the first 4 characters.
            string wherePartSql = "";
            if (isPart)
            {
                wherePartSql = string.Format(" and  EXISTS(  select ID from RaldalinCustomerSelect where ( erpCustomerId=b.btypeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", query.shopId);
            }
            // whereSql filters on the ERP customer table (alias b), while whereSql2 filters on the
            // relation table (alias qc). The deletion part has no live customer row to filter on,
            // so it uses whereSql2.
            StringBuilder whereSql = new StringBuilder();//查询条件
            StringBuilder whereSql2 = new StringBuilder();//查询条件
            if (!string.IsNullOrWhiteSpace(query.ErpCustomerNo))
            {
                // Both filters share one parameter name, so it is added to db only once even
                // though the parts may reference it several times. Surrounding the value with %
                // makes it a contains match.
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
            // A null ReasonType throws here. "1,3" gives ["1","3"] and builds only parts 1 and 3.
            // An empty string gives [""], and that, like any "0", selects all parts.
            string[] reasonType = query.ReasonType.Split(',');
            bool showAll = reasonType.Length == 0 || reasonType.Contains("0") || reasonType.Contains("");
            StringBuilder stringBuilder = new StringBuilder();
            // Rows are leaf customers that are not deleted or stopped, have no relation and no
            // recorded failure for this shop, and whose code is not shared with another live leaf
            // customer.
            if (showAll || reasonType.Contains("1"))
            {
                //查新增
                stringBuilder.Append(
                string.Format(
                @"
                select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,1 as Reason,0 as EcShopStoreID,'新增' as message,
                '' province,'' city,'' county,b.Area as address,b.bcomment Remark,isnull(bp.bfullname,'') parName 
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={1}
                where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null
                and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                {2}
                {3}
                ", query.shopId, query.shopId, whereSql, wherePartSql));
            }
            // Rows are customers that already have a relation for this shop, where the name, the
            // code or a receivable/payable total differs from the stored copy. isnull makes a null
            // total compare equal to 0.
            if (showAll || reasonType.Contains("2"))
            {
                //查修改
                if (stringBuilder.Length > 0)
                {
                    // The separator is added only when an earlier part exists, so the query never
                    // starts with UNION ALL whatever subset of parts is chosen.
                    stringBuilder.AppendLine(" union ALL ");
                }
                stringBuilder.Append(
                string.Format(
                @" 
                --修改 
                 select b.brec as ErpBtypeID,b.busercode as ErpBtypeNo,b.bfullname as ErpBtypeName,
                 b.moPhone as ErpBtypeTel,b.ARTotal as YsTotal,b.APTotal as YfTotal,2 as Reason,qc.EcShopStoreID,'修改' as message,
                 '' province,'' city,'' county,b.Area as address,b.bcomment Remark,isnull(bp.bfullname,'') parName 
                 from btype b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.brec and qc.shopID={0} 
                 left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                 left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.brec and qpf.shopID={1}
                 where b.deleted=0 and b.isStop = 0 and b.bsonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null
                 and (b.bFullName!= qc.ErpBtypeName Or b.bUserCode!=qc.ErpBtypeNo or isnull(b.ARTotal,0)!=isnull(qc.YsTotal,0) or isnull(b.APTotal,0)!=isnull(qc.YfTotal,0) )
                 and Not EXISTS(select busercode from btype where deleted=0 and bsonnum=0 and busercode=b.busercode and b.brec!=brec )
                {2}
                {3}
                 ", query.shopId, query.shopId, whereSql, wherePartSql));
            }
            // Rows are this shop's relation records whose customer is missing or deleted. Because
            // deleted=0 sits in the join condition, a deleted customer leaves b.brec null and is
            // reported.
            if (showAll || reasonType.Contains("3"))
            {
                //查删除
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine(" union ALL ");
                }
                stringBuilder.Append(string.Format(
                @" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc 
                LEFT JOIN btype b on qc.ErpBtypeID = b.brec  and  b.deleted=0  and qc.shopID ={0} 
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={1} 
                where b.brec is NULL and qpf.ErpBtypeID is  null and qc.shopID ={2}
                {3}
                ", query.shopId, query.shopId, query.shopId,whereSql2));
            }
            // Groups leaf customers by code and keeps codes used more than once. The id and name
            // are whichever row TOP 1 picks. Only a failure recorded for this shop hides the row.
            if (showAll || reasonType.Contains("4"))
            {
                //查重复              
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine(" union ALL ");
                }
                stringBuilder.Append(string.Format(
                @" 
               --编号重复
                select(select top 1 b1.brec from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeID,
                b.BUserCode as ErpBtypeNo,
                (select top 1 b1.bfullname from btype b1 where b1.bUserCode = b.bUserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as province,'' as city,'' as county,'' as address,'' as Remark,'' as parName 
                 from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid <> '0' and b.parid = bp.btypeid  
                where b.deleted = 0 and b.bsonnum = 0 
                {0}
                {1}
                and not exists (select 1 from RaldalinCustomerFail qpf where qpf.ErpBtypeID=b.brec and qpf.shopID={2})  
                GROUP BY b.bUserCode HAVING count(1) > 1
                ", whereSql, wherePartSql, query.shopId));
            }
            // Rows are every failure recorded for the shop, with the failure's own message. The
            // customer columns come from a left join, so they are null when the customer row no
            // longer exists.
            if (showAll || reasonType.Contains("5"))
            {
                //失败列表              
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.AppendLine(" union ALL ");
                }
                stringBuilder.Append(string.Format(
                @"
                 ---失败列表
                 select qpf.ErpBtypeID,b.bUserCode as ErpBtypeNo,b.bfullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal ,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message,
                '' as province,'' as city,'' as county,'' as address,b.bcomment Remark,isnull(bp.bfullname,'') parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.brec 
                left join btype bp on bp.soncount > 0 and bp.leveal <> 0 and b.parid = bp.btypeid  
                 where qpf.shopID={0} 
                {1}
                ", query.shopId, whereSql));
            }
            // If ReasonType names no known part, for example "7", the result is an empty string.
            return stringBuilder.ToString();
        }
    }
}
