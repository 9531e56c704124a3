/*
 * Builds the product queries for this ERP version: choosing ptype rows for sync, listing products
 * that still need syncing, and listing why products cannot be synced. AddRaldalinSyncProduct
 * stores chosen ids in RaldalinProductSelect. GetPtypeList pages through the products under one
 * parent that are not chosen yet. GetAddProduct and GetProductCanNot limit results to products
 * inside a chosen category through the qctproductSelect prefix test. GetProductCanNot joins one
 * SELECT per requested reason code with UNION ALL, wraps the result as derived table y, and adds
 * text filters and paging on the shared IDataBase before it runs.
 */
using System;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{
    public class Product2 : IProduct2
    {

        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // The same comma-wrapped CHARINDEX test as the customer version: a typeid matches only
            // as a whole entry of the comma list. Quotes are doubled to keep the list inside the
            // literal. Ids already present in RaldalinProductSelect are not checked here, and
            // GetPtypeList hides ids that were already chosen.
            var sql = string.Format(@"insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId)  
                               select typeid, usercode, fullname,{0} from ptype where CHARINDEX(',' + typeid + ',', ',' + '{1}' + ',') > 0", shopId, (pIds ?? "").Replace("'", "''"));

            return db.ExecSQL(sql);
        }
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // Leaves out any product whose usercode is shared with another active leaf product,
            // and requires the product or one of its ancestors (prefix of ParId) to be chosen for
            // the shop; the helper adds this text to its own query.
            string term = string.Format(@" and not EXISTS( select usercode as num from ptype p1 where p1.deleted=0 and p1.sonnum=0 and p1.stop=0 and p1.usercode=p.usercode and p1.rec!=p.rec )
                                 and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.typeid or erpProductId=LEFT(p.ParId,len(erpProductId)) ) and shopId={0}
                                )", raldalinConfig.shopID);
            var helper = new ProductFZHelper();
            return helper.GetAddProductFzCS(db, raldalinConfig, pageIndex, pageSize, term);
        }

        /// <summary>
        /// ReasonType is a string of digit codes, and each digit found adds one branch, e.g. "13"
        /// returns reason 1 and reason 3 rows. Characters other than 1, 2, 3, 4, 6, 7 and 8 add
        /// nothing, and a null ReasonType throws at the first IndexOf.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        { 
            var shopId = raldalinConfig.shopID;
            var priceTypeTest = new Product() { CurrentShopId = shopId }.PriceTypeTest;
            var existTerm = string.Format(@" and exists(
                                 select ID from qctproductSelect where (erpProductId = p.typeid or erpProductId = LEFT(p.ParId, len(erpProductId)) ) and shopId = {0}
                                )", raldalinConfig.shopID);
            // Leaves out products whose usercode or full name is shared by another active leaf
            // product, so that reasons 1 and 2 list only products with a unique code and name.
            var codeTerm = @" and NOT EXISTS(
                select usercode from ptype  where deleted = 0 and sonnum = 0 and stop=0 and p.rec<> rec and usercode = p.usercode 
                )
                and NOT EXISTS(
                    select usercode from ptype  where deleted = 0 and sonnum = 0 and stop=0 and p.rec<> rec
                    and p.FullName = FullName 
                )
                ";

            var query = "";
            // Reason 1: active leaf products with no relation for this shop and no state-1
            // failure, restricted to chosen categories.
            if (ReasonType.IndexOf('1') > -1)
            {
                query += string.Format(@"
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,p.UpdateTag as ProductUpdateTime,'新增' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={1} and qpf.state=1
                            where p.deleted=0 and p.sonnum=0 and p.stop=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {2}
                            {3}", shopId, shopId, codeTerm, existTerm);
            }
            // Reason 2: products that already have a relation but whose UpdateTag differs from the
            // stored ProductUpdateTime, with no state-2 failure; the category filter is not
            // applied here.
            if (ReasonType.IndexOf('2') > -1)
            {
                // Each later branch prepends UNION ALL only when an earlier branch added text, so
                // the combined query never begins with UNION.
                if (!string.IsNullOrEmpty(query))
                    query += " union ALL ";
                query += string.Format(@"
                           select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,p.UpdateTag as ProductUpdateTime,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={1} and qpf.state=2
                            where p.deleted=0 and p.sonnum=0 and p.stop=0 and qp.ErpProductID is not NULL and qpf.ErpProductID is null
                            and p.UpdateTag!=qp.ProductUpdateTime
                           {2}", shopId, shopId, codeTerm);
            }
            // Reason 3: relations for this shop whose ptype row is marked deleted and that have no
            // state-3 failure.
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(query))
                    query += " union ALL ";
                query += string.Format(@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,p.UpdateTag as ProductUpdateTime,'删除' as message
                            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={0} and p.deleted=1
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={1} and qpf.state=3
                            where p.rec is not NULL and qpf.ErpProductID is null and qp.shopID={2}", shopId, shopId, shopId);
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(query))
                    query += " union ALL ";
                // Reason 4: codes used by more than one active leaf product, one row per
                // duplicated code, with id, name and tag taken from the first ptype row that the
                // TOP 1 subqueries return.
                query += @"
                            select (select top 1 p1.rec from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,4 as Reason,
                            (select top 1 p1.UpdateTag from ptype p1 where p1.UserCode=p.UserCode) as ProductUpdateTime,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 and p.stop=0
                            " + existTerm + @" 
                            GROUP BY p.UserCode HAVING count(1)>1
                              ";
            }

            // Reasons 6, 7 and 8 list stored failures of state 1, 2 and 3 together with their
            // saved message; reason 8 reads its names from the relation because the product may be
            // gone.
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(query))
                    query += " union ALL ";
                query += string.Format(
                            @"
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason,p.UpdateTag as ProductUpdateTime,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1 ", shopId);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(query))
                    query += " union ALL ";
                query += string.Format(
                            @"
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason,p.UpdateTag as ProductUpdateTime,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                            ", shopId);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(query))
                    query += " union ALL ";
                query += string.Format(@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason,'' as ProductUpdateTime ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3", shopId, shopId);
            }
            // Wrapping as derived table y lets the text filters and paging refer to the unified
            // column names of every branch.
            query = "(" + query + ")y";

            db.AddSelect(query, "y.ErpProductID");
            // The product number and name filters go through AddWhereByTextBox with Like against
            // y's columns.
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);

            db.PageSize = pageSize;
            // The out variables are named crosswise and then assigned crosswise again, so count
            // and pagecount end up holding the same outputs as in the other methods.
            int count, pageCount; var lists = db.GetResultToTable(pageCurrent, out pageCount, out count).ToEntitiyList<RaldalinProductRelations>();
            return new QueryListResult<RaldalinProductRelations>() { list = lists, pagecount = count, count = pageCount, pageindex = pageCurrent, pagesize = pageSize };
        }

        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            // An empty parent id falls back to "00000", as in the customer list.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "00000";
            }
            var term = " and ParId=@pareId and p.deleted=0 and p.stop=0 ";
            db.AddInParam("pareId", pareId);

            if (!keyword.IsNullOrEmpty())
            {
                // Here the '%' wildcards are added to the parameter value in C# rather than in
                // SQL, which gives the same contains-match.
                term += " and fullname like @keyword";
                db.AddInParam("keyword", "%" + keyword + "%");
            }
            // Lists undeleted, unstopped products under the parent, including category rows
            // (sonnum is returned as Soncount), and leaves out those already chosen for the shop.
            string sql = string.Format(@"select 
                                typeid as PtypeID,
                                ParId as ParID,
                                sonnum as Soncount,
                                fullname as PFullName,
                                usercode as PUserCode 
                            from ptype p 
                            where not exists(select erpproductid from RaldalinProductSelect where p.typeid = erpProductId and shopId={0}) 
                            {1} ", shopId, term);

            int count = 0;
            int pagecount = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            DataTable t = db.GetResultToTable(pageIndex, out count, out pagecount);
            return new QueryListResult<PtypeInfo>() { list = t.ToEntitiyList<PtypeInfo>(), count = count, pagecount = pagecount, pageindex = pageIndex, pagesize = pageSize };
        }

    }
}
