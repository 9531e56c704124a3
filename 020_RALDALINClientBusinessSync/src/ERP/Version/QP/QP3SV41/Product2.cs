/*
 * Reads the ERP product tables (ptype and related tables) for one shop to page through products to
 * sync, browse categories, explain why products cannot sync, and record product selections. Each
 * query method builds a SQL text, wraps it as a derived table named y, and hands it to the shared
 * IDataBase through PageSize, AddSelect and then GetResultToTable. So the page size and select
 * must be set on the same db instance before the result call. Rows are mapped onto model lists and
 * returned with total count, page count, index and size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    public class Product2 : IProduct2
    {
        /// <summary>
        /// Lists leaf ERP products (sonnum=0) that are not deleted or blocked from purchase, and
        /// have neither a relation row for this shop nor a state-1 failure row. These are the
        /// products still waiting to be added. The result is paged by ErpProductID.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The Product instance supplies PriceTypeTest, which turns the configured price types
            // into price column names of PType_Price.
            Product product = new Product();
            product.CurrentShopId = raldalinConfig.shopID;
            // Keeps only products picked in qctproductSelect for this shop, either directly by
            // typeId or through a selected id that starts their ParId. For example, a selected id
            // 00001 matches ParId 0000100003, because LEFT takes its first 5 characters.
            string SelectWhere=string.Format(@"
                                 and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.typeId or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={0}
                                )", raldalinConfig.shopID);
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            // The shop id is passed twice, once for the relation join and once for the failure
            // join, because the format has separate slots {3} and {4}. Reason is the constant '1'
            // so callers can treat these rows as additions.
            string strSql = string.Format(@"select  p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,p.[Type] AS modelType,
               p.unit1 as unit, p.unit2 as bigUnit1,p.UnitRate1 as UnitRate1,p.Standard as package,
                d.{0} as MktPrice,d.{1} as Price,
                d.{2} as CostPrice,
                p.ParId as ErpCategoryId,
		        (select fullname from ptype where typeid=p.ParId) as ErpCategoryName,
                '1' as Reason
                from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={3}
                left join PType_Price d on d.ptypeid=p.typeId 
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={4} and qpf.state=1
                where p.deleted=0 and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
              --  and not EXISTS (select usercode as num from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode  and p1.rec!=p.rec) 
                {5}",
                product.PriceTypeTest[raldalinConfig.MktPriceType],
                product.PriceTypeTest[raldalinConfig.PriceType],
                product.PriceTypeTest[raldalinConfig.CostPriceType],
                raldalinConfig.shopID, raldalinConfig.shopID,SelectWhere);


            int totalCount = 0;
            int pageCount = 0;
            db.PageSize = pageSize;
            // The whole query becomes the derived table y, and y.ErpProductID is given as the
            // paging key.
            db.AddSelect("(" + strSql + ")y", "y.ErpProductID");
            var dt = db.GetResultToTable(pageIndex, out totalCount, out pageCount);
            list = dt.ToEntitiyList<RaldalinProductRelations>();

            return new QueryListResult<RaldalinProductRelations>
            {
                list = list,
                count = totalCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        /// <summary>
        /// Pages ERP category and product nodes under one parent, leaving out typeids the shop
        /// already stored in RaldalinProductSelect.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string strWhere = "";
            // A missing parent falls back to 00000, so the first call lists the top level.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            // Quotes are doubled because the value is placed straight into the SQL text.
            strWhere =string.Format( @" and ParId = '{0}' ",pareId.Replace("'", "''"));
            if (!keyword.IsNullOrEmpty())
            {
                // A keyword replaces the parent filter instead of adding to it, so a name search
                // covers every level.
                strWhere =string.Format( @" and fullname like '%{0}%'",keyword.Replace("'", "''"));
            }
            string strSql = string.Format(@"select typeid as PtypeID,ParId as ParID,sonnum as Soncount,fullname as PFullName,usercode as PUserCode from ptype a 
                where not exists(select erpproductid from RaldalinProductSelect where a.typeid = erpProductId and shopId = {0}) {1} ", shopId, strWhere);

            int total;
            int pageCount;
            db.PageSize = pageSize;
            db.AddSelect("(" + strSql + ")y", "y.PtypeID");
            var datatable = db.GetResultToTable(pageIndex, out total, out pageCount);

            return new QueryListResult<PtypeInfo>
            {
                count = total,
                list = datatable.ToEntitiyList<PtypeInfo>(),
               pagecount = pageCount,
               pageindex = pageIndex,
               pagesize = pageSize
            };
            
        }

        /// <summary>
        /// ReasonType is scanned for the digits 1, 2, 3, 4, 6, 7 and 8. Each digit it contains adds
        /// one query branch, and the branches are joined with UNION ALL. For example, "13" returns
        /// pending additions together with orphaned relations. The name and code filters then apply
        /// to the combined rows.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db,RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // Leaves out products whose usercode is shared with another undeleted leaf product.
            // Those cases are reported by branch 4.
            string IsNotExistsOneNode = @" and not EXISTS (select usercode as num from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.usercode=p.usercode  and p1.rec!=p.rec) ";
            string SelectLeft2 = string.Format(@"and exists(
                                 select ID from qctproductSelect where (erpProductId = p.typeid or erpProductId = LEFT(p.ParId, len(erpProductId)) ) and shopId ={0}
                                )", raldalinConfig.shopID);
            string strWhere2 = "";
            // Branch 1 lists pending additions, using the same rules as GetAddProduct plus the
            // unique-code and selection filters.
            if (ReasonType.IndexOf('1') > -1)
            {
                strWhere2 = string.Format(@"
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={1} and qpf.state=1
                            where p.deleted=0  and p.StopBuy=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          {2}
                          {3}", raldalinConfig.shopID, raldalinConfig.shopID, IsNotExistsOneNode, SelectLeft2);
            }
            if (ReasonType.IndexOf('2') > -1)
            {
                // UNION ALL is added only when an earlier branch already wrote text, so the SQL
                // never starts with a union.
                if (!string.IsNullOrEmpty(strWhere2))
                {
                    strWhere2 += @" union ALL ";
                }
                // Branch 2 lists linked products whose code, name or barcode no longer match the
                // stored relation. A null stored barcode compares as empty. Rows that already have
                // a state-2 failure are left out.
                strWhere2 += string.Format(@"
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join PType_Price d on d.ptypeid=p.typeId 
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={1} and qpf.state=2
                             where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.EntryCode!=isnull(qp.barCode,'')
                            ) 
                        {2}",raldalinConfig.shopID,raldalinConfig.shopID,IsNotExistsOneNode);
            }
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(strWhere2))
                {
                    strWhere2 += @" union ALL ";
                }
                // Branch 3 lists relations of this shop whose ERP record no longer exists, meaning
                // the left join finds no ptype rec. Rows with a state-3 failure are left out.
                strWhere2 +=string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID = p.rec and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={1}
                and qpf.state = 3
                where p.rec is NULL and qpf.ErpProductID is null and qp.shopID ={2}
                ", raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(strWhere2))
                {
                    strWhere2 += @" union ALL ";
                }
                // Branch 4 groups selected leaf products by usercode and keeps codes that occur
                // more than once. The id and name come from an arbitrary matching row chosen by
                // top 1.
                strWhere2 += @" select (select top 1 p1.rec from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 
                            " + SelectLeft2 + @"
                            GROUP BY p.UserCode HAVING count(1)>1
                        ";
            }
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(strWhere2))
                {
                    strWhere2 += @" union ALL ";
                }
                // Branches 6, 7 and 8 return recorded failures of state 1, 2 and 3, together with
                // their stored message. Branch 8 reads its code and name from the relation table
                // because the ERP row may no longer exist.
                strWhere2 += string.Format(@"  select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(strWhere2))
                {
                    strWhere2 += @" union ALL ";
                }
                strWhere2 += string.Format(@"   select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ", raldalinConfig.shopID);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(strWhere2))
                {
                    strWhere2 += @" union ALL ";
                }
                strWhere2 += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3
                ", raldalinConfig.shopID, raldalinConfig.shopID);
            }
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            int totalCount = 0;
            int pageCount = 0;
            // If no known digit was found, no query runs and the method returns an empty list with
            // zero counts.
            if (!string.IsNullOrWhiteSpace(strWhere2))
            {
                strWhere2 = "(" + strWhere2 + ")y";
                db.PageSize = pageSize;
                db.AddSelect(strWhere2, "y.ErpProductID");
                // These like-filters refer to y columns, so they apply to the union as a whole
                // after AddSelect has been set.
                if (!string.IsNullOrEmpty(ErpProductNo))
                {
                    db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
                }
                if (!string.IsNullOrEmpty(ErpProductName))
                {
                    db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
                }

                list = db.GetResultToTable(pageCurrent, out totalCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
            }

            return new QueryListResult<RaldalinProductRelations>
            {
                list = list,
                pagecount = pageCount,
                count = totalCount,
                pageindex = pageCurrent,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// Copies the listed ptype rows into RaldalinProductSelect for the shop and returns the
        /// ExecSQL result.
        /// </summary>
        public override bool AddRaldalinSyncProduct(IDataBase db,int shopId, string pIds)
        {
            // Commas are placed around both the typeid and the list so only whole ids match. With
            // the list "001,0012", typeid 001 is found as ",001," but typeid 00 is not found,
            // because ",00," does not occur.
            string sql = "insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId) " +
                " select typeid, usercode, fullname,{0} from ptype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0";
            // A null list becomes empty, so the insert matches no rows.
            sql = string.Format(sql, shopId, (pIds ?? "").Replace("'", "''"));
            return db.ExecSQL(sql);
        }
    }
}
