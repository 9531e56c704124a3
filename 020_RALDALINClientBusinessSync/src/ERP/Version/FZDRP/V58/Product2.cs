/*
 * Lists, selects and diagnoses ERP goods for syncing with a shop, reading the Goods table and the
 * Raldalin selection, relation and failure tables through an IDataBase query builder. GetPtypeList
 * pages active leaf goods that are not yet selected for the shop. AddRaldalinSyncProduct copies
 * the chosen goods into RaldalinProductSelect, so they drop out of that list. GetAddProduct builds
 * an extra SQL filter and hands paging to ProductFZDRPHelper. GetProductCanNot joins one sub-query
 * per requested reason code with UNION ALL, then pages the result and inverts each row's stop
 * flag. Each method loads parameters and a select into the passed db before asking it for results.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Product2 : FZ.FZNET10.Product2
    {



        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId"></param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            
            // Only goods with SonNum 0 and Stt 1 are offered, so ParID and Soncount below are
            // constant 0 and the list is flat.
            string where = " and SonNum=0 and p.Stt=1";
            if (!keyword.IsNullOrEmpty())
            {
                where = where + " and GoodsName like @keyword";
                // The wildcards are added to the bound value rather than the SQL text, so a
                // keyword of "tea" matches any name containing tea.
                db.AddInParam("keyword", "%" + keyword.ToString() + "%");
            }
            // Goods already in RaldalinProductSelect for this shop are left out, so a product
            // listed here disappears once AddRaldalinSyncProduct has stored it.
            string sel = string.Format(@"select 
                                GoodsId as PtypeID,
                                0 as ParID,
                                0 as Soncount,
                                GoodsName as PFullName,
                                GoodsCode as PUserCode 
                            from Goods p 
                            where not exists(select erpproductid from RaldalinProductSelect where p.GoodsId = erpProductId and shopId={0}) 
                            {1} ", shopId, where);
           
            int pageCount = 0, count = 0;


            db.PageSize = pageSize;


            // The query is wrapped as derived table y so the db can page it ordered by y.PtypeID;
            // the keyword parameter added above must already be on the db when the result is
            // fetched.
            db.AddSelect("(" + sel + ")y", "y.PtypeID");
            // GetResultToTable returns one page and reports the total row count and page count
            // through the out arguments, which are copied into the result.
            DataTable dt = db.GetResultToTable(pageIndex, out count, out pageCount);

            return new QueryListResult<PtypeInfo>()
            {
                pagesize = pageSize,
                pageindex = pageIndex,
                count = count,
                pagecount = pageCount,
                list = dt.ToEntitiyList<PtypeInfo>()
            };
        }
        

        /// <summary>
        /// 批量添加商品到同步列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="pIds"></param>
        /// <returns></returns>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // Empty entries are dropped, so "12,,15," gives two ids; each id is trimmed before
            // binding.
            var ids = (pIds ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var paramNames = new List<string>();
            for (int i = 0; i < ids.Length; i++)
            {
                // Each id gets its own numbered parameter, e.g. "12, 15" binds pId0="12" and
                // pId1="15" and produces in (@pId0,@pId1).
                string name = "pId" + i;
                db.AddInParam(name, ids[i].Trim());
                paramNames.Add("@" + name);
            }
            // Code and name are copied from Goods rather than taken from the caller, and ids with
            // no Goods row insert nothing; an id repeated in pIds still matches its Goods row only
            // once.
            string sql = string.Format(@"insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId)  
                               select GoodsId, GoodsCode, GoodsName,{0} from Goods where GoodsId in ({1})", shopId, string.Join(",", paramNames.ToArray()));
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取可新增的商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // The first condition drops goods whose code is shared by another active leaf product;
            // the second keeps only goods listed in qctproductSelect for this shop.
            var notSonSql = string.Format(@" and not EXISTS( select GoodsCode as num from Goods p1 where p1.SonNum=0 and p1.Stt=1 and p1.GoodsCode=p.GoodsCode and p1.GoodsId!=p.GoodsId )
                                 and exists(
                                 select ID from qctproductSelect where erpProductId=p.GoodsId and shopId={0}
                                )", raldalinConfig.shopID);


            // Paging and the rest of the query are left to the helper, which receives this filter
            // as SQL text.
            return new ProductFZDRPHelper().GetAddProduct(db, raldalinConfig, pageIndex, pageSize, notSonSql);
        }

        /// <summary>
        /// 获取不能同步商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            var shopId = raldalinConfig.shopID;
            var priceTypeTest = new Product() { CurrentShopId = shopId }.PriceTypeTest;
            // This selection filter is appended only to the reason 1 and reason 4 branches; the
            // other branches are not limited by it.
            var where = string.Format(@" and exists(
                                 select ID from qctproductSelect where erpProductId = p.GoodsId and shopId = {0}
                                )", raldalinConfig.shopID);
            // Excludes a product when another active leaf product has the same code or the same
            // name, so such goods are not reported as new or changed.
            var notsonsql = @" and NOT EXISTS(
                select GoodsCode from Goods  where p.SonNum = 0 and p.Stt=1 and p.GoodsId<> GoodsId and GoodsCode = p.GoodsCode 
                )
                and NOT EXISTS(
                    select GoodsCode from Goods  where p.SonNum = 0 and p.Stt=1 and p.GoodsId<> GoodsId
                    and p.GoodsName = GoodsName 
                )
                ";
          


            // Each requested reason adds one sub-query with the same six columns, joined by UNION
            // ALL; the literal Reason column marks which branch produced a row.
            var union = "";
            // The single-character tests also fire on the digits of 10 and 11, so ReasonType "10"
            // builds both the reason 1 and the reason 10 branches.
            if (ReasonType.IndexOf('1') > -1)//新增
            {
                // New: an active leaf product with no relation row for the shop and no open
                // state-1 failure.
                union += string.Format(@"
                            select p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo,p.GoodsName as ErpProductName,p.Stt as IsStop,1 as Reason,'新增' as message
                            from Goods p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsId and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsId and qpf.shopID={1} and qpf.state=1
                            where p.SonNum=0 and p.Stt=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {2}
                            {3}", shopId,shopId ,notsonsql,where);
            }
            //基础商品资料修改
            if (ReasonType.IndexOf('2') > -1)//修改
            {
                if (!String.IsNullOrEmpty(union))
                {
                    union += " union ALL ";
                }
                // Changed: the product already has a relation, but its UpdateTag differs from the
                // ProductUpdateTime stored there, and there is no open state-2 failure.
                union += string.Format(@"
                           select p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo,p.GoodsName as ErpProductName,p.Stt as IsStop,2 as Reason,'修改' as message
                            from Goods p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsId and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsId and qpf.shopID={1} and qpf.state=2
                            where p.SonNum=0 and p.Stt=1 and qp.ErpProductID is not NULL and qpf.ErpProductID is null
                            and qpf.ErpProductID is null 
                            and p.UpdateTag!=qp.ProductUpdateTime
                           {2}",  shopId, shopId, notsonsql);
            }
            if (ReasonType.IndexOf('3') > -1)//不用同步
            {
                if (!String.IsNullOrEmpty(union))
                {
                    union += " union ALL ";
                }
                // Deleted: the relation row remains but the LEFT JOIN finds no Goods row, so
                // IsStop comes back null for these rows.
                union += string.Format(@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,p.Stt as IsStop,3 as Reason,'删除' as message
                            from RaldalinProductRelations qp 
                            LEFT JOIN Goods p on qp.ErpProductID=p.GoodsId
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
                            where p.GoodsId is NULL and qpf.ErpProductID is null and qp.shopID={1}", shopId, shopId);
            }
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!String.IsNullOrEmpty(union))
                {
                    union += " union ALL ";
                }
                // Duplicate codes are grouped, so one row per code is returned, with the id and
                // name of an arbitrary member picked by top 1.
                union += $@"
                            select (select top 1 p1.GoodsId from Goods p1 where p1.GoodsCode=p.GoodsCode) as ErpProductID,
                            p.GoodsCode as ErpProductNo,
                            (select top 1 p1.GoodsName from Goods p1 where p1.GoodsCode=p.GoodsCode) as ErpProductName,
                            0 as IsStop,
                            4 as Reason,'编号重复' as message
                             from Goods p 
                            where p.SonNum=0 and p.Stt=1
                            {where} 
                            GROUP BY p.GoodsCode HAVING count(1)>1
                              ";
            }
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!String.IsNullOrEmpty(union))
                {
                    union += " union ALL ";
                }
                // Reasons 6, 7 and 8 list the stored failures of states 1, 2 and 3 with their
                // saved message instead of a fixed text.
                union += string.Format(@"
                            select p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo, p.GoodsName as ErpProductName,p.Stt as IsStop,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Goods p on p.GoodsId=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1 ", shopId);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!String.IsNullOrEmpty(union))
                {
                    union += " union ALL ";
                }
                union += string.Format(@"
                            select p.GoodsId as ErpProductID,p.GoodsCode as ErpProductNo, p.GoodsName as ErpProductName,p.Stt as IsStop,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Goods p on p.GoodsId=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                            ", shopId);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!String.IsNullOrEmpty(union))
                {
                    union += " union ALL ";
                }
                union += string.Format(@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,qp.IsStop,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3", shopId, shopId);
            }

            if (ReasonType.Contains("10"))
            {
                if (!String.IsNullOrEmpty(union))
                {
                    union += " union ALL ";
                }
                // Status: a relation IsStop of 0 expects Stt 1 and any other value expects Stt 0;
                // e.g. IsStop 0 with Stt 0 gives 0<>1 and the row is listed, while a missing Goods
                // row gives a null Stt and is not listed.
                union += string.Format(@"
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,p.Stt as IsStop,10 as Reason,'状态' as message
                            from RaldalinProductRelations qp 
                            LEFT JOIN Goods p on qp.ErpProductID=p.GoodsId
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=10
                            where  qpf.ErpProductID is null  and p.Stt<>(case qp.IsStop when 0  then 1 else 0 end) and qp.shopID={1}", shopId, shopId);

            }

            if (ReasonType.Contains("11"))
            {
                if (!String.IsNullOrEmpty(union))
                {
                    union += " union ALL ";
                }
                // Lists stored failures of state 10, the state the reason 10 branch checks before
                // reporting a product.
                union += string.Format(@"select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,qp.IsStop,11 as Reason ,qpf.message 
                                from RaldalinProductFail qpf
                                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                                where qpf.ShopID={1} and qpf.state=10", shopId, shopId);
            }

            // The whole union becomes derived table y, so the reason, code and name filters below
            // apply to every branch alike.
            union = "(" + union + ")y";
            db.AddSelect(union, "y.ErpProductID");

            // Rows are filtered on the Reason column, which is set inside each branch.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            db.PageSize = pageSize;
            int pageCount, count;
            // Only the requested page is read; count and pageCount cover all matching rows.
            var sel = db.GetResultToTable(pageCurrent, out count, out pageCount);
            List<RaldalinProductRelations> list = sel.ToEntitiyList<RaldalinProductRelations>();
            foreach (var item in list)
            {
                // Flips the ERP active flag into a stop flag: 1 becomes 0 and any other value
                // becomes 1, so reason 4's literal 0 also ends up as 1.
                item.IsStop = item.IsStop == 1 ? 0 : 1;
            }
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = list,
                pagecount = pageCount,
                count = count,
                pageindex = pageCurrent,
                pagesize = pageSize
            };
        }

       

    }
}
