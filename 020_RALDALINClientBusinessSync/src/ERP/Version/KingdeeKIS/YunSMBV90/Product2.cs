/*
 * Lists ERP products that can be added to a shop, and ERP products that cannot be added, updated
 * or deleted. Both methods build SQL over the Kingdee item tables, joined to the relation and
 * failure tables in raldalin_sys_data, then page the result through the IDataBase query builder.
 * Both methods keep only products whose number matches a shop selection rule in qctproductSelect.
 * They also drop any number shared by another non-deleted item. Price columns are chosen through
 * PriceTypeTest, which maps configured price-type codes to T_ItemPrice column names.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70.Product2
    {
        /// <summary>
        /// Each read builds a new Product and returns its map. CostPriceType, MktPriceType and
        /// PriceType must all be keys in that map, or the indexer throws before any SQL runs.
        /// </summary>
        public override Dictionary<int, string> PriceTypeTest
        {
            get
            {
                return new Product().PriceTypeTest;
            }
        }
        /// <summary>
        /// 根据Qct商品规则获取可以新增进Qct的商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            new Product().CurrentShopId = raldalinConfig.shopID;
            // The trailing ".." addresses the default schema of raldalin_sys_data. The string is
            // prepended directly to each shop-side table name.
            string RaldalinDataBaseName = "raldalin_sys_data..";

            // The first clause drops a product when another non-deleted item shares its FNumber.
            // The second requires a selection rule equal to the number or to its prefix. For
            // example, a rule "01" matches "01.002" because LEFT('01.002', 2) is '01'. shopID is
            // formatted into the text, not passed as a parameter.
            string sqlfilter = string.Format(
                                 @" and not EXISTS( select 1 from t_ICItem p1 where p1.FDeleted=0 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )
                                 and exists(
                                 select ID from {0}qctproductSelect where ( erpProductId=p.FNumber or erpProductId=LEFT(p.FNumber,len(erpProductId)) ) and shopId={1}
                                )", RaldalinDataBaseName, raldalinConfig.shopID);

            // The two anti-joins keep items that have no relation for this shop and no pending add
            // failure (state 1). Unit is the barcode unit with coefficient 1. bigunit1/UnitRate1
            // take the smallest other coefficient, and bigunit2/UnitRate2 take the next one with a
            // different unit ID. For example, coefficients 1, 6 and 24 give Unit at 1, UnitRate1 =
            // 6 and UnitRate2 = 24. Prices join on the item's base unit, so a missing price row
            // yields NULL.
            string sql = string.Format(
            @"select 
                p.FItemID as ErpProductID,
                p.FNumber as ErpProductNo,
                p.FName as ErpProductName,
                p.FModel as package,
                (SELECT top 1 FBarCode FROM t_Barcode where FItemID=p.FItemID) as barCode,
                t.{0} as CostPrice,
                t.{1} as mktPrice,
                t.{2} as Price,   
                 (SELECT top 1 b.FName FROM t_Barcode a inner join t_MeasureUnit b on a.FUnitID=b.FMeasureUnitID where a.FCoefficient=1 and a.FItemID=p.FItemID) as Unit,
                (SELECT top 1 b.FName FROM t_Barcode a inner join t_MeasureUnit b on a.FUnitID=b.FMeasureUnitID where a.FCoefficient!=1 and a.FItemID=p.FItemID order by a.FCoefficient) as bigunit1,
                (SELECT top 1 a.FCoefficient FROM t_Barcode a where a.FCoefficient!=1 and a.FItemID=p.FItemID order by a.FCoefficient) as UnitRate1,
                (SELECT top 1 b.FName FROM t_Barcode a inner join t_MeasureUnit b on a.FUnitID=b.FMeasureUnitID where a.FCoefficient!=1 and a.FItemID=p.FItemID 
                and a.FUnitID not in (SELECT top 1 a.FUnitID FROM t_Barcode a where a.FCoefficient!=1 and a.FItemID=p.FItemID order by a.FCoefficient) order by a.FCoefficient) as bigunit2,
                (SELECT top 1 a.FCoefficient FROM t_Barcode a where a.FCoefficient!=1 and a.FItemID=p.FItemID 
                and a.FUnitID not in (SELECT top 1 a.FUnitID FROM t_Barcode a where a.FCoefficient!=1 and a.FItemID=p.FItemID order by a.FCoefficient) order by a.FCoefficient) as UnitRate2,
                '1' as Reason
                from t_ICItem p 
                left join T_ItemPrice t on p.FItemID=t.FItemID and p.FUnitID=t.FUnitID
                LEFT JOIN {3}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={4}
                left join {5}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={6} and qpf.state=1
                where p.FDeleted=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                {7}", PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.PriceType],
                RaldalinDataBaseName, raldalinConfig.shopID, RaldalinDataBaseName, raldalinConfig.shopID, sqlfilter);

            int rowCount = 0;
            int pagecount = 0;
            // PageSize has to be set before GetResultToTable, which uses it to slice the page.
            db.PageSize = pageSize;

            // The query is wrapped as derived table y, with y.ErpProductID as the paging key.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            // rowCount receives the total number of matching rows, and pagecount receives the
            // number of pages at pageSize.
            DataTable dataTable = db.GetResultToTable(pageIndex, out rowCount, out pagecount);

            return new QueryListResult<RaldalinProductRelations>
            {
                list = dataTable.ToEntitiyList<RaldalinProductRelations>(),
                count = rowCount,
                pagecount = pagecount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }
        /// <summary>
        /// 获取无法导入OR无法更新的ERP商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo">ERP商品编号</param>
        /// <param name="ErpProductName">ERP商品名称</param>
        /// <param name="ReasonType">无法操作原因</param>
        /// <param name="pageCurrent">分页的第几页</param>
        /// <param name="pageSize">一页显示的数量</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // The same database prefix, duplicate-number exclusion and selection-rule filter as
            // GetAddProduct. Here they are kept as separate fragments so each union branch can
            // take the ones it needs.
            string RaldalinDataBaseName = "raldalin_sys_data..";
            string _not = " and not EXISTS( select FNumber as num from t_ICItem p1 where p1.FDeleted=0 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )";
            string _exists = string.Format(
                                @"and exists(
                                 select ID from {0}qctproductSelect where (erpProductId = p.FNumber or erpProductId = LEFT(p.FNumber, len(erpProductId)) ) and shopId = {1}
                                )", RaldalinDataBaseName, raldalinConfig.shopID);
            // Each branch tags its rows with a Reason code. 1 = new: unlinked, no state-1 failure,
            // and passes both fragments. 2 = changed: linked and no state-2 failure, but the
            // number, name, first barcode or deletion flag differs from the stored relation; only
            // _not is applied. 3 = deleted: the relation has no matching item. 4 = duplicate: one
            // row per number held by more than one non-deleted item. 6, 7 and 8 = add, update and
            // delete failures with their stored message. Placeholders are positional, so inserting
            // one means renumbering every later index.
            string sql = string.Format(
                            @"
                            (--新增
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,1 as Reason,'新增' as message
                            from t_ICItem p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={3} and qpf.state=1
                            
                            where p.FDeleted=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {4}
                            {5}

                            union ALL--修改
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,2 as Reason,'修改' as message
                            from t_ICItem p LEFT JOIN {6}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={7}
                            left join {8}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={9} and qpf.state=2
                            
                            where p.FDeleted=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.FNumber!=qp.ErpProductNo or p.FName!=qp.ErpProductName 
                            or (SELECT top 1 FBarCode FROM t_Barcode where FItemID=p.FItemID)!=isnull(qp.barCode,'')
                            OR  p.FDeleted!=ISNULL(qp.IsStop,0))
                            {10}

                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from {11}RaldalinProductRelations qp LEFT JOIN t_ICItem p on qp.ErpProductID=p.FItemID and qp.shopID={12}
                            left join {13}RaldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={14} and qpf.state=3
                            where p.FItemID is NULL and qpf.ErpProductID is null and qp.shopID={15}
                            UNION all--编号重复
                            select (select top 1 p1.FItemID from t_ICItem p1 where p1.FNumber=p.FNumber) as ErpProductID,
                            p.FNumber as ErpProductNo,
                            (select top 1 p1.FName from t_ICItem p1 where p1.FNumber=p.FNumber) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from t_ICItem p 
                            where p.FDeleted=0 
                            {16}
                            GROUP BY p.FNumber HAVING count(1)>1
                           
                            union all --新增失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,6 as Reason ,qpf.message 
                            from {17}RaldalinProductFail qpf
                            LEFT JOIN t_ICItem p on p.FItemID=qpf.ErpProductID 
                            where qpf.ShopID={18} and qpf.state=1

                            union all --修改失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,7 as Reason ,qpf.message 
                            from {19}RaldalinProductFail qpf
                            LEFT JOIN t_ICItem p on p.FItemID=qpf.ErpProductID 
                            where qpf.ShopID={20} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from {21}RaldalinProductFail qpf
                            LEFT JOIN {22}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={23}
                            where qpf.ShopID={24} and qpf.state=3) y",
             RaldalinDataBaseName, raldalinConfig.shopID, RaldalinDataBaseName, raldalinConfig.shopID, _not, _exists
            , RaldalinDataBaseName, raldalinConfig.shopID, RaldalinDataBaseName, raldalinConfig.shopID, _not
            , RaldalinDataBaseName, raldalinConfig.shopID, RaldalinDataBaseName, raldalinConfig.shopID, raldalinConfig.shopID, _exists
            , RaldalinDataBaseName, raldalinConfig.shopID, RaldalinDataBaseName, raldalinConfig.shopID, RaldalinDataBaseName, RaldalinDataBaseName, raldalinConfig.shopID, raldalinConfig.shopID);

            List<RaldalinProductRelations> canDataList = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The whole union arrives already aliased as y and is paged by y.ErpProductID.
            db.AddSelect(sql, "y.ErpProductID");
            // Narrows the rows to the reason codes given in ReasonType, which match the codes 1–4
            // and 6–8 produced by the union.
            db.AddInWhere("y.Reason", ReasonType);
            // Number and name are matched with LIKE through the builder's text-box helper.
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            int totalPageNumber;
            int rowCount = 0;
            // rowCount and totalPageNumber come back from the paged query together with the rows,
            // which are mapped by column alias.
            canDataList = db.GetResultToTable(pageCurrent, out rowCount, out totalPageNumber).ToEntitiyList<RaldalinProductRelations>();
            return new QueryListResult<RaldalinProductRelations> { list = canDataList, pagecount = totalPageNumber, count = rowCount, pageindex = pageCurrent, pagesize = pageSize };
        }
    }
}
