/*
 * Lists customers and suppliers from the ERP btype table that need syncing for one shop, each
 * tagged with a reason code. Both overrides first check whether btype has the sheng column. They
 * then build a UNION ALL of up to five SELECT branches, one per reason code 1 to 5 as chosen by
 * ReasonType, and match records against the Raldalin relation and fail tables for that shopID. The
 * combined SQL is wrapped as derived table y and handed to db. Page size, select, filters and (for
 * customers) sort must be set on db before GetResultToTable runs the paged query that fills
 * rowCount. Each page is mapped to entity objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V99
{
    /// <summary>
    /// 系统配置
    /// </summary>
    public class Config : V989.Config
    {
        /// <summary>
        /// Customer rows come from leaf, non-deleted btype records whose parid starts with '00001'.
        /// Reason 1 lists records with no relation or fail row for the shop, and 2 lists related
        /// records whose name or code differs from the stored relation. Reason 3 lists relations
        /// with no matching btype record, 4 lists duplicated codes and 5 lists the shop's fail
        /// rows. ReasonType must not be null, since Split is called on it.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, string ErpCustomerNo, string ErpCustomerName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //省份
            string countryCol = "'' as Province,'' as city,'' as county,";
            // When btype has no sheng column, empty strings fill the three region columns, so
            // every branch keeps the same column count and the UNION ALL stays valid.
            if (db.GetBoolean("SELECT 1 FROM sysCOLUMNs WHERE id =object_id('btype') and name = 'sheng'"))
            {
                countryCol = "b.sheng as Province,b.shi as city,b.xian as county,";
            }
            string[] arr = ReasonType.Split(',');
            // Split never returns an empty array for a non-null string, so an empty ReasonType
            // arrives as [""] and selects every branch, as does any list holding 0 or an empty
            // item. Example: "2,3" builds only branches 2 and 3, while "0,2" builds all five and
            // the Reason filter below then keeps only 2.
            bool zoreOrNull = arr.Length == 0 || arr.Contains("0") || arr.Contains("");
            System.Text.StringBuilder strsqladd = new System.Text.StringBuilder();
            // Reason 1 uses NOT EXISTS to drop any record whose code is shared with another leaf
            // record under the same prefix, so duplicated codes show up only under reason 4.
            if (zoreOrNull || arr.Contains("1"))
            {
                // YsTotal and YfTotal sum ARTotal and APTotal from BType_ArApTotal for the
                // record's typeid, and come out NULL when no rows match. parName is the parent's
                // full name, or empty when no qualifying parent matches.
                strsqladd.Append(string.Format(
                    @" select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,b.tel1 as ErpBtypeTel,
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
               ", countryCol, shopID, shopID
                ));
            }
            // Reason 2 needs an existing relation row and compares only the full name and the code
            // with it. The g1 join drops records whose code is duplicated.
            if (zoreOrNull || arr.Contains("2"))
            {
                // Each branch after the first is preceded by UNION ALL, so any subset of branches
                // joins into one statement.
                if (strsqladd.Length > 0)
                    strsqladd.AppendLine(" union ALL ");
                strsqladd.Append(string.Format(
                    @" 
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
                and g1.usercode is null ",
                countryCol, shopID, shopID));
            }
            // Reason 3 starts from the relation table. A relation whose bid no longer matches a
            // non-deleted btype record under the prefix comes back with b.bid NULL, and its stored
            // code and name are listed with empty detail columns.
            if (zoreOrNull || arr.Contains("3"))
            {
                if (strsqladd.Length > 0)
                    strsqladd.AppendLine(" union ALL ");
                strsqladd.AppendFormat(
                    @" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopStoreID,'删除' as message,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                from RaldalinCustomerRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.bid and qc.shopID ={0} and LEFT(b.parid,5)='00001' and b.deleted=0
                left join RaldalinCustomerFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={0} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={0}", shopID);
            }

            // Reason 4 groups leaf records by code and lists each code used more than once. It
            // takes bid and name from one record with that code through TOP 1 subqueries, and has
            // no shop condition.
            if (zoreOrNull || arr.Contains("4"))
            {
                if (strsqladd.Length > 0)
                    strsqladd.AppendLine(" union ALL ");
                strsqladd.Append(@" 
               --编号重复
                select(select top 1 b1.bid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopStoreID,'编号重复' as message,
                '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from btype b 
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00001'  GROUP BY b.UserCode HAVING count(1) > 1");
            }
            //添加失败列表
            if (zoreOrNull || arr.Contains("5"))
            {
                // Reason 5 lists the shop's fail rows with their stored message. The prefix test
                // in WHERE is on the left-joined btype, so a fail row with no btype record gives
                // NULL there and is left out.
                if (strsqladd.Length > 0)
                    strsqladd.AppendLine(" union ALL ");
                strsqladd.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,'' as ErpBtypeTel,0 as YsTotal,0 as YfTotal,5 as Reason,
                0 as EcShopStoreID,qpf.message,
               '' as province,'' as city,'' as county,'' as address,'' Remark,'' parName 
                 from RaldalinCustomerFail qpf
                 left join btype b on qpf.ErpBtypeID=b.bid
                 where  LEFT(b.parid,5)='00001'  and qpf.shopID={0} 
                ", shopID);
            }
            // If ReasonType names no code from 0 to 5, for example "7", nothing is built. The
            // method then returns null, not an empty list, and sets rowCount to 0.
            if (string.IsNullOrEmpty(strsqladd.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>(); ;
            db.PageSize = pageSize; //单页行数
            // Wrapping the union as derived table y lets the filters and sort below use its
            // aliased columns, whichever branches were built.
            db.AddSelect(string.Format("({0}) y", strsqladd.ToString()), "y.ErpBtypeID");
            // "0" and an empty string mean all reasons, so no Reason filter is added. Otherwise
            // the ReasonType text goes into the IN list as given.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!string.IsNullOrEmpty(ErpCustomerNo))
            {
                // Code and name filters match by prefix through the StartsWith operator.
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpCustomerNo, QueryOperator.StartsWith);
            }
            if (!string.IsNullOrEmpty(ErpCustomerName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpCustomerName, QueryOperator.StartsWith);
            }
            // Customer results come ordered by reason code, ascending.
            db.SortColumnNames = "y.Reason asc";
            int recordCount;
            // Runs the paged query for pageCurrent with all the settings made above. rowCount is
            // filled by this call.
            var Sql = db.GetResultToTable(pageCurrent, out rowCount, out recordCount);

            // Each row of the page table becomes one RaldalinCustomerRelations through
            // ToEntitiyList.
            list = Sql.ToEntitiyList<RaldalinCustomerRelations>();
            return list;
        }

        /// <summary>
        /// Supplier rows follow the same reason scheme over btype records whose parid starts with
        /// '00002', using RaldalinSupplierRelations and RaldalinSupplierFail, and add an Area
        /// column from AreaType. Unlike the customer version, reasons 1 and 2 drop both duplicated
        /// codes and duplicated names. Reason 2 also flags a change in the receivable or payable
        /// totals.
        /// </summary>
        public override List<RaldalinSupplierRelations> GetSupplierCanNot(IDataBase db, string ErpSupplierNo, string ErpSupplierName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //省份
            string countryCol = "'' as Province,'' as city,'' as county,";
            // Same sheng check as the customer query, but here the region columns also feed
            // branches 3 and 5.
            if (db.GetBoolean("SELECT 1 FROM sysCOLUMNs WHERE id =object_id('btype') and name = 'sheng'"))
            {
                countryCol = "b.sheng as Province,b.shi as city,b.xian as county,";
            }
            string[] arr = ReasonType.Split(',');
            bool zoreOrNull = arr.Length == 0 || arr.Contains("0") || arr.Contains("");
            System.Text.StringBuilder strsqladd = new System.Text.StringBuilder();
            if (zoreOrNull || arr.Contains("1"))
            {
                // The g1 and g2 joins match only codes or names that occur more than once, so the
                // IS NULL tests keep just records that are unique on both.
                strsqladd.AppendFormat(string.Format(
                    @" select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                1 as Reason,0 as EcShopSupplierID,'新增' as message,{0}b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,isnull(bp.fullname,'') parName,ar.FullName as Area  
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={1}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={2} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                left join AreaType ar on ar.typeId=b.AreaTypeID
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is NULL  and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002'
                 and g1.usercode is null and g2.FullName is null      
               ", countryCol, shopID, shopID));
            }
            if (zoreOrNull || arr.Contains("2"))
            {
                if (strsqladd.Length > 0)
                    strsqladd.AppendLine(" union ALL ");
                // ISNULL turns a missing sum or stored total into 0 on both sides. Example: a
                // stored YsTotal of 100 against a current sum of 120 lists the record under reason
                // 2.
                strsqladd.AppendFormat(string.Format(
                    @" 
                --修改
                select b.bid as ErpBtypeID,b.usercode as ErpBtypeNo,b.fullname as ErpBtypeName,
                (select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YsTotal,
                (select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid  ) as YfTotal,
                2 as Reason,qc.EcShopSupplierID,'修改' as message,{0}b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,isnull(bp.fullname,'') parName,ar.FullName as Area     
                from btype b 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                LEFT JOIN RaldalinSupplierRelations qc on qc.ErpBtypeID=b.bid and qc.shopID={1}
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=b.bid and qpf.shopID={2} 
                left join (select usercode,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.usercode) g1 on g1.usercode=b.usercode and g1.num>1
                left join (select FullName,count(0) as num from btype b where b.deleted=0 and b.sonnum=0 and LEFT(b.parid,5)='00002' GROUP BY b.FullName) g2 on g2.FullName=b.FullName and g2.num>1
                left join AreaType ar on ar.typeId=b.AreaTypeID
                where b.deleted=0 and b.sonnum=0 and qc.ErpBtypeID is not NULL and qpf.ErpBtypeID is null and LEFT(b.parid,5)='00002' 
                and (b.FullName!= qc.ErpBtypeName Or b.UserCode!=qc.ErpBtypeNo or 
                isnull((select sum(ARTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YsTotal,0) or 
                isnull((select sum(APTotal) from BType_ArApTotal a where b.typeid=a.btypeid),0)!=ISNULL(qc.YfTotal,0))
                 and g1.usercode is null and g2.FullName is null",
                    countryCol, shopID, shopID));
            }
            if (zoreOrNull || arr.Contains("3"))
            {
                if (strsqladd.Length > 0)
                    strsqladd.AppendLine(" union ALL ");
                // Here b is the unmatched side of the join, so the region, address, remark and
                // phone columns taken from b come out NULL.
                strsqladd.AppendFormat(string.Format(
                    @" 
                --删除
                select qc.ErpBtypeID,qc.ErpBtypeNo,qc.ErpBtypeName,0 as YsTotal,0 as YfTotal,3 as Reason,qc.EcShopSupplierID,'删除' as message,{0}b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,'' parName,'' as Area       
                from RaldalinSupplierRelations qc LEFT JOIN btype b on qc.ErpBtypeID = b.bid and qc.shopID ={1} and LEFT(b.parid,5)='00002' and b.deleted=0
                left join RaldalinSupplierFail qpf on qpf.ErpBtypeID=qc.ErpBtypeID and qpf.shopID={2} 
                where b.bid is NULL and qpf.ErpBtypeID is null and qc.shopID ={3}", countryCol, shopID, shopID, shopID));
            }
            //编号重复
            if (zoreOrNull || arr.Contains("4"))
            {
                // Reason 4 holds two SELECTs joined by their own UNION ALL, one for duplicated
                // codes and one for duplicated names. A clash on both code and name therefore
                // yields two rows.
                if (strsqladd.Length > 0)
                    strsqladd.AppendLine(" union ALL ");
                // Grouping is by code or by name alone, so every clashing row counts together.
                // TelAndAddress, Comment and Tel1 are taken as the largest value in each group.
                strsqladd.Append(@" 
               --编号重复
                select(select top 1 b1.bid from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeID,
                b.UserCode as ErpBtypeNo,
                (select top 1 b1.fullname from btype b1 where b1.UserCode = b.UserCode) as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'编号重复' as message,'' as Province,'' as city,'' as county,max(b.TelAndAddress) Address,max(b.Comment) Remark,max(b.Tel1) ErpBtypeTel ,'' parName,'' as Area  
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.UserCode HAVING count(1) > 1

                UNION all--名称重复
                select(select top 1 b1.bid from btype b1 where b1.FullName = b.FullName) as ErpBtypeID,
                (select top 1 b1.UserCode from btype b1 where b1.FullName = b.FullName) as ErpBtypeNo,
                b.FullName as ErpBtypeName,0 as YsTotal,0 as YfTotal,
                4 as Reason,0 as EcShopSupplierID,'名称重复' as message,'' as Province,'' as city,'' as county,max(b.TelAndAddress) Address,max(b.Comment) Remark,max(b.Tel1) ErpBtypeTel,'' parName,'' as Area  
                 from btype b
                where b.deleted = 0 and b.sonnum = 0 and LEFT(b.parid,5)='00002'  GROUP BY b.FullName HAVING count(1) > 1");
            }

            //添加失败列表
            if (zoreOrNull || arr.Contains("5"))
            {
                if (strsqladd.Length > 0)
                    strsqladd.AppendLine(" union ALL ");
                // Unlike the customer branch, this one fills region and parent name from the
                // matched btype record. The prefix test in WHERE again drops fail rows that have
                // no btype record.
                strsqladd.AppendFormat(@"
                 ---失败列表
                 select qpf.ErpBtypeID,b.UserCode as ErpBtypeNo,b.fullname as ErpBtypeName,0 as YsTotal,0 as YfTotal,5 as Reason,0 as EcShopSupplierID,qpf.message,{0}b.TelAndAddress Address,b.Comment Remark,b.Tel1 ErpBtypeTel,isnull(bp.fullname,'') parName,'' as Area  
                 from RaldalinSupplierFail qpf
                 left join btype b on qpf.ErpBtypeID=b.bid 
                left join btype bp on bp.soncount > 0 and bp.parid not in ('root','00000')  and b.parid = bp.typeId 
                 where  LEFT(b.parid,5)='00002'  and qpf.shopID={1} 
                ", countryCol, shopID);
            }
            // Same empty result rule as the customer version: null with rowCount 0.
            if (string.IsNullOrEmpty(strsqladd.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinSupplierRelations> list = new List<RaldalinSupplierRelations>(); ;
            db.PageSize = pageSize; //单页行数
            db.AddSelect(string.Format("({0}) y", strsqladd.ToString()), "y.ErpBtypeID");
            // Same Reason filter rule as the customer query.
            if (ReasonType != "0" && !string.IsNullOrEmpty(ReasonType))
            {
                db.AddFilter("y.Reason in (" + ReasonType + ")");
            }
            if (!string.IsNullOrEmpty(ErpSupplierNo))
            {
                db.AddWhereByTextBox("y.ErpBtypeNo", ErpSupplierNo, QueryOperator.StartsWith);
            }
            if (!string.IsNullOrEmpty(ErpSupplierName))
            {
                db.AddWhereByTextBox("y.ErpBtypeName", ErpSupplierName, QueryOperator.StartsWith);
            }
            int recordCount;
            // No sort column is set for suppliers before the paged query runs.
            var Sql = db.GetResultToTable(pageCurrent, out rowCount, out recordCount);

            list = Sql.ToEntitiyList<RaldalinSupplierRelations>();
            return list;
        }
    }
}
