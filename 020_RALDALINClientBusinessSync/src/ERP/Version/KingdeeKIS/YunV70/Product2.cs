/*
 * Builds and runs SQL Server queries that join the ERP item table t_Item, filtered to one item
 * class, with the sync tables in raldalin_sys_data. These queries decide which categories and
 * items of a shop take part in the sync. AddRaldalinSyncProduct writes chosen item numbers into
 * RaldalinProductSelect, and GetPtypeList lists class items not yet written there, one level at a
 * time. GetAddProduct pages through items still to be added. GetProductCanNot pages through items
 * that are new, changed, removed, duplicated by number or logged as failed, each with a numeric
 * reason code. Every paged method builds a SQL string, sets db.PageSize, passes the query to
 * db.AddSelect as derived table y, then reads one page plus totals from GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
    public class Product2 : IProduct2
    {
        //FItemClassID
        public const byte PtypeItemClassID = 4;

        /// <summary>
        /// Maps the config's price-type numbers to t_ICItem column names by building a new
        /// KingdeeK3.V141.Product2 on each read. GetAddProduct indexes it directly, so a price type
        /// missing from the map throws KeyNotFoundException before any SQL runs.
        /// </summary>
        public virtual Dictionary<int, string> PriceTypeTest
        {
            get
            {
                return new KingdeeK3.V141.Product2().PriceTypeTest;
            }
        }

        /// <summary>
        /// 将某类商品添加进目标商品分销商品中
        /// </summary>
        /// <param name="pIds">商品类别的外部Id以逗号分开的字符串</param>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            //增加商品分销商品
            String sql = string.Format(@"insert into {0}RaldalinProductSelect 
                                (erpProductId, erpProductNo, ErpProductName, shopId)
                                select FNumber, FNumber, FName,{1} 
                                from t_Item 
                                where FItemClassID={2} and CHARINDEX(',' + FNumber + ',', ',' + '{3}' + ',') > 0"
                , "raldalin_sys_data..", shopId, PtypeItemClassID, (pIds ?? "").Replace("'", "''"));

            // The WHERE pads both the item number and the list with commas so only whole entries
            // match. For example, pIds "01,02" becomes ",01,02,", which contains ",01," but not
            // ",0,". A null pIds is treated as empty, and single quotes are doubled before the
            // list is spliced in. The return value is whatever ExecSQL reports for the insert.
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// <para>获取未拉取商品,没有拉取的分销品牌下的商品</para>
        /// <para>新增拉取</para>
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {

            Product product = new Product();
            product.CurrentShopId = raldalinConfig.shopID;

            // Filters appended to the main query. The NOT EXISTS drops an item when another active
            // detail item of the class shares its FNumber. The EXISTS keeps an item only when
            // qctproductSelect for this shop holds its FNumber or a prefix of it. For example, an
            // entry "01.02" admits "01.02.003", because LEFT('01.02.003', 5) is '01.02'.
            string syncSQL1 = string.Format(@" and not EXISTS( select 1 from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )
                                 and exists(
                                 select ID from {1}qctproductSelect where ( erpProductId=p.FNumber or erpProductId=LEFT(p.FNumber,len(erpProductId)) ) and shopId={2}
                                )",
                                            PtypeItemClassID, "raldalin_sys_data..", raldalinConfig.shopID);

            // Selects active detail items of the class that have no relation row for this shop and
            // no add-failure (state 1) record; the two left joins tested for NULL act as
            // anti-joins. Price columns come from PriceTypeTest, the big-unit columns are fixed
            // placeholders, and Reason is '1', the same code the add branch of GetProductCanNot
            // uses.
            string sql = string.Format(@"select 
                p.FItemID as ErpProductID,
                p.FNumber as ErpProductNo,
                p.FName as ErpProductName,
                t.FModel as package,
                t.FBarCode as barCode,
                t.{0} as CostPrice,
                t.{1} as mktPrice,
                t.{2} as Price,   
                (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=t.FUnitID) as Unit,
                '' as bigunit1,
                0 as UnitRate1,
                '' as bigunit2,
                0 as UnitRate2,
                '1' as Reason
                from t_Item p 
                left join t_ICItem t on p.FItemID=t.FItemID
                LEFT JOIN {3}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={4}
                left join {5}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={6} and qpf.state=1
                where p.FItemClassID={7} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                {8}", PriceTypeTest[raldalinConfig.CostPriceType],
                 PriceTypeTest[raldalinConfig.MktPriceType],
                 PriceTypeTest[raldalinConfig.PriceType], "raldalin_sys_data..", raldalinConfig.shopID, "raldalin_sys_data..", raldalinConfig.shopID, PtypeItemClassID,
                 syncSQL1);

            int totalCount = 0;
            int totalPageCount = 0;

            db.PageSize = pageSize;
            // Wrapping the query as derived table y lets the paging layer refer to its aliased
            // columns; y.ErpProductID is passed along with it.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");

            // Fetches the page given by pageIndex and returns the overall row and page counts
            // through the out parameters.
            DataTable dt = db.GetResultToTable(pageIndex, out totalCount, out totalPageCount);

            return new QueryListResult<RaldalinProductRelations>
            {
                list = dt.ToEntitiyList<RaldalinProductRelations>(),
                count = totalCount,
                pagecount = totalPageCount,
                pageindex = pageIndex,
                pagesize = pageSize,
            };

        }

        /// <summary>
        /// <para>不能拉取的商品</para>
        /// <para>原因:商品编号重复,编号没有修改..... </para>
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // Uniqueness filter only. The add and modify branches exclude items whose FNumber is
            // shared with another active detail item, and the reason-4 branch reports those
            // numbers instead.
            string syncSQL1 = string.Format(@" and not EXISTS( select FNumber as num from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )",
                                            PtypeItemClassID);

            // Scope filter: keeps items whose number, or a prefix of it, appears in
            // qctproductSelect for the shop. It is applied to the add and duplicate branches, not
            // to the modify branch.
            string syncSQL2 = string.Format(@"and exists(
                                 select ID from {0}qctproductSelect where (erpProductId = p.FNumber or erpProductId = LEFT(p.FNumber, len(erpProductId)) ) and shopId = {1}
                                )", "raldalin_sys_data..", raldalinConfig.shopID);

            #region 拼写SQL

            // Seven branches, tagged with Reason 1–4 and 6–8, are unioned into derived table y.
            // The placeholders {0}–{30} are positional, so adding one means renumbering every
            // later index and the argument list. Branches 1–3 skip items that already have a
            // failure record of the matching state, so those items show up under 6–8 instead. In
            // branch 2, a missing barcode row yields NULL and never counts as a change. Because
            // FDeleted=0 is required there, the stop test fires only when the stored IsStop is
            // non-zero.
            string sql = string.Format(@"
                            (--新增
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,1 as Reason,'新增' as message
                            from t_Item p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={3} and qpf.state=1
                            
                            where p.FItemClassID={4} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {5}
                            {6}

                            union ALL--修改
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,2 as Reason,'修改' as message
                            from t_Item p LEFT JOIN {7}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={8}
                            left join {9}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={10} and qpf.state=2
                            
                            where p.FItemClassID={11} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.FNumber!=qp.ErpProductNo or p.FName!=qp.ErpProductName 
                            or (SELECT top 1 FBarCode FROM t_Barcode where FTypeId={12} and FItemID=p.FItemID)!=isnull(qp.barCode,'')
                            OR  p.FDeleted!=ISNULL(qp.IsStop,0))
                            {13}

                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from {14}RaldalinProductRelations qp LEFT JOIN t_Item p on qp.ErpProductID=p.FItemID and qp.shopID={15}
                            left join {16}RaldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={17} and qpf.state=3
                            where (p.FItemID is NULL or p.FDeleted=1) and qpf.ErpProductID is null and qp.shopID={18}
                            UNION all--编号重复
                            select (select top 1 p1.FItemID from t_Item p1 where p1.FItemClassID={19} and p1.FNumber=p.FNumber) as ErpProductID,
                            p.FNumber as ErpProductNo,
                            (select top 1 p1.FName from t_Item p1 where p1.FItemClassID={20} and p1.FNumber=p.FNumber) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from t_Item p 
                            where p.FItemClassID={21} and p.FDeleted=0 and p.FDetail=1 
                            {22}
                            GROUP BY p.FNumber HAVING count(1)>1
                           
                            union all --新增失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,6 as Reason ,qpf.message 
                            from {23}RaldalinProductFail qpf
                            LEFT JOIN t_Item p on p.FItemID=qpf.ErpProductID 
                            where qpf.ShopID={24} and qpf.state=1

                            union all --修改失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,7 as Reason ,qpf.message 
                            from {25}RaldalinProductFail qpf
                            LEFT JOIN t_Item p on p.FItemID=qpf.ErpProductID 
                            where qpf.ShopID={26} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from {27}RaldalinProductFail qpf
                            LEFT JOIN {28}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={29}
                            where qpf.ShopID={30} and qpf.state=3) y",
                                    "raldalin_sys_data..", raldalinConfig.shopID, "raldalin_sys_data..", raldalinConfig.shopID, PtypeItemClassID, syncSQL1, syncSQL2,
                                    "raldalin_sys_data..", raldalinConfig.shopID, "raldalin_sys_data..", raldalinConfig.shopID, PtypeItemClassID, PtypeItemClassID,
                                    syncSQL1, "raldalin_sys_data..", raldalinConfig.shopID, "raldalin_sys_data..", raldalinConfig.shopID, raldalinConfig.shopID, PtypeItemClassID,
                                    PtypeItemClassID, PtypeItemClassID, syncSQL2, "raldalin_sys_data..", raldalinConfig.shopID, "raldalin_sys_data..", raldalinConfig.shopID,
                                    "raldalin_sys_data..", "raldalin_sys_data..", raldalinConfig.shopID, raldalinConfig.shopID);

            #endregion 拼写SQL

            List<RaldalinProductRelations> lst = new List<RaldalinProductRelations>();



            int totalCount = 0;
            int totalPageCount = 0;
            db.PageSize = pageSize;
            // Filters applied to y after the union: ReasonType limits the reason codes, and the
            // number and name inputs become LIKE conditions.
            db.AddSelect(sql, "y.ErpProductID");
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);

            // Reads the requested page and maps its rows onto RaldalinProductRelations; for
            // failure rows the stored message comes from RaldalinProductFail.
            lst = db.GetResultToTable(pageCurrent, out totalCount, out totalPageCount).ToEntitiyList<RaldalinProductRelations>();




            return new QueryListResult<RaldalinProductRelations>
            {
                list = lst,
                pagecount = totalPageCount,
                count = totalCount,
                pageindex = pageCurrent,
                pagesize = pageSize
            };

        }

        /// <summary>
        /// 未摆品牌列表
        /// </summary>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            string whereString = "";

            // A blank pareId lists top-level entries (FParentID 0). Otherwise the query lists the
            // children of the class item whose FNumber equals pareId. If no item has that number,
            // the subquery yields NULL and no rows match.
            if (string.IsNullOrWhiteSpace(pareId))
            {
                whereString += " and a.FParentID=0";
            }
            else
            {
                whereString += string.Format(" and FParentId = (select top 1 FItemID from t_Item where FItemClassID={0} and FNumber='{1}' )", PtypeItemClassID, pareId.Replace("'", "''"));
            }

            // Quotes in keyword are doubled, but % and _ in it keep their LIKE wildcard meaning.
            if (!keyword.IsNullOrEmpty())
            {
                whereString += " and FName like '%" + keyword.Replace("'", "''") + "%'";
            }

            // Lists non-deleted class items, detail or not, whose FNumber is not yet in
            // RaldalinProductSelect for the shop. ParID is the parent's number and Soncount counts
            // direct children, so passing a returned PtypeID back as pareId lists the next level
            // down.
            string sql = string.Format(@"select 
                                    FNumber as PtypeID,
                                    (select FNumber from t_Item where FItemClassID={0} and FItemID=a.FParentID) as ParID,
                                    (select count(0) from t_Item where FItemClassID={1} and FParentID=a.FItemID) as Soncount,
                                    FName as PFullName,
                                    FNumber as PUserCode 
                                from t_Item a 
                                where FItemClassID={2} and FDeleted=0 and not exists(select erpproductid from {3}RaldalinProductSelect where a.FNumber = erpProductId and shopId = {4}) 
                                {5} ", PtypeItemClassID, PtypeItemClassID, PtypeItemClassID,
                                             "raldalin_sys_data..", shopId, whereString);



            int totalCount = 0;
            int totalPageCount = 0;

            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");

            // As in GetAddProduct, the query is paged as derived table y and the totals come back
            // through the out parameters.
            DataTable dt = db.GetResultToTable(pageIndex, out totalCount, out totalPageCount);


            return new QueryListResult<PtypeInfo>
            {
                list = dt.ToEntitiyList<PtypeInfo>(),
                count = totalCount,
                pagesize = pageSize,
                pagecount = totalPageCount,
                pageindex = pageIndex
            };
        }
    }
}
