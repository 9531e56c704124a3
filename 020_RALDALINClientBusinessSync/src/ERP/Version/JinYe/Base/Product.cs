using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JinYe.Base
{
    public class Product : IProduct
    {
        private static readonly string qctdb = ConstData.DatabaseName_raldalin_sys_data;

        #region 商品同步

        private Dictionary<int, string> _priceTypeTest;
        public override string GetDBTS(IDataBase db)
        {
            return null;
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int count, pageCount;
            int num = 1;
            db.PageSize = 10;
            // The product list is joined with the shop's relations; the search text must match the
            // ERP code or name, or the mapped shop SKU number or name, exactly. A null search
            // becomes an empty string, and only the first page of 10 rows is returned.
            db.AddSelect("cp p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.cpbh=qp.ErpProductID and qp.shopID=" + shopId + "", "p.cpbh");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.cpbh as ErpProductID,
            p.cpbh as ErpProductNo,p.cpmc as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            db.AddInParam("EcShopSkuNo", ecShopSkuNo ?? string.Empty);
            db.AddFilter("(p.cpbh = @EcShopSkuNo or p.cpmc = @EcShopSkuNo or qp.EcShopSkuNo = @EcShopSkuNo or qp.EcShopSkuName = @EcShopSkuNo)");
            DataTable dt = db.GetResultToTable(num, out count, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dicWhere = new Dictionary<string, string>
            {
                { "EcShopSkuNo", EcShopSkuNo },
                { "RelationsType", RelationsType }
            };
            var query = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            List<RaldalinProductRelations> list = GetRaldalinProductRelations(db, query);
            rowCount = query.rowCount;
            return list;
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            string strWhere = GetProductWhereByDicWhere(db, query.dicWhere);

            string SQL = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.cpbh as ErpProductID,
                                p.cpbh as ErpProductNo,
                                p.cpmc as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from cp p 
                            left join AA_InventoryClass c on p.idinventoryclass=c.id
                            LEFT JOIN {0}RaldalinProductRelations qp on p.cpbh=qp.ErpProductID and qp.shopID={1}
                            where sfyx='1' {2}", qctdb, query.shopId, strWhere);
            // The query is wrapped as derived table y so that paging can order by y.ErpProductID.
            // The parameters added by GetProductWhereByDicWhere must already be on db when the
            // query is run.
            db.AddSelect("(" + SQL + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pageCount;
            // Paging totals are written back into query, and the overload that takes an out
            // rowCount reads them from there.
            var dt = db.GetResultToTable(query.pageIndex, out int iTotalRecords, out pageCount);
            query.rowCount = iTotalRecords;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
                return string.Empty;
            string EcShopSkuNo = null;
            string RelationsType = null;
            string ParID = null;
            dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo);
            dicWhere.TryGetValue("RelationsType", out RelationsType);
            dicWhere.TryGetValue("ParID", out ParID);
            StringBuilder sbWhere = new StringBuilder();
           
            if (!string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                // Unlike the exact match in the two-argument overload, this filter uses a contains
                // match through LIKE %text%.
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                sbWhere.Append(@" and (p.cpbh like @EcShopSkuNo or p.cpmc like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (!string.IsNullOrWhiteSpace(RelationsType))
            {
                // RelationsType "1" keeps only mapped products and "2" only unmapped ones; any
                // other value adds no filter.
                switch (RelationsType)
                {
                    case "1":
                        sbWhere.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        sbWhere.Append(" and qp.ID is null");
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // This condition refers to alias c, which the query that uses this builder joins
                // to AA_InventoryClass.
                sbWhere.Append(@" and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID)");
            }
            return sbWhere.ToString();
        }
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);

            string ErpproductNo;
            // Looks up the ERP product mapped to the shop SKU for this owner and shop; the result
            // is the product code, or "-2" when there is no mapping or the product no longer
            // exists in cp.
            string SQL = "select cpbh from cp where cpbh in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            string ErpProductID = db.GetString(SQL);
            if (string.IsNullOrEmpty(ErpProductID))
            {
                ErpproductNo = "-2";
            }
            else
            {
                ErpproductNo = ErpProductID;
            }
            return ErpproductNo;
        }

        /// <summary>
        /// 删除系统无法映射的商品分析结果
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relations whose ERP product no longer exists in cp. The shopId
            // condition is applied to the outer delete, not inside the subquery.
            string SQL = @"delete " + qctdb + @"RaldalinProductRelations where ID in 
                                         (select qp.ID from " + qctdb +@"RaldalinProductRelations qp left join cp p on p.cpbh=qp.ErpProductID
                                          where p.cpbh is null) and shopId=" + shopId ;
            db.ExecSQL(SQL);
        }
        
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db,
            string ErpProductNo,
            string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // Products that have a relation and still exist in cp; the shopID condition is on the
            // join, so the existence check does not depend on it.
            db.AddSelect("raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN cp p on p.cpbh=qp.ErpProductID and qp.shopID=" + shopID + "", "qp.ErpProductID");
            db.AddFilter("p.cpbh is not null");
            db.ColumnNames = @"p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName ";
            db.AddWhereByTextBox("p.cpbh", ErpProductNo);
            db.AddWhereByTextBox("p.cpmc", ErpProductName);
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig,
            string ErpProductNo, string ErpProductName,
            string ReasonType, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            //分析：3—删除，2—修改，1—新增，4--编号重复,6新增失败，7--修改失败，8--删除失败
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount;
            // Reason codes in this union: 1 add, 2 change, 3 delete, 4 duplicate code, 6 add
            // failed, 7 change failed, 8 delete failed. Code 5 (duplicate name) sits inside a SQL
            // block comment and never appears in the result.
            string SQL = $@"
            (--新增
            select p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,1 as Reason,'新增' as message
            from cp p LEFT JOIN {qctdb}RaldalinProductRelations qp on qp.ErpProductID=p.cpbh and qp.shopID={shopID}
            left join {qctdb}RaldalinProductFail qpf on qpf.ErpProductID=p.cpbh and qpf.shopID={shopID} and qpf.state=1
            left join AA_InventoryPrice pp on pp.idinventory=p.cpbh and pp.idunit=p.idunit
            where sfyx='1' and qp.ErpProductID is NULL  and qpf.ErpProductID is null
            and p.cpbh not in (select p.cpbh from cp p where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1)
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)
            union ALL--修改
            select p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,2 as Reason,'修改' as message
            from cp p LEFT JOIN {qctdb}RaldalinProductRelations qp on qp.ErpProductID=p.cpbh and qp.shopID={shopID}
            left join {qctdb}RaldalinProductFail qpf on qpf.ErpProductID=p.cpbh and qpf.shopID={shopID} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.cpbh and pp.idunit=p.idunit
            where sfyx='1' and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.cpbh!=qp.ErpProductNo or p.cpmc!=qp.ErpProductName) 
            and p.cpbh not in (select p.cpbh from cp p where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1)
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)
            union all--删除
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
            from {qctdb}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={shopID} 
            left join {qctdb}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={shopID} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={shopID}
            UNION all--编号重复
            select (select top 1 p1.cpbh from cp p1 where p1.cpbh=p.cpbh) as ErpProductID,
            p.cpbh as ErpProductNo,
            (select top 1 p1.cpmc from cp p1 where p1.cpbh=p.cpbh) as ErpProductName,
            4 as Reason,'编号重复' as message
                from cp p 
            where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1
/*
            UNION all--名称重复
            select (select top 1 p1.cpbh from cp p1 where p1.cpmc=p.cpmc) as ErpProductID,
            (select top 1 p1.cpbh from cp p1 where p1.cpmc=p.cpmc) as ErpProductNo,
            p.cpmc as ErpProductName,
            5 as Reason,'名称重复' as message
                from cp p 
            where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1
*/
            union all --新增失败
            select p.cpbh as ErpProductID,p.cpbh as ErpProductNo, p.cpmc as ErpProductName,6 as Reason ,qpf.message 
            from {qctdb}RaldalinProductFail qpf
            LEFT JOIN cp p on p.cpbh=qpf.ErpProductID 
            where qpf.ShopID={shopID} and qpf.state=1
            union all --修改失败
            select p.cpbh as ErpProductID,p.cpbh as ErpProductNo, p.cpmc as ErpProductName,7 as Reason ,qpf.message 
            from {qctdb}RaldalinProductFail qpf
            LEFT JOIN cp p on p.cpbh=qpf.ErpProductID 
            where qpf.ShopID={shopID} and qpf.state=2
            union all --删除失败
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
            from {qctdb}RaldalinProductFail qpf
            LEFT JOIN {qctdb}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={shopID}
            where qpf.ShopID={shopID} and qpf.state=3) y";
            db.AddSelect(SQL, "y.ErpProductID");

            // ReasonType filters on the Reason column of the union, so the values it holds must
            // match the codes above.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 新增
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {

            // top 0 means no limit; any other value becomes a TOP n prefix on the select.
            string mtop = "";
            if (top != 0)
            {
                mtop = "top " + top;
            }

            // A product is listed for adding only when it is active (sfyx='1'), has no relation
            // for this shop, has no add failure (state=1) on record, and its code is not
            // duplicated among active products. The same conditions appear in the union branch
            // with Reason 1 of GetProductCanNot; a change to one should be made in both.
            string SQL = string.Format(@"select {0} p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,'' as barCode,p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                CONVERT(money,ISNULL({1},0)) as Price, 
                CONVERT(money,ISNULL({2},0)) as CostPrice,
                CONVERT(money,ISNULL({3},0)) as mktPrice,
                '1' as Reason
                from cp p LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.cpbh and qp.shopID={5}
                left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.cpbh and qpf.shopID={7} and qpf.state=1
                left join AA_InventoryPrice pp on pp.idinventory=p.cpbh and pp.idunit=p.idunit
                where sfyx='1' and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and p.cpbh not in (select p.cpbh from cp p where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1)
               -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)
                ", mtop, PriceTypeTest[raldalinConfig.PriceType]
                , PriceTypeTest[raldalinConfig.CostPriceType]
                , PriceTypeTest[raldalinConfig.MktPriceType],
                qctdb, shopID, qctdb, shopID);
            return db.GetEntityList<RaldalinProductRelations>(SQL);
        }
        /// <summary>
        /// 修改
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string mtop = "";
            if (top != 0)
            {
                mtop = "top " + top;
            }
            // A row is listed for change when its code, name, price or cost price differ from what
            // the relation stored, and no change failure (state=2) is on record. A NULL on either
            // side makes that comparison unknown, so such a difference alone does not select the
            // row.
            string SQL = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,'' as barCode,p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                {1} as Price,
                {2} as CostPrice,
                {3} as mktPrice,
                '2' as Reason
            from cp p 
            LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.cpbh and qp.shopID={5}
            left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.cpbh and qpf.shopID={7} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.cpbh and pp.idunit=p.idunit
            where sfyx='1' and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.cpbh!=qp.ErpProductNo or p.cpmc!=qp.ErpProductName 
            or {8}!=qp.Price or {9}!=qp.CostPrice
            ) 
            and p.cpbh not in (select p.cpbh from cp p where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1)
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)", 
                mtop,
                PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType],
                PriceTypeTest[raldalinConfig.MktPriceType], qctdb, shopID, qctdb, shopID,
                PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType]);

            return db.GetEntityList<RaldalinProductRelations>(SQL);
        }
        /// <summary>
        /// 删除
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            string mtop = "";
            if (top != 0)
            {
                mtop = "top " + top;
            }
            // Relations for this shop whose ERP product no longer exists are listed for deletion,
            // unless a delete failure (state=3) is on record.
            string SQL = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={5} ",
            mtop, qctdb, shopID, qctdb, shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(SQL);
        }
        #endregion

        #region 商品类型
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // The map is built on first use and then cached in the instance; key 1 has no
                // entry.
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>()
                    {
                        { 0, "pp.retailPriceNew" }, 
                        { 2, "p.invsCost" }, 
                        { 3, "pp.invsCost1Formula" }, 
                        { 4, "pp.invsCost2Formula" }, 
                        { 5, "pp.invsCost3Formula" }, 
                        { 6, "pp.invsCost4Formula" }
                    };
                }
                return _priceTypeTest;
            }
        }
        #endregion

