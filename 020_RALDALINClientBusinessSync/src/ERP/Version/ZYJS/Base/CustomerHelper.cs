/*
 * Builds one UNION ALL query listing clients whose sync state with a shop needs attention, with
 * one branch per reason code. The codes are: 1 new and unlinked, 2 linked but renamed or
 * renumbered, 3 linked but deleted, 4 serial number used more than once, 5 recorded as failed.
 * ReasonType chooses which branches are built. The result is wrapped as derived table y, filtered
 * by reason, number and name, sorted by reason and paged.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    public class CustomerHelper
    {
        /// <summary>
        /// Returns null with rowCount 0 when no branch is chosen. sqlSelectBtype is pasted verbatim
        /// into branches 1 and 4 and must start with "and".
        /// </summary>
        public static List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType,
            int shopID, int pageCurrent, int pageSize, out int rowCount, string sqlSelectBtype = "")
        {
            var ReasonTypeArray = ReasonType.Split(',');
            // Split never gives an empty array for a non-null string, so empty input is caught by
            // Contains(""). Examples: "" gives [""] and builds all branches; "1,3" builds only
            // branches 1 and 3.
            bool isNull = ReasonTypeArray.Length == 0 || ReasonTypeArray.Contains("0") || ReasonTypeArray.Contains("");
            StringBuilder sbSqlQuery = new StringBuilder();
            // New: a leaf client with no relation and no fail record for this shop, whose
            // serial_number no other non-deleted client shares. The totals are sums from
            // ClientTotal and are null when it has no rows.
            if (isNull || ReasonTypeArray.Contains("1"))
            {
                sbSqlQuery.Append($@" select b.client_id as ErpBtypeID,b.serial_number as ErpBtypeNo,b.name as ErpBtypeName,b.phone_number as ErpBtypeTel,
                    (select sum(ARTotal) from ClientTotal a where b.client_id=a.Client_ID) as YsTotal,
                      (select sum(APTotal) from ClientTotal a where b.client_id=a.Client_ID) as YfTotal,
                    --0 as YsTotal,0 as YfTotal,
                    1 as Reason,0 as EcShopStoreID,'新增' as message
                    from Clients b LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.client_id and qc.shopID={shopID}
                    left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.client_id and qpf.shopID={shopID}
                    --left join (select serial_number,count(0) as num from btype b where b.deleted=0 and (b.csflag=0 or b.csflag=2) and LEFT(b.parent_id,5)='00000' GROUP BY b.serial_number) g1 on g1.serial_number=b.serial_number and g1.num>1
                     --left join (select FullName,count(0) as num from btype b where b.deleted=0 and (b.csflag=0 or b.csflag=2)  and LEFT(b.parent_id,5)='00000' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                     where b.deleted=0 and (b.csflag=0 or b.csflag=2)  and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null 
                     and NOT EXISTS (select serial_number from Clients b1 where b1.deleted=0 and (b.csflag=0 or b.csflag=2)  
                     and b1.client_id!=b.client_id and b1.serial_number=b.serial_number)
                     --and g1.serial_number is null and g2.FullName is null
                     AND b.child_count=0 
                     {sqlSelectBtype}
                    ");
            }
            // Modified: a linked client without a fail record whose name or serial_number differs
            // from the copy stored in the relation. Clients whose serial number or name is shared
            // are skipped. For example, two clients named the same give g2.num = 2, and both are
            // left out.
            if (isNull || ReasonTypeArray.Contains("2"))
            {
                // " union ALL " goes only between branches, so whichever branch is built first
                // starts the query.
                if (sbSqlQuery.Length > 0)
                {
                    sbSqlQuery.AppendLine(" union ALL ");
                }
                sbSqlQuery.Append($@" 
                    --修改
                    select b.client_id as ErpBtypeID,b.serial_number as ErpBtypeNo,b.name as ErpBtypeName,b.phone_number as ErpBtypeTel,
                    (select sum(ARTotal) from ClientTotal a where b.client_id=a.Client_ID) as YsTotal,
                      (select sum(APTotal) from ClientTotal a where b.client_id=a.Client_ID) as YfTotal,
                   -- 0 as YsTotal,0 as YfTotal,
                    2 as Reason,qc.EcShopStoreID,'修改' as message
                    from Clients b 
                    LEFT JOIN RaldalinCustomerRelations qc on qc.ErpBtypeID=b.client_id and qc.shopID={shopID}
                    left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=b.client_id and qpf.shopID={shopID} 
                   
                    left join (select serial_number,count(0) as num from Clients b where b.deleted=0 and (b.csflag=0 or b.csflag=2)  
                        GROUP BY b.serial_number) g1 on g1.serial_number=b.serial_number and g1.num>1
                    left join (select name,count(0) as num from Clients b where b.deleted=0 and (b.csflag=0 or b.csflag=2)  
                    GROUP BY b.Name) g2 on g2.Name=b.Name and g2.num>1
                   
                    where b.deleted=0 and (b.csflag=0 or b.csflag=2)  and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null 
                    and (b.name!= qc.ErpBtypeName Or b.serial_number!=qc.ErpBtypeNo  
                    -- or isnull((select sum(ARTotal) from ClientTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                    -- isnull((select sum(APTotal) from ClientTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0)
                    )
                    and g1.serial_number is null and g2.Name is null 
                    AND b.child_count=0  ");
            }
            // Deleted: a relation of this shop whose client row has deleted = 1. Number and name
            // come from the relation. A relation whose client row is gone is not listed, because
            // b.deleted is then null.
            if (isNull || ReasonTypeArray.Contains("3"))
            {
                if (sbSqlQuery.Length > 0)
                {
                    sbSqlQuery.AppendLine(" union ALL ");
                }
                sbSqlQuery.Append($@" 
                    --删除
                    select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message
                    from RaldalinCustomerRelations qc 
                    LEFT JOIN Clients b on qc.ErpBtypeID = b.client_id and qc.shopID ={shopID}
                    left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={shopID} 
                    where b.deleted=1 and qpf.ErpBtypeID is null and qc.shopID ={shopID}");
            }
            // Duplicate number: one row per serial_number held by more than one non-deleted
            // client. For example, three clients numbered "C01" give one reason-4 row, whose ID
            // and name come from the first client found with that number.
            if (isNull || ReasonTypeArray.Contains("4"))
            {
                if (sbSqlQuery.Length > 0)
                {
                    sbSqlQuery.AppendLine(" union ALL ");
                }
                sbSqlQuery.Append($@" 
               --编号重复
                select(select top 1 b1.client_id from Clients b1 where b1.serial_number = b.serial_number) as ErpBtypeID,
                b.serial_number as ErpBtypeNo,
                (select top 1 b1.Name from Clients b1 where b1.serial_number = b.serial_number) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message
                 from Clients b
                where b.deleted =0 and (b.csflag=0 or b.csflag=2) 
                {sqlSelectBtype}
                GROUP BY b.serial_number HAVING count(1) > 1");
            }
            // Failed: every fail record of this shop, with its own message. Number and name are
            // null when the client row no longer exists.
            if (isNull || ReasonTypeArray.Contains("5"))
            {
                if (sbSqlQuery.Length > 0)
                {
                    sbSqlQuery.AppendLine(" union ALL ");
                }
                sbSqlQuery.Append($@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.serial_number as ErpBtypeNo,b.Name as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopStoreID,qpf.message
                 from RaldalinCustomerFail qpf
                 left join Clients b on qpf.ErpBtypeID=b.client_id
                 where qpf.shopID={shopID} 
                ");
            }
            // Reached when ReasonType holds no "0", empty item or code 1 to 5, for example "7".
            if (string.IsNullOrEmpty(sbSqlQuery.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            db.AddSelect($"({sbSqlQuery.ToString()}) y", "y.ErpBtypeID");
            // The Reason filter uses only the numeric items. So "0,2" builds every branch but
            // keeps only Reason 2 rows, and "1,," builds every branch but keeps only Reason 1
            // rows.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                var reasonIds = ReasonTypeArray.Where(r => { int id; return int.TryParse(r, out id); });
                db.AddFilter("y.Reason in (" + string.Join(",", reasonIds) + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Number and name are matched with Like through AddWhereByTextBox.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.Like);
            }
            db.SortColumnNames = "y.Reason asc";
            int pageCount;
            // Only rowCount is passed back; pageCount is dropped, and Customer2 works out the page
            // count again.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinCustomerRelations>();

        }
    }
}
