/*
 * Builds and runs paged SQL queries over the ERP product table ptype for one shop, to find
 * products not yet linked, linked products whose data changed, links whose product is gone,
 * duplicate codes and earlier failures. Each query method formats a SQL string and hands it to db
 * as a derived table named y, keyed on an ID column. It then reads one page of rows together with
 * the total row and page counts, and maps them into a QueryListResult. The db object holds state
 * across calls, so PageSize, AddSelect and any AddWhereByTextBox filters must be set before
 * GetResultToTable. A last method copies chosen product types into the shop's selection table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// Implements the product queries for this ERP variant, each scoped to one shop id.
    /// </summary>
    public class Product2 : Interface.IProduct2
    {
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The Product instance is used only for its PriceTypeTest lookup, which maps a
            // configured price type to a SQL expression placed straight into the select list; an
            // unknown type yields the literal '' instead.
            var classTemp = new Product { CurrentShopId = raldalinConfig.shopID };

            // Keeps only products whose typeId is itself a selected entry for the shop, or whose
            // ParId starts with a selected entry. For example, entry 00001 and ParId 0000100003
            // give LEFT(ParId,5) = 00001, so selecting a parent also covers everything beneath it.
            string noContain = string.Format(@"
                                 and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.typeId or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={0}
                                )", raldalinConfig.shopID);
            // The unit subqueries return the default unit and then the first, second and third
            // non-default units with their rates, skipping earlier ones via NOT IN top 1 and top
            // 2. Rows must be undeleted, not stopped and leaf items (sonnum=0), with no existing
            // relation, no state-1 failure for the shop, and a usercode no other leaf product
            // shares.
            string sql = string.Format(@"select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,[Standard] package,p.[Type] AS modelType,
                (SELECT top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=1) as unit,
                (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as bigUnit1,
                (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0) as UnitRate1,
                (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as bigUnit2,
                (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 1 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as UnitRate2,
                (select top 1 x.fullname FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 2 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as bigUnit3,
                (select top 1 y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0 AND
                 y.UnitsId not in (select top 2 y.UnitsId FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=p.typeId and y.isdefaultunit=0)) as UnitRate3,
                {0} as MktPrice,{1} as Price,
                {2} as CostPrice,'1' as Reason
                from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={3}
                left join PType_Price d on d.ptypeid=p.typeId 
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={4} and qpf.state=1
                where p.deleted=0 and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and not EXISTS (select usercode as num from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode  and p1.pid!=p.Pid) 
                {5}",
                 classTemp.PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? classTemp.PriceTypeTest[raldalinConfig.MktPriceType] : "''",
                classTemp.PriceTypeTest.ContainsKey(raldalinConfig.PriceType) ? classTemp.PriceTypeTest[raldalinConfig.PriceType] : "''"
                , classTemp.PriceTypeTest.ContainsKey(raldalinConfig.CostPriceType) ? classTemp.PriceTypeTest[raldalinConfig.CostPriceType] : "''",
                raldalinConfig.shopID, raldalinConfig.shopID, noContain);

            // Both counters are filled by GetResultToTable through out parameters.
            int count = 0, pageCount = 0;
            db.PageSize = pageSize;
            // Paging is ordered and keyed on y.ErpProductID, so the inner query must expose that
            // column.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            DataTable dt = db.GetResultToTable(pageIndex, out count, out pageCount);
            return new QueryListResult<RaldalinProductRelations>
            {
                list = dt.ToEntitiyList<RaldalinProductRelations>(),
                count = count,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// Lists product types the shop has not yet selected, either one level under a parent or by
        /// name search.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string wh = "";
            // An empty parent id is replaced by the fixed value 00000, so a parent filter always
            // exists unless a keyword is given.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            // Single quotes are doubled because the value is placed inside a SQL string literal.
            wh = string.Format(" and ParId = '{0}' ", pareId.Replace("'", "''"));
            if (!keyword.IsNullOrEmpty())
            {
                // A keyword replaces the parent filter entirely, so a name search covers the whole
                // table, not just one level.
                wh = string.Format(" and fullname like '%{0}%'", keyword.Replace("'", "''"));
            }
            // Types already in RaldalinProductSelect for this shop are left out, so the list
            // offers only what can still be added.
            string sql = string.Format(@"select typeid as PtypeID,ParId as ParID,sonnum as Soncount,fullname as PFullName,usercode as PUserCode from ptype a 
                where not exists(select erpproductid from RaldalinProductSelect where a.typeid = erpProductId and shopId = {0}) {1} ", shopId, wh);
            int count = 0, pageCount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out count, out pageCount);
            return new QueryListResult<PtypeInfo>
            {
                list = dt.ToEntitiyList<PtypeInfo>(),
                count = count,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        //商品比对筛选
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName,
            string ReasonType, int pageCurrent, int pageSize)
        {
            // Drops any product whose usercode is shared by another undeleted leaf product, so
            // duplicate codes appear only under reason 4.
            string noContain = @" and not EXISTS (select usercode as num from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode  and p1.pid!=p.Pid) ";
            string noContain1 = string.Format(@"and exists(
                                 select ID from qctproductSelect where (erpProductId = p.typeid or erpProductId = LEFT(p.ParId, len(erpProductId)) ) and shopId ={0}
                                )", raldalinConfig.shopID);
            string sql = "";
            // ReasonType is read as a set of digit flags, and each digit found adds one branch
            // joined by union ALL. For example, "13" gives the new and deleted branches; a digit
            // with no branch, such as 5, adds nothing.
            if (ReasonType.IndexOf('1') > -1)
            {
                // Reason 1: sellable leaf products in the selection with no relation row and no
                // state-1 failure, which are the same rows GetAddProduct would offer.
                sql = string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=1
                            where p.deleted=0  and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          {2}
                          {3}",
                        raldalinConfig.shopID, raldalinConfig.shopID,
                         noContain, noContain1
                      );
            }
            if (ReasonType.IndexOf('2') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Reason 2: linked products whose code, name or barcode now differs from the
                // stored relation, skipping those with a state-2 failure. Only the duplicate-code
                // filter is applied here, not the selection filter.
                sql += string.Format(@"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join PType_Price d on d.ptypeid=p.typeId 
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=2
                             where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.EntryCode!=isnull(qp.barCode,'')
                            ) 
                        {2}", raldalinConfig.shopID, raldalinConfig.shopID, noContain);
            }
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Reason 3: relation rows for the shop whose ERP product no longer exists,
                // skipping those with a state-3 failure.
                sql += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID = p.Pid and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={1}
                and qpf.state = 3
                where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID ={2}
                ", raldalinConfig.shopID,
                        raldalinConfig.shopID, raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Reason 4: usercodes held by more than one undeleted leaf product in the
                // selection; the id and name shown come from one of the matching rows.
                sql += @" select (select top 1 p1.pid from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 
                            " + noContain1 + @"
                            GROUP BY p.UserCode HAVING count(1)>1
                        ";
            }
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Reasons 6, 7 and 8 list stored failures of states 1, 2 and 3 along with their
                // saved message.
                sql += string.Format(@"  select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Joins on ptype by pid, so a failure whose product has since been removed comes
                // back with null id, code and name.
                sql += string.Format(@"   select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Takes its columns from the relation table rather than ptype, since a state-3
                // failure concerns a product that has been removed.
                sql += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3
                ", raldalinConfig.shopID, raldalinConfig.shopID);
            }
            // If no known digit was given, the query is skipped and an empty list with zero counts
            // is returned.
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            int count = 0, pageCount = 0;
            if (!string.IsNullOrWhiteSpace(sql))
            {
                sql = "(" + sql + ")y";
                db.PageSize = pageSize;
                db.AddSelect(sql, "y.ErpProductID");
                // The code and name filters apply to the outer table y, so they work the same way
                // across every unioned branch.
                if (!string.IsNullOrEmpty(ErpProductNo))
                {
                    db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
                }
                if (!string.IsNullOrEmpty(ErpProductName))
                {
                    db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
                }
                DataTable dt = db.GetResultToTable(pageCurrent, out count, out pageCount);
                list = dt.ToEntitiyList<RaldalinProductRelations>();
            }
            return new QueryListResult<RaldalinProductRelations>
            {
                list = list,
                pagecount = pageCount,
                count = count,
                pageindex = pageCurrent,
                pagesize = pageSize
            };
        }

        //添加商品
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // Commas are added around each typeid and around the whole id list, so only whole
            // entries match. For example, ,12, is found in ,5,12,30, but not in ,120,.
            string sql = "insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId)  select typeid, usercode, fullname,{0} from ptype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // A null pIds becomes an empty string, and quotes are doubled before the list is
            // placed inside the SQL literal.
            sql = string.Format(sql, shopId, (pIds ?? "").Replace("'", "''"));
            // Returns whatever boolean ExecSQL reports for the insert.
            return db.ExecSQL(sql);
        }
    }
}
