/*
 * Lists ERP customers from Clients whose sync state for one shop needs attention, as a paged list
 * of RaldalinCustomerRelations. Rows are grouped by a Reason code: 1 new, 2 changed, 3 deleted, 4
 * duplicate serial number, and 5 recorded failure. ReasonType is a comma-separated list of these
 * codes. Each selected code adds one SELECT, and the parts are joined with UNION ALL. The union is
 * wrapped as derived table y, then filtered, sorted and paged through db.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class CustomerHelper
    {
        /// <summary>
        ///不同步的客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="sqlSelectBtype"></param>
        /// <returns></returns>
        public static List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount, string sqlSelectBtype = "")
        {
            // Split never returns an empty array, so isAll is decided by a "0" or an empty entry.
            // For example, "" gives {""}, so all five parts are included, while "1,3" gives
            // {"1","3"}, so only the new and deleted parts are included.
            string[] yTypes = ReasonType.Split(',');
            bool isAll = yTypes.Length == 0 || yTypes.Contains("0") || yTypes.Contains("");
            StringBuilder sql = new StringBuilder();
            // Reason 1 takes non-deleted leaf clients with csflag 0 or 2 that have no relation row
            // and no failure row for this shop. It also excludes any client whose serial number is
            // shared by another non-deleted client.
            if (isAll || yTypes.Contains("1"))
            {
                //不存在新增
                sql.AppendFormat(@" select b.client_id as ErpBtypeID,b.serial_number as ErpBtypeNo,b.name as ErpBtypeName,b.phone_number as ErpBtypeTel,
                0 as YsTotal,0 as YfTotal,
               --0 as YsTotal,0 as YfTotal,
                1 as Reason,0 as EcShopStoreID,'新增' as message
                from Clients b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.client_id and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.client_id and qpf.shopID={0}
                --left join (select serial_number,count(0) as num from btype b where b.deleted=0 and (b.csflag=0 or b.csflag=2) and LEFT(b.parent_id,5)='00000' GROUP BY b.serial_number) g1 on g1.serial_number=b.serial_number and g1.num>1
                --left join (select FullName,count(0) as num from btype b where b.deleted=0 and (b.csflag=0 or b.csflag=2)  and LEFT(b.parent_id,5)='00000' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                where b.deleted=0 and (b.csflag=0 or b.csflag=2)  and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
                and NOT EXISTS (select serial_number from Clients b1 where b1.deleted=0 and (b.csflag=0 or b.csflag=2)  and b1.client_id!=b.client_id and b1.serial_number=b.serial_number)
                --and g1.serial_number is null and g2.FullName is null
                AND b.child_count=0 
               ", shopID);
            }
            // Reason 2 takes clients already related to this shop whose current name or serial
            // number differs from the stored relation. Clients whose serial number or name is
            // shared by another non-deleted client are excluded, so they appear only under reason
            // 4.
            if (isAll || yTypes.Contains("2"))
            {
                // UNION ALL is added only when an earlier part exists, so the first part never
                // starts with it.
                if (sql.Length > 0) { sql.AppendLine(" union ALL "); }
                sql.AppendFormat(@" 
                --修改
                select b.client_id as ErpBtypeID,b.serial_number as ErpBtypeNo,b.name as ErpBtypeName,b.phone_number as ErpBtypeTel,
               0 as YsTotal,0 as YfTotal,
               -- 0 as YsTotal,0 as YfTotal,
                2 as Reason,qc.EcShopStoreID,'修改' as message
                from Clients b 
                LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.client_id and qc.shopID={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.client_id and qpf.shopID={0} 
                left join (select serial_number,count(0) as num from Clients b where b.deleted=0 and (b.csflag=0 or b.csflag=2)  GROUP BY b.serial_number) g1 on g1.serial_number=b.serial_number and g1.num>1
                left join (select name,count(0) as num from Clients b where b.deleted=0 and (b.csflag=0 or b.csflag=2) GROUP BY b.Name) g2 on g2.Name=b.Name and g2.num>1
               
                where b.deleted=0 and (b.csflag=0 or b.csflag=2)  and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null 
                and (b.name!= qc.ErpBtypeName Or b.serial_number!=qc.ErpBtypeNo  
                -- or isnull((select sum(ARTotal) from ClientTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                -- isnull((select sum(APTotal) from ClientTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0)
                )
                and g1.serial_number is null and g2.Name is null 
                AND b.child_count=0  ", shopID);
            }
            // Reason 3 takes relations whose client row is flagged deleted=1. A relation whose
            // client row is gone altogether gives a null deleted flag and is not listed.
            if (isAll || yTypes.Contains("3"))
            {
                if (sql.Length > 0) { sql.AppendLine(" union ALL "); }
                sql.AppendFormat(@" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                from RaldalinCustomerRelations qc 
                LEFT JOIN Clients b on qc.ErpBtypeID = b.client_id and qc.shopID ={0}
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.deleted=1 and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }
            // Reason 4 is not limited to a shop and has no placeholder, so a plain Append is used.
            // It returns one row per duplicated serial number, showing the first client id and
            // name found for it.
            if (isAll || yTypes.Contains("4"))
            {
                if (sql.Length > 0) { sql.AppendLine(" union ALL "); }
                sql.Append(@" 
               --编号重复
                select(select top 1 b1.client_id from Clients b1 where b1.serial_number = b.serial_number) as ErpBtypeID,
                b.serial_number as ErpBtypeNo,
                (select top 1 b1.Name from Clients b1 where b1.serial_number = b.serial_number) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from Clients b
                where b.deleted =0 and (b.csflag=0 or b.csflag=2)  GROUP BY b.serial_number HAVING count(1) > 1");
            }
            // Reason 5 lists every failure row for the shop, with its own stored message.
            if (isAll || (yTypes.Contains("5")))
            {
                if (sql.Length > 0) { sql.AppendLine(" union ALL "); }
                sql.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.serial_number as ErpBtypeNo,b.Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from RaldalinCustomerFail qpf
                 left join Clients b on qpf.ErpBtypeID=b.client_id
                 where qpf.shopID={0} 
                ", shopID);

            }

            // If no code matched, for example a ReasonType of "7", the method returns null rather
            // than an empty list, with rowCount set to 0.
            if (string.IsNullOrEmpty(sql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            db.AddSelect(string.Format("({0}) y", sql.ToString()), "y.ErpBtypeID");
            // The union already holds only the selected reasons. This filter is skipped for "0" or
            // an empty ReasonType.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Number and name are matched with Like against the combined rows of every reason.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            // Sorting by Reason keeps the groups in code order. The order within a group is not
            // set here.
            db.SortColumnNames = "y.Reason asc";
            int pageCount;
            // rowCount receives the total number of matching rows across all pages, and the
            // current page is mapped to entities.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();
        }
    }
}