#region 商品规格分析  
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            var sql = $"select distinct EcShopSkuID from {qctdb}RaldalinProductRelations where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            var sql = $"update {qctdb}RaldalinProductRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // A null or empty list returns false before the reset, so existing IsEcDelete flags
            // stay as they are.
            if (skuIdList == null || !skuIdList.Any()) return false;
            bool res = false;
            // Sku id 0 is dropped before marking, so it is never flagged as removed from the shop;
            // duplicates are removed so each id appears once in the generated IN lists.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any()) return false;
            // The reset must run first: every relation of the shop is cleared to IsEcDelete=0,
            // then only the ids passed in are set back to 1.
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            // Under 100 ids a single UPDATE with one IN list is sent; from 100 up the ids are
            // split into IN lists of at most 100 each.
            if (skuIdList.Count < 100)//less than 100 always do in
            {

                var sql = $"update {qctdb}RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({skuIdList.ToJoinString()});";
                res = db.ExecSQL(sql);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                int mPageIndex = 1;
                int mPageSize = 100;
                while (true)
                {
                    // Pages are taken by offset, so 250 ids give batches of 100, 100 and 50; the
                    // fourth page is empty and ends the loop.
                    var subList = skuIdList.Skip((mPageIndex - 1) * mPageSize).Take(mPageSize)?.ToList();
                    if (subList == null || !subList.Any()) break;
                    sb.Append($"update {qctdb}RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({subList.ToJoinString()});");
                    mPageIndex++;
                }
                // All batched UPDATE statements go to the database as one command text, and the
                // single result covers the whole batch.
                res = db.ExecSQL(sb.ToString());
            }
            return res;
        }
#endregion
    }
}
