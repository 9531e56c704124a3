/*
 * Builds paged product queries against the ERP ptype tables to sync with a shop. It lists products
 * not yet linked, one level of the category tree for selection, and products that cannot sync,
 * grouped by reason. Each method composes SQL text and wraps it as a derived table aliased y. It
 * then registers that table with db.AddSelect using a key column and lets db.GetResultToTable page
 * it, returning the rows with total row and page counts. Rows are tied to the shop through the
 * relation, fail and selection tables, all filtered by shop id.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V97
{
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Version.A8.Base.Product2
    {
        /// <summary>
        /// Lists leaf, non-deleted, purchasable products under the shop's selected categories that
        /// have no relation row and no state-1 fail row for the shop. Unit and price columns come
        /// back already named for upload.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // A V97 Product is created only to read its PriceTypeTest map, with CurrentShopId set
            // before the map is used. The map supplies the SQL text placed in the MktPrice, Price
            // and CostPrice columns for each configured price type.
            Product product = new Product();
            product.CurrentShopId = raldalinConfig.shopID;
            // A product qualifies when a selected id equals its typeId or matches the start of its
            // ParId, so selecting a category pulls in everything beneath it. For example, a
            // selected id 00001 matches a ParId of 0000100002, because LEFT takes the first five
            // characters.
            string select = $@"
                                 and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.typeId or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={raldalinConfig.shopID}
                                )";
            // unit is the default unit. bigUnit1 and UnitRate1 are the first non-default unit,
            // bigUnit2 skips that one, and bigUnit3 skips the first two. This yields up to three
            // extra units in whatever order TOP returns them. Products whose usercode is shared
            // with another non-deleted leaf product are left out, and Reason is always '1'.
            string sql = string.Format(
@"select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,[Standard] package,p.[Type] AS modelType,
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
                left join PType_Price d on d.ptypeid=p.typeId and d.IsDefaultUnit=1
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={4} and qpf.state=1
                where p.deleted=0 and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and not EXISTS (select usercode as num from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode  and p1.pid!=p.Pid) 
                {5}", new object[] { product.PriceTypeTest[raldalinConfig.MktPriceType], product.PriceTypeTest[raldalinConfig.PriceType], product.PriceTypeTest[raldalinConfig.CostPriceType], raldalinConfig.shopID, raldalinConfig.shopID, select });
            int totalRow = 0;
            int totalPage = 0;
            db.PageSize = pageSize;
            // PageSize must be set before paging. The query is wrapped as derived table y and
            // registered with y.ErpProductID as its key column.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            // The paging call returns totalRow and totalPage as out values, and both are copied
            // into the result.
            DataTable toTable = db.GetResultToTable(pageIndex, out totalRow, out totalPage);
            return new QueryListResult<RaldalinProductRelations>{ list = toTable.ToEntitiyList<RaldalinProductRelations>(), count = totalRow, pagecount = totalPage, pageindex = pageIndex, pagesize = pageSize };
        }

        /// <summary>
        /// Returns one level of the category tree: the children of pareId, optionally filtered by
        /// name, minus any ids already in the shop's selection table.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string str = "";
            // A null or empty parent falls back to a fixed default parent id.
            if (StringExtension.IsNullOrEmpty(pareId))
            {
                pareId = "00000";
            }
            // Single quotes are doubled before the values are embedded in the text, so O'Brien
            // becomes O''Brien.
            str = string.Format(" and ParId = '{0}' ", pareId.Replace("'", "''"));
            if (!StringExtension.IsNullOrEmpty(keyword))
            {
                // The keyword may match anywhere in fullname, because it is wrapped in %
                // wildcards.
                str = str + string.Format(" and fullname like '%{0}%'", keyword.Replace("'", "''"));
            }
            string sql = string.Format("select typeid as PtypeID,ParId as ParID,sonnum as Soncount,fullname as PFullName,usercode as PUserCode from ptype a \r\n                where not exists(select erpproductid from RaldalinProductSelect where a.typeid = erpProductId and shopId = {0}) {1} ", shopId, str);
            int totalRow = 0;
            int totalPage = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            DataTable toTable = db.GetResultToTable(pageIndex, out totalRow, out totalPage);
            return new QueryListResult<PtypeInfo>{ list = toTable.ToEntitiyList<PtypeInfo>(), count = totalRow, pagecount = totalPage, pageindex = pageIndex, pagesize = pageSize };
        }

        /// <summary>
        /// Builds a UNION ALL with one SELECT for each reason digit found in ReasonType, so "126"
        /// yields reasons 1, 2 and 6. A digit with no branch, such as 5, adds nothing. Every branch
        /// returns ErpProductID, ErpProductNo, ErpProductName, Reason and message in that order, so
        /// the union columns line up.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // whereSql limits ptype to leaf products in the shop's selection. That means products
            // selected directly, plus products whose typeId starts with a selected id whose ptype
            // row has sonnum above zero. Only reasons 1 and 4 join it.
            string whereSql = $@"	inner join (
	                                    select p.typeId from ptype p
	                                    inner join qctproductSelect qps on p.typeId=qps.erpProductId and qps.shopId={raldalinConfig.shopID}
                                        where p.deleted=0 and p.sonnum=0
	                                    union
	                                    select p.typeId from ptype p
	                                    where p.deleted=0 and p.sonnum=0 and exists (
		                                    select erpProductId from
		                                    (
		                                    select qps.erpProductId from qctproductSelect qps
		                                    inner join ptype p1 on qps.erpProductId=p1.typeId
		                                    where shopId={raldalinConfig.shopID} and p1.deleted=0 and p1.sonnum>0
		                                    ) temp
		                                    where LEFT(p.typeId, len(temp.erpProductId)) = temp.erpProductId
	                                    )
                                    )selected on p.typeId=selected.typeId";
            string sql = "";
            // Reason 1 covers selected, purchasable leaf products with no relation row, no state-1
            // fail row, and a usercode that no other leaf product uses.
            if (ReasonType.IndexOf('1') > -1)
            {
                sql = string.Format(
                    @"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p 
                            {0}
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={1}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={2} and qpf.state=1
                            left join (
	                            select usercode from ptype p1 where p1.deleted=0 and p1.sonnum=0 GROUP BY p1.UserCode having COUNT(*)>1 
                            ) repet on repet.UserCode=p.UserCode
                            where p.deleted=0  and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and repet.UserCode is null                          
                          "
                          , whereSql, raldalinConfig.shopID, raldalinConfig.shopID);
            }
            // Reason 2 covers linked products, not flagged IsEcDelete, whose PosDataVersion
            // differs from the stored ProductUpdateTime and that have no state-2 fail row. This
            // branch is not restricted by whereSql.
            if (ReasonType.IndexOf('2') > -1)
            {
                // UNION ALL is prepended only when an earlier branch has already written text, so
                // the first chosen branch always starts the statement.
                if (!string.IsNullOrEmpty(sql)) sql += " union ALL ";
                sql += string.Format(
                    @"
                            select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                            left join PType_Price d on d.ptypeid=p.typeId  and d.IsDefaultUnit=1
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.pid and qpf.shopID={1} and qpf.state=2
                            left join (
	                            select usercode from ptype p1 where p1.deleted=0 and p1.sonnum=0 GROUP BY p1.UserCode having COUNT(*)>1 
                            ) repet on repet.UserCode=p.UserCode
                             where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and p.PosDataVersion<>qp.ProductUpdateTime
                            and qp.IsEcDelete=0
                            and repet.UserCode is null
                            --and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.EntryCode!=isnull(qp.barCode,'')) 
                        ", raldalinConfig.shopID, raldalinConfig.shopID);
            }
            // Reason 3 covers the shop's relation rows whose ERP product no longer exists in ptype
            // and that have no state-3 fail row.
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += " union ALL ";
                sql += string.Format(
@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID = p.Pid and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={1}
                and qpf.state = 3
                where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID ={2}
                ", raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += " union ALL ";
                // Reason 4 returns one row per usercode shared by more than one selected leaf
                // product. Its id and name come from a TOP 1 lookup with no ORDER BY, so any one
                // matching ptype row may supply them.
                sql += @" select (select top 1 p1.pid from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            " + whereSql + @"
                            where p.deleted=0 and p.sonnum=0 
                            GROUP BY p.UserCode HAVING count(1)>1
                        ";
            }
            // Reasons 6, 7 and 8 list the shop's recorded failures for fail states 1, 2 and 3
            // respectively, each carrying the stored message. Names for 6 and 7 come from ptype.
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += " union ALL ";
                sql += string.Format(
                    @"  select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ", raldalinConfig.shopID);
            }

            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += " union ALL ";
                sql += string.Format(
                     @"   select p.pid as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.pid=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ", raldalinConfig.shopID);
            }

            // Reason 8 takes its id, number and name from the relation table instead of ptype,
            // matching reason 3, which covers products missing from ptype.
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sql)) sql += " union ALL ";
                sql += string.Format(
                     @"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3
                ", raldalinConfig.shopID, raldalinConfig.shopID);
            }
            // When no branch was chosen, the method skips the query and returns an empty list with
            // zero counts.
            List<RaldalinProductRelations> droplist=new List<RaldalinProductRelations>();
			int countSummey = 0;
			int pageCount = 0;
			if (!string.IsNullOrWhiteSpace(sql))
			{
			    sql = "(" + sql + ")y";
			    db.PageSize = pageSize;
                db.AddSelect(sql, "y.ErpProductID");
                // The number and name filters apply as Like conditions on the combined y columns,
                // after all reasons have been unioned.
                if (!string.IsNullOrEmpty(ErpProductNo))
                {
                    db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
                }
                if (!string.IsNullOrEmpty(ErpProductName))
                {
                    db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
                }
                droplist = db.GetResultToTable(pageCurrent, out countSummey, out pageCount).ToEntitiyList<RaldalinProductRelations>();

            }
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = droplist,
                pagecount = pageCount,
                count = countSummey,
                pageindex = pageCurrent,
                pagesize = pageSize
            };
        }
    }
}
