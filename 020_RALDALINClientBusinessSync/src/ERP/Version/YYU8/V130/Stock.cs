/*
 * Reads and maintains the links, for one shop, between ERP warehouses in the Warehouse table and
 * the link and failure tables in raldalin_sys_data. Each paged query first configures the passed
 * IDataBase with a page size, a source through AddSelect, filters, columns and search text, and
 * only then calls GetResultToTable, so those setup calls must come first. GetStorageCanNot builds
 * a UNION ALL of reason-coded queries picked by ReasonType and pages over it as one derived table.
 * GetErpDeleteRaldalinStorageRelations runs a direct delete instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.V130
{
    /// <summary>
    /// Warehouse queries for this ERP version, reading the ERP's Warehouse table joined with link
    /// tables in raldalin_sys_data, always scoped by shopID.
    /// </summary>
    public class Stock : Base.Stock
    {
        /// <summary>
        /// Lists ERP warehouses, linked or not, with their link columns. RelationsType "1" keeps
        /// only linked warehouses, "2" keeps only unlinked ones, and any other value applies no
        /// link filter.
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> source = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // The left join keeps every warehouse, and shopID sits in the join condition. A
            // warehouse with no link for this shop therefore still appears, with null qs columns
            // and a null qs.ID, which the filters below test.
            db.AddSelect("Warehouse s LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on s.cWhId=qs.ErpStorageID and qs.shopID=" + shopID.ToString(), "s.cWhCode");
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.cWhId as ErpStorageID,
s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,qs.CreateTime";
            // Despite their EcShop names, these two search values are matched against the ERP
            // warehouse code and name columns.
            db.AddWhereByTextBox("s.cWhCode", EcShopStorageNo);
            db.AddWhereByTextBox("s.cWhName", EcShopStorageName);
            int num;
            // rowCount receives the total count from the paged query, the second out value is
            // discarded, and the table is converted to RaldalinStorageRelations entities.
            return db.GetResultToTable(pageCurrent, out rowCount, out num).ToEntitiyList<RaldalinStorageRelations>();

        }


        /// <summary>
        /// Removes this shop's link rows whose ERP warehouse no longer exists in Warehouse.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            {
                // The subquery picks link rows left with a null cWhCode after the left join,
                // meaning no warehouse matches their ErpStorageID. The outer shopId condition then
                // limits the deletion to this shop.
                string strSql = @"delete raldalin_sys_data..RaldalinStorageRelations where ID in 
                                         (select qs.ID from raldalin_sys_data..RaldalinStorageRelations qs left join Warehouse s on s.cWhId=qs.ErpStorageID
                                          where s.cWhCode is null) and shopId=" + shopId.ToString();
                db.ExecSQL(strSql);
            }
        }

        /// <summary>
        /// Returns only the ERP warehouse columns of link rows whose warehouse still exists.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> source = new List<RaldalinStorageRelations>();
            {
                db.PageSize = pageSize;
                db.AddSelect("raldalin_sys_data..RaldalinStorageRelations qs LEFT JOIN Warehouse s on s.cWhId=qs.ErpStorageID and qs.shopID=" + shopID.ToString(), "qs.ErpStorageID");
                // This drops link rows left without a matching warehouse, so only existing
                // warehouses are returned.
                db.AddFilter("s.cWhCode is not null");
                db.ColumnNames = "s.cWhId as ErpStorageID,s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName ";
                db.AddWhereByTextBox("s.cWhCode", ErpStorageNo);
                db.AddWhereByTextBox("s.cWhName", ErpStorageName);
                int num;
                return db.GetResultToTable(pageCurrent, out rowCount, out num).ToEntitiyList<RaldalinStorageRelations>();
            }
        }

        /// <summary>
        /// 获取 “不可对应仓库”
        /// 不可对应原因：
        /// eg.0=获取所有
        /// eg.1=新增
        /// eg.2=修改
        /// eg.3=ERP已删除
        /// eg.4=ERP编号重复
        /// eg.5=同步抓取失败
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns>返回仓库对应关系列表</returns>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType must not be null, because Split is called on it directly. An empty string
            // splits into one empty element and so counts as all, the same as "0". For example,
            // "1,3" appends only the reason 1 and reason 3 branches.
            var reasons = ReasonType.Split(',');
            bool isAll = reasons.Length == 0 || reasons.Contains("0") || reasons.Contains("");
            StringBuilder all = new StringBuilder();
            // Reason 1 selects warehouses that have no link and no failure record for this shop.
            if (isAll || reasons.Contains("1"))
            {
                all.Append($@"
                   select s.cWhId as ErpStorageID,s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from Warehouse s LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qs.ErpStorageID=s.cWhId and qs.shopID={shopID}
                left join raldalin_sys_data..RaldalinStorageFail qpf on qpf.ErpStorageID=s.cWhId and qpf.shopID={shopID} 
                where  qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
               ");
            }
            // Reason 2 selects linked warehouses with no failure record whose current code or name
            // differs from the copy stored in the link row.
            if (isAll || reasons.Contains("2"))
            {
                // The union keyword is added only after an earlier branch, so the first chosen
                // branch never starts with it. Every branch must return the same six columns in
                // the same order for the UNION ALL to work.
                if (all.Length > 0) all.AppendLine(" union ALL ");
                all.Append($@" 
                 select s.cWhId as ErpStorageID,s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from Warehouse s 
                LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qs.ErpStorageID=s.cWhId and qs.shopID={shopID}
                left join raldalin_sys_data..RaldalinStorageFail qpf on qpf.ErpStorageID=s.cWhId and qpf.shopID={shopID} 
                where qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.cWhName!=qs.ErpStorageName or s.cWhCode!=qs.ErpStorageNo) 
                ");
            }

            // Reason 3 selects this shop's link rows whose warehouse no longer exists, using the
            // stored number and name.
            if (isAll || reasons.Contains("3"))
            {
                if (all.Length > 0) all.AppendLine(" union ALL ");
                all.Append($@"  
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from raldalin_sys_data..RaldalinStorageRelations qs LEFT JOIN Warehouse s on qs.ErpStorageID=s.cWhId and qs.shopID={shopID} 
                left join raldalin_sys_data..RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={shopID}
                where s.cWhCode is NULL and qs.shopID={shopID}  and qpf.ErpStorageID is null
                ");
            }
            if (isAll || reasons.Contains("4"))
            {
                if (all.Length > 0) all.AppendLine(" union ALL ");
                // Reason 4 does not depend on the shop. It reports each code, and each name, that
                // appears on more than one warehouse, with a top 1 warehouse as its
                // representative. Two warehouses both coded "01" give one row. A warehouse whose
                // code and name are both duplicated appears twice.
                all.Append(@"  
                select (select top 1 s1.cWhId from Warehouse s1 where s1.cWhCode=s.cWhCode) as ErpStorageID,
                s.cWhCode as ErpStorageNo,
                (select top 1 s1.cWhName from Warehouse s1 where s1.cWhCode=s.cWhCode) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from Warehouse s 
                GROUP BY s.cWhCode HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.cWhId from Warehouse s1 where s1.cWhName=s.cWhName) as ErpStorageID,
                (select top 1 s1.cWhCode from Warehouse s1 where s1.cWhName=s.cWhName) as ErpStorageNo,
                s.cWhName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from Warehouse s 
                GROUP BY s.cWhName HAVING count(1)>1 ");
            }
            if (isAll || reasons.Contains("5"))
            {
                if (all.Length > 0) all.AppendLine(" union ALL ");
                // Reason 5 lists every failure record for this shop, with the message stored in
                // the failure row.
                all.Append($@"
                 select qs.ErpStorageID,s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from raldalin_sys_data..RaldalinStorageFail qs 
                LEFT JOIN Warehouse s on qs.ErpStorageID=s.cWhId and qs.shopID={shopID}
                where   qs.shopID={shopID}
                ");
            }

            // When ReasonType matches no branch, for example "9", this returns null with rowCount
            // 0 and never touches db.
            if (string.IsNullOrEmpty(all.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // The union is wrapped as the derived table y, so the search text and paging below
            // apply across all reasons together.
            db.AddSelect(
                $@"
                ({all.ToString()}) y"
                , "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName);
            int num;
            return db.GetResultToTable(pageCurrent, out rowCount, out num).ToEntitiyList<RaldalinStorageRelations>();
        }
    }
}
