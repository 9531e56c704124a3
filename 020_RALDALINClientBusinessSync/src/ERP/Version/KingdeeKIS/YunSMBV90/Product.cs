/*
 * Product-sync queries against the ERP item tables for this variant, overriding the YunV70 product
 * class. GetAddProduct and GetUpdateProduct build the rows to send for new and changed items.
 * GetProductCanNot lists every pending or blocked item with a reason code for paged display, and
 * GetProductByEcshopSkuIds maps shop SKU ids back to ERP items. Each query compares t_ICItem with
 * the relation and failure tables in raldalin_sys_data for one shop. Items whose number is shared
 * with another live item are kept out of add and update and reported as duplicates instead.
 */
#region

using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.APIResult;

#endregion

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70.Product
    {
        private Dictionary<int, string> _priceTypeTest;
        /// <summary>
        /// Maps a config price-type code to a T_ItemPrice column name that is spliced into the SQL.
        /// The map is built once per instance. Only two codes are mapped, so any other PriceType,
        /// MktPriceType or CostPriceType makes the indexer throw KeyNotFoundException.
        /// </summary>
        public override Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>
                    {
                        {(int) PriceType.PT_FXS, "FXSPrice"},
                        {(int) PriceType.PT_CG, "FCGPrice"}
                    }; 
                }
                return _priceTypeTest;
            }
        }
        /// <summary>
        /// Lists live items that have no relation row for the shop and no recorded add failure
        /// (state 1), tagged Reason 1. A top of 0 means no row limit; any other value becomes a TOP
        /// clause.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Drops an item when another live item (FDeleted=0) has the same FNumber; such numbers
            // appear as Reason 4 in GetProductCanNot instead.
            string notExistNumWhere = " and not EXISTS( select FNumber as num from t_ICItem p1 where p1.FDeleted=0 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )";
            var list = new List<RaldalinProductRelations>();
            string toptxt = "";
            if (top != 0)
            {
                toptxt = "top " + top.ToString();
            }
            // Prices come from the T_ItemPrice row for the item's own unit. Unit is the barcode
            // unit with coefficient 1. bigunit1/UnitRate1 take the smallest other coefficient, and
            // bigunit2/UnitRate2 take the next one after that unit is excluded. Example: barcode
            // units with coefficients 1, 6 and 24 give UnitRate1 6 and UnitRate2 24. With only 1
            // and 6, bigunit2 and UnitRate2 are null.
            string sql = $@"select {toptxt} p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,p.FModel as package,
                (SELECT top 1 FBarCode FROM t_Barcode where FItemID=p.FItemID) as barCode,
                t.{PriceTypeTest[raldalinConfig.CostPriceType]} as CostPrice,
                t.{PriceTypeTest[raldalinConfig.MktPriceType]} as mktPrice,
                t.{PriceTypeTest[raldalinConfig.PriceType]} as Price,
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
                LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={shopID}
                left join raldalin_sys_data..RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={shopID} and qpf.state=1
                where p.FDeleted=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                {notExistNumWhere}";

            return db.GetEntityList<RaldalinProductRelations>(sql);
        }
        /// <summary>
        /// Lists related items, with their shop product and SKU ids, whose number, name, first
        /// barcode or stop flag no longer match the stored relation. Items with a recorded update
        /// failure (state 2) are left out, and rows are tagged Reason 2. The top argument works as
        /// in GetAddProduct.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string notExistNumWhere = " and not EXISTS( select FNumber as num from t_ICItem p1 where p1.FDeleted=0 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )";
            var list = new List<RaldalinProductRelations>();
            string toptxt = "";
            if (top != 0)
            {
                toptxt = "top " + top.ToString();
            }
            // Since p.FDeleted=0 is required, the stop test is true only when the stored IsStop is
            // non-zero, and the row then carries IsStop 0. If the item has no barcode, the
            // subquery is null and the barcode comparison is never true, even when a barcode is
            // stored.
            string sql = $@"select {toptxt} qp.EcShopProductID,qp.EcShopSkuID,p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,p.FModel as package,
            (SELECT top 1 FBarCode FROM t_Barcode where FItemID=p.FItemID) as barCode,
            t.{PriceTypeTest[raldalinConfig.CostPriceType]} as CostPrice,
            t.{PriceTypeTest[raldalinConfig.MktPriceType]} as mktPrice,
            t.{PriceTypeTest[raldalinConfig.PriceType]} as Price,
            (SELECT top 1 b.FName FROM t_Barcode a inner join t_MeasureUnit b on a.FUnitID=b.FMeasureUnitID where a.FCoefficient=1 and a.FItemID=p.FItemID) as Unit,
            (SELECT top 1 b.FName FROM t_Barcode a inner join t_MeasureUnit b on a.FUnitID=b.FMeasureUnitID where a.FCoefficient!=1 and a.FItemID=p.FItemID order by a.FCoefficient) as bigunit1,
            (SELECT top 1 a.FCoefficient FROM t_Barcode a where a.FCoefficient!=1 and a.FItemID=p.FItemID order by a.FCoefficient) as UnitRate1,
            (SELECT top 1 b.FName FROM t_Barcode a inner join t_MeasureUnit b on a.FUnitID=b.FMeasureUnitID where a.FCoefficient!=1 and a.FItemID=p.FItemID 
            and a.FUnitID not in (SELECT top 1 a.FUnitID FROM t_Barcode a where a.FCoefficient!=1 and a.FItemID=p.FItemID order by a.FCoefficient) order by a.FCoefficient) as bigunit2,
            (SELECT top 1 a.FCoefficient FROM t_Barcode a where a.FCoefficient!=1 and a.FItemID=p.FItemID 
            and a.FUnitID not in (SELECT top 1 a.FUnitID FROM t_Barcode a where a.FCoefficient!=1 and a.FItemID=p.FItemID order by a.FCoefficient) order by a.FCoefficient) as UnitRate2,
            '2' as Reason,
            ISNULL(p.FDeleted, 0) as IsStop
            from t_ICItem p 
            left join T_ItemPrice t on p.FItemID=t.FItemID and p.FUnitID=t.FUnitID
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={shopID}
            left join raldalin_sys_data..RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={shopID} and qpf.state=2
            where p.FDeleted=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.FNumber!=qp.ErpProductNo or p.FName!=qp.ErpProductName 
            or (SELECT top 1 FBarCode FROM t_Barcode where FItemID=p.FItemID)!=isnull(qp.barCode,'') 
            or (p.FDeleted!=ISNULL(qp.IsStop, 0)) 
            ) {notExistNumWhere}";
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Returns null for a null or empty SKU list. Otherwise one batch returns two result sets
        /// for the shop relations whose EcShopSkuID is in the list. The first holds item number,
        /// id, name, shop ids and first barcode; the second holds each item's unit, barcode and tax
        /// rate.
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            int shopID = queryParam.shopID;
            var skuIds = queryParam.skuIds;
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            string skuIdsWhere = skuIds.ToJoinSqlString();

            string sql = $@"
            select p.FNumber as ptypeid,p.FItemId as prec,p.FName as pfullname,b.EcShopSkuID,b.EcShopProductID,
            (SELECT top 1 FBarCode FROM t_Barcode where FItemID=p.FItemID) as barCode
           from 
            t_ICItem p
            left JOIN raldalin_sys_data..RaldalinProductRelations b on p.FItemID=b.ErpProductID and b.shopID='{shopID}'
            where p.FItemID=b.ErpProductID and b.shopID='{shopID}' and b.EcShopSkuID in ({skuIdsWhere});
            
           SELECT p.FNumber as ptypeid,p.FItemId as prec, p.FUnitID,
            p.FBarcode,FTaxRate as Tax
           FROM t_ICItem p
           where p.FItemID in (
	            select p.FItemID from t_ICItem p
	            inner join raldalin_sys_data..RaldalinProductRelations b on p.FItemID=b.ErpProductID and b.shopID='{shopID}'
	            where b.EcShopSkuID in ({skuIdsWhere})
            );";
            var set = db.GetDataSet(sql);

            // Tables[0] and Tables[1] follow the order of the two select statements in the batch.
            return new PtypeQuery { ptype = set.Tables[0], ptypeUnits = set.Tables[1] };
        }

        /// <summary>
        /// Unions every item that needs attention for the shop, each branch tagged with a Reason
        /// code. The result is then filtered by the ReasonType list and by Like matches on number
        /// and name before the requested page is returned. rowCount is filled and the page count is
        /// discarded.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string notExistNumWhere = " and not EXISTS( select FNumber as num from t_ICItem p1 where p1.FDeleted=0 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )";
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // Codes 1 and 2 repeat the selection rules of GetAddProduct and GetUpdateProduct, so
            // changes to either rule belong in both places. Code 3 is a relation whose item no
            // longer exists in t_ICItem; an item only flagged FDeleted still exists and is not
            // listed. Code 4 gives one row per number held by more than one live item. Codes 6, 7
            // and 8 are recorded add, update and delete failures with their stored message. No
            // branch yields 5.
            db.AddSelect(
                    $@"
                            (--新增
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,1 as Reason,'新增' as message
                            from t_ICItem p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={shopID}
                            left join raldalin_sys_data..RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={shopID} and qpf.state=1
                           
                            where p.FDeleted=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {notExistNumWhere}
                            union ALL--修改
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,2 as Reason,'修改' as message
                            from t_ICItem p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={shopID}
                            left join raldalin_sys_data..RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={shopID} and qpf.state=2
                            
                            where p.FDeleted=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.FNumber!=qp.ErpProductNo or p.FName!=qp.ErpProductName 
                            or (SELECT top 1 FBarCode FROM t_Barcode where FItemID=p.FItemID)!=isnull(qp.barCode,'')
                            OR  p.FDeleted!=ISNULL(qp.IsStop,0))
                            {notExistNumWhere}
                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN t_ICItem p on qp.ErpProductID=p.FItemID and qp.shopID={shopID}
                            left join raldalin_sys_data..raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={shopID} and qpf.state=3
                            where p.FItemID is NULL and qpf.ErpProductID is null and qp.shopID={shopID}
                            UNION all--编号重复
                            select (select top 1 p1.FItemID from t_ICItem p1 where p1.FNumber=p.FNumber) as ErpProductID,
                            p.FNumber as ErpProductNo,
                            (select top 1 p1.FName from t_ICItem p1 where p1.FNumber=p.FNumber) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from t_ICItem p 
                            where p.FDeleted=0 GROUP BY p.FNumber HAVING count(1)>1

                          
                            union all --新增失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,6 as Reason ,qpf.message 
                            from raldalin_sys_data..RaldalinProductFail qpf
                            LEFT JOIN t_ICItem p on p.FItemID=qpf.ErpProductID 
                            where qpf.ShopID={shopID} and qpf.state=1
                            union all --修改失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,7 as Reason ,qpf.message 
                            from raldalin_sys_data..RaldalinProductFail qpf
                            LEFT JOIN t_ICItem p on p.FItemID=qpf.ErpProductID 
                            where qpf.ShopID={shopID} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from raldalin_sys_data..RaldalinProductFail qpf
                            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={shopID}
                            where qpf.ShopID={shopID} and qpf.state=3) y",
                    "y.ErpProductID");
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            int pageCount;
            // pageCount is needed only for the out parameter of GetResultToTable and is not passed
            // back.
            var dtResult = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtResult.ToEntitiyList<RaldalinProductRelations>();
        }
    }
}
