/*
 * Links ERP inventory items in AA_Inventory to shop SKU relation rows in RaldalinProductRelations
 * under the raldalin_sys_data.. prefix, and works out which items a shop needs added, updated or
 * deleted. Most query methods either build SQL text or load the shared IDataBase with a source,
 * filters, in-parameters and a page size, then run a paged or plain fetch and turn the DataTable
 * into RaldalinProductRelations lists. GetProductWhereByDicWhere adds parameters to that same db
 * while it builds its where-text, so it has to run before the fetch in the same call. Price
 * columns come from the lazily built PriceTypeTest map, chosen by the config's price types. The
 * logical-delete path first clears every IsEcDelete flag of the shop and then sets the flag for
 * the given SKU ids.
 */
using System;
using System.Linq;
using System.Data;
using System.Text;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    /// <summary>
    /// 原翼蜗蝶V120ERP版本
    /// </summary>
    public class Product : IProduct
    {
        #region private Field

        /// <summary>
        /// Backing cache for PriceTypeTest. It stays null until the property is first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;

        #endregion

        #region  public  Method

        /// <summary>
        /// Returns null for this version and reads nothing from db.
        /// </summary>
        public override string GetDBTS(IDataBase db)
        {
            return null;
        }
        /// <summary>
        /// 根据编号或名称查询erp商品
        /// </summary>
        /// <param name="ecShopSkuNo"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // Only the first page of at most 10 rows is fetched. totalPage starts at 1 and is
            // passed as the page index, then the out value overwrites it. Items must have
            // isSale=1. Because of the LEFT JOIN, items with no relation for this shop still come
            // back, with null qp columns. Matching is exact equality on the ERP code or name, or
            // on the relation's SKU no or name, all against one parameter.
            int totalCount = 0;
            int totalPage = 1;
            db.PageSize = 10;
            // shopId goes into the join condition, so relation rows of other shops never match and
            // those items look unlinked.
            db.AddSelect("AA_Inventory p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.id=qp.ErpProductID and qp.shopID=" + shopId.ToString(), "p.id");
            db.AddWhere("p.isSale", 1);
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.id as ErpProductID,
            p.code as ErpProductNo,p.name as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete " ;
            db.AddInParam("EcShopSkuNo", ecShopSkuNo);
            db.AddFilter("(p.code = @EcShopSkuNo or p.name = @EcShopSkuNo or qp.EcShopSkuNo = @EcShopSkuNo or qp.EcShopSkuName = @EcShopSkuNo)");
            DataTable dt = db.GetResultToTable(totalPage, out totalCount, out totalPage);
            List<RaldalinProductRelations> productRelationsModel = dt.ToEntitiyList<RaldalinProductRelations>();
            return productRelationsModel;
        }
        /// <summary>
        /// Packs the filters into a QueryPageParam and calls the overload below. There, EcShopSkuNo
        /// becomes a contains match, and RelationsType "1" or "2" selects linked or unlinked items.
        /// rowCount is read back from query.rowCount, which that overload sets.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();

            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);

            dicWhere.Add("RelationsType", RelationsType);

            var query = new Model.QueryParam.QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };

            var modelList = this.GetRaldalinProductRelations(db, query);

            rowCount = query.rowCount;

            return modelList;
        }
        /// <summary>
        /// The where-text is built first because building it registers parameters on db. The inner
        /// join to AA_InventoryClass is there so the ParID filter can use c.inId. Items with no
        /// class row drop out of the result.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, Model.QueryParam.QueryPageParam query)
        {
            var whereTxt = GetProductWhereByDicWhere(db, query.dicWhere);

            // {0} is the raldalin_sys_data.. prefix and {1} the shop id. {2} is the extra
            // where-text, where each clause starts with " and ", or it is empty.
            var txtSql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.id as ErpProductID,
                                p.Code as ErpProductNo,
                                p.Name as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from AA_Inventory p 
                            inner join AA_InventoryClass c on p.idinventoryclass=c.id
                            LEFT JOIN {0}RaldalinProductRelations qp on p.id=qp.ErpProductID and qp.shopID={1}
                            where p.isSale=1 {2}", "raldalin_sys_data..", query.shopId, whereTxt);

            // The whole select is wrapped as derived table y so paging can run over its columns,
            // keyed on y.ErpProductID.
            db.AddSelect("(" + txtSql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int rowCount = 0, totalPage = 0;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out totalPage);
            // Total rows and total pages are written back into query, because callers such as the
            // overload above read them from there.
            query.rowCount = rowCount;
            query.pageCount = totalPage;

            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 根据条件组合
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary gives an empty string, so only the caller's fixed
            // "p.isSale=1" applies.
            if (dicWhere == null || !dicWhere.Any()) return string.Empty;
            string EcShopSkuNo = null, RelationsType = null, ParID = null;
            var sbTxt = new StringBuilder();
            // A key that is missing, empty or whitespace adds nothing. Each key that is present
            // appends one clause starting with " and ", so the clauses chain onto the caller's
            // fixed where.
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                // The value is wrapped in % for a contains match, e.g. "ab" becomes "%ab%" and
                // matches code "xab1". The one parameter is tested against four columns.
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                sbTxt.Append(" and (p.Code like @EcShopSkuNo or p.Name like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            string ErpProductId;
            if (dicWhere.TryGetValue("ErpProductId", out ErpProductId) && !string.IsNullOrWhiteSpace(ErpProductId))
            {
                db.AddInParam("ErpProductId", ErpProductId);
                sbTxt.Append(" and p.id =@ErpProductId ");
            }
            // Only "1" (a relation row exists) and "2" (no relation row) filter anything. Any
            // other value adds no clause.
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                switch (RelationsType)
                {
                    case "1": sbTxt.Append(" and qp.ID is not null"); break; //已关联
                    case "2": sbTxt.Append(" and qp.ID is null"); break;    //未关联
                }
            }
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // Keeps items whose class inId starts with the inId of class ParID: c.inId is cut
                // to that length and compared with it. For example, if ParID's inId is "0102",
                // classes "0102" and "010203" match but "0103" does not.
                sbTxt.Append(" and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID)");
            }
            return sbTxt.ToString();
        }


        /// <summary>
        /// Finds the ERP item linked to a shop SKU for this shop and owner. A null ownerId is sent
        /// as "0". top(1) picks a single relation when several match. The outer select returns
        /// nothing when that item no longer exists in AA_Inventory, and a null or empty result is
        /// reported as "-2".
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", (ownerId == null) ? "0" : ownerId);
            db.AddInParam("shopID", shopID);
            string strRetVal;
            string strSQL = "select ID from AA_Inventory where ID in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            string proid = db.GetString(strSQL);
            if (string.IsNullOrEmpty(proid))
                strRetVal = "-2";
            else
                strRetVal = proid;
            return strRetVal;
        }

        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relation rows whose ErpProductID has no AA_Inventory row. The
            // inner select looks across all shops, and the shopId condition on the outer delete
            // limits what is removed.
            string txtSql = @"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join AA_Inventory p on p.id=qp.ErpProductID
                                          where p.id is null) and shopId=" + shopId.ToString();
            db.ExecSQL(txtSql);
        }
        /// <summary>
        /// Lists for-sale items that have a relation row. shopID sits in the join's ON clause, so a
        /// relation of another shop gets a null p, and the "p.id is not null" filter then drops it.
        /// The result is only this shop's relations whose item still exists. Code and name filters
        /// are added through AddWhereByTextBox.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> models = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN AA_Inventory p on p.id=qp.ErpProductID and qp.shopID=" + shopID.ToString(), "qp.ErpProductID");
            db.AddWhere("p.isSale", 1);
            db.AddFilter("p.id is not null");
            db.ColumnNames = "p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName ";
            db.AddWhereByTextBox("p.code", ErpProductNo);
            db.AddWhereByTextBox("p.name", ErpProductName);
            int totalPage = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out totalPage);
            models = dt.ToEntitiyList<RaldalinProductRelations>();
            return models;
        }

        /// <summary>
        /// Combines the sync states of this shop into derived table y, with one Reason per branch.
        /// Reason 1: for-sale items with no relation and no state-1 failure. Reason 2: linked items
        /// whose code, name or ts differs from the stored values, with no state-2 failure. Reason
        /// 3: relations whose item is gone, with no state-3 failure. Reason 4: one row per code
        /// shared by more than one for-sale item. Reasons 6, 7 and 8: failure rows with state 1, 2
        /// or 3 and their stored message. Reason 5 sits inside a block comment and is never
        /// produced.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> models = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int totalPage;
            // Placeholders {0} to {20} are filled strictly in the order of the arguments below,
            // mostly as prefix/shopID pairs. {12} is a lone shopID that filters relations in the
            // reason-3 branch, and {17} and {18} are two prefixes in a row. Adding or removing a
            // branch means renumbering them all.
            string txtTable = string.Format(@"
            (--新增
            select p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,1 as Reason,'新增' as message
            from AA_inventory p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3} and qpf.state=1
            left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
            where p.isSale=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
            -- and p.code not in (select code from AA_inventory p where p.isSale=1 GROUP BY p.code HAVING count(1)>1)
           -- and p.name not in (select name from AA_inventory p where p.isSale=1 GROUP BY p.name HAVING count(1)>1)
            union ALL--修改
            select p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,2 as Reason,'修改' as message
            from AA_inventory p LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={5}
            left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={7} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
            where p.isSale=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.code!=qp.ErpProductNo or p.name!=qp.ErpProductName or (p.ts!=qp.ProductUpdateTime and qp.ProductUpdateTime is not null)) 
            -- and p.code not in (select code from AA_inventory p where p.isSale=1 GROUP BY p.code HAVING count(1)>1)
           -- and p.name not in (select name from AA_inventory p where p.isSale=1 GROUP BY p.name HAVING count(1)>1)
            union all--删除
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
            from {8}RaldalinProductRelations qp LEFT JOIN AA_Inventory p on qp.ErpProductID=p.id and qp.shopID={9} 
            left join {10}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={11} and qpf.state=3
            where p.id is NULL and qpf.ErpProductID is null and qp.shopID={12}
            UNION all--编号重复
            select (select top 1 p1.id from AA_Inventory p1 where p1.code=p.code) as ErpProductID,
            p.code as ErpProductNo,
            (select top 1 p1.name from AA_Inventory p1 where p1.code=p.code) as ErpProductName,
            4 as Reason,'编号重复' as message
                from AA_Inventory p 
            where p.isSale=1 GROUP BY p.code HAVING count(1)>1
/*
            UNION all--名称重复
            select (select top 1 p1.id from AA_Inventory p1 where p1.name=p.name) as ErpProductID,
            (select top 1 p1.code from AA_Inventory p1 where p1.name=p.name) as ErpProductNo,
            p.name as ErpProductName,
            5 as Reason,'名称重复' as message
                from AA_Inventory p 
            where p.isSale=1 GROUP BY p.name HAVING count(1)>1
*/
            union all --新增失败
            select p.id as ErpProductID,p.code as ErpProductNo, p.name as ErpProductName,6 as Reason ,qpf.message 
            from {13}RaldalinProductFail qpf
            LEFT JOIN AA_Inventory p on p.id=qpf.ErpProductID 
            where qpf.ShopID={14} and qpf.state=1
            union all --修改失败
            select p.id as ErpProductID,p.code as ErpProductNo, p.name as ErpProductName,7 as Reason ,qpf.message 
            from {15}RaldalinProductFail qpf
            LEFT JOIN AA_Inventory p on p.id=qpf.ErpProductID 
            where qpf.ShopID={16} and qpf.state=2
            union all --删除失败
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
            from {17}RaldalinProductFail qpf
            LEFT JOIN {18}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={19}
            where qpf.ShopID={20} and qpf.state=3) y",
            "raldalin_sys_data..", shopID,
            "raldalin_sys_data..", shopID,
            "raldalin_sys_data..", shopID,
            "raldalin_sys_data..", shopID,
            "raldalin_sys_data..", shopID,
            "raldalin_sys_data..", shopID,
            shopID,
            "raldalin_sys_data..", shopID,
            "raldalin_sys_data..", shopID,
            "raldalin_sys_data..", "raldalin_sys_data..", shopID, shopID
            );
            db.AddSelect(txtTable, "y.ErpProductID");
            // ReasonType is matched against the numeric Reason values of the branches. The code
            // and name filters then narrow y further before paging on y.ErpProductID.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out totalPage);
            models = dt.ToEntitiyList<RaldalinProductRelations>();

            return models;
        }
        /// <summary>
        /// Returns the reason-1 set (same conditions as branch 1 of GetProductCanNot) with the full
        /// detail needed to push new items. Volume and Weight columns are added only when ExtInfo
        /// has a VELUMK or WEIGHTK entry with a non-empty KeyValue, and that KeyValue is used as an
        /// AA_Inventory column name. bigUnit1 to bigUnit3 are the first three non-main units of the
        /// item's unit group in id order, found by skipping 0, 1 or 2 leading ids. Their rates
        /// default to 0 when no unit price row exists.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string Volume = "", Weight = "";
            RaldalinExtConfig raldalinVolume = raldalinConfig.ExtInfo.Where(p => p.KeyWord == EnumIdentification.VELUMK.ToString()).FirstOrDefault();
            if (raldalinVolume != null && !raldalinVolume.KeyValue.IsNullOrEmpty())
            {
                Volume = ",p." + raldalinVolume.KeyValue + " as Volume";
            }
            RaldalinExtConfig raldalinWeight = raldalinConfig.ExtInfo.Where(p => p.KeyWord == EnumIdentification.WEIGHTK.ToString()).FirstOrDefault();
            if (raldalinWeight != null && !raldalinWeight.KeyValue.IsNullOrEmpty())
            {
                Weight = ",p." + raldalinWeight.KeyValue + " as Weight";
            }
            string strTop = "";
            // top 0 means no limit. Any other value, e.g. 50, puts "top 50" right after select.
            if (top != 0) { strTop = "top " + top.ToString(); }
            // {1} to {3} are SQL expressions from PriceTypeTest over pp (the price row for the
            // item's main unit) or p. A price type missing from the map inserts the literal 0.
            // Price and mktPrice both use MktPriceType, and CostPrice uses CostPriceType.
            // ProductUpdateTime is p.ts as bigint, the value the update query later compares
            // against.
            string sqlTxt = string.Format(@"select {0} p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,p.code as barCode,p.specification as modelType,p.specification  as package,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                CONVERT(decimal(18,4),ISNULL({1},0)) as Price, 
                CONVERT(decimal(18,4),ISNULL({2},0)) as CostPrice,
                CONVERT(decimal(18,4),ISNULL({3},0)) as mktPrice,
                '1' as Reason,em.Name as BrandName{4}{5},
                CONVERT(bigint,p.ts) as ProductUpdateTime
                from AA_inventory p LEFT JOIN {6}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={7}
                left join {8}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={9} and qpf.state=1
                left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
                left join eap_EnumItem em on em.ID=p.productInfo
                where p.isSale=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                -- and p.code not in (select code from AA_inventory p where p.isSale=1 GROUP BY p.code HAVING count(1)>1)
               -- and p.name not in (select name from AA_inventory p where p.isSale=1 GROUP BY p.name HAVING count(1)>1)
                ",
                strTop,
                PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? PriceTypeTest[raldalinConfig.MktPriceType] : "0",
                PriceTypeTest.ContainsKey(raldalinConfig.CostPriceType) ? PriceTypeTest[raldalinConfig.CostPriceType] : "0",
                PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? PriceTypeTest[raldalinConfig.MktPriceType] : "0",
                Volume.IsNullOrEmpty() ? "" : Volume,
                Weight.IsNullOrEmpty() ? "" : Weight,
                "raldalin_sys_data..",
                shopID,
                "raldalin_sys_data..",
                shopID
               );
            DataTable dt = db.GetDataTable(sqlTxt);
            // A null or empty table gives a new empty list, never null.
            if (dt == null || dt.Rows.Count==0) { return new List<RaldalinProductRelations>(); }
            return dt.ToList<RaldalinProductRelations>();
        }
        /// <summary>
        /// Same columns as GetAddProduct, plus the shop's EcShopProductID and EcShopSkuID, for
        /// linked items (reason 2) with no state-2 failure. An item qualifies when its code or name
        /// differs from the relation, or its ts differs from a stored ProductUpdateTime. A relation
        /// whose ProductUpdateTime is null is picked up only by code or name changes.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string Volume = "", Weight = "";
            RaldalinExtConfig raldalinVolume = raldalinConfig.ExtInfo.Where(p => p.KeyWord == EnumIdentification.VELUMK.ToString()).FirstOrDefault();
            if (raldalinVolume != null && !raldalinVolume.KeyValue.IsNullOrEmpty())
            {
                Volume = ",p." + raldalinVolume.KeyValue + " as Volume";
            }
            RaldalinExtConfig raldalinWeight = raldalinConfig.ExtInfo.Where(p => p.KeyWord == EnumIdentification.WEIGHTK.ToString()).FirstOrDefault();
            if (raldalinWeight != null && !raldalinWeight.KeyValue.IsNullOrEmpty())
            {
                Weight = ",p." + raldalinWeight.KeyValue + " as Weight";
            }
            string strTop = "";
            if (top != 0) { strTop = "top " + top.ToString(); }
            string sqlTxt = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,p.code as barCode,p.specification as modelType,p.specification  as package,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                  CONVERT(decimal(18,4),ISNULL({1},0)) as Price, 
                CONVERT(decimal(18,4),ISNULL({2},0)) as CostPrice,
                CONVERT(decimal(18,4),ISNULL({3},0)) as mktPrice,
                '2' as Reason,em.Name as BrandName{4}{5},
                 CONVERT(bigint,p.ts) as ProductUpdateTime
            from AA_inventory p 
            LEFT JOIN {6}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={7}
            left join {8}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={9} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
            left join eap_EnumItem em on em.ID=p.productInfo
            where p.isSale=1 and qp.ErpProductID is not NULL and qpf.ErpProductID is null
            and (p.code!=qp.ErpProductNo or p.name!=qp.ErpProductName or (p.ts!=qp.ProductUpdateTime and qp.ProductUpdateTime is not null)
            )",
            strTop,
             PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? PriceTypeTest[raldalinConfig.MktPriceType] : "0",
                PriceTypeTest.ContainsKey(raldalinConfig.CostPriceType) ? PriceTypeTest[raldalinConfig.CostPriceType] : "0",
                PriceTypeTest.ContainsKey(raldalinConfig.MktPriceType) ? PriceTypeTest[raldalinConfig.MktPriceType] : "0",
                Volume.IsNullOrEmpty() ? "" : Volume,
                Weight.IsNullOrEmpty() ? "" : Weight,
                "raldalin_sys_data..",
                shopID,
                "raldalin_sys_data..",
                shopID);
            DataTable dt = db.GetDataTable(sqlTxt);
            if (dt == null || dt.Rows.Count == 0) { return new List<RaldalinProductRelations>(); }
            return dt.ToList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns this shop's relation rows whose ERP item is gone and that have no state-3
        /// failure, with the shop ids needed to remove them on the shop side. These are the same
        /// conditions as reason 3.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            string strTop = "";
            if (top != 0) { strTop = "top " + top.ToString(); }
            // shopID appears both in the ON clause and in the WHERE. The WHERE copy is what limits
            // rows to this shop, since relation rows of other shops would otherwise survive the
            // LEFT JOIN with a null p.
            string sqlTxt = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN AA_Inventory p on qp.ErpProductID=p.id and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.id is NULL and qpf.ErpProductID is null and qp.shopID={5} ",
            strTop, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(sqlTxt);
        }

        public override Dictionary<int, string> GetPriceTypeTest()
        {
            // Returns the cached instance itself, so a caller that changes it also changes the
            // expressions later queries use.
            return PriceTypeTest;
        }
        #endregion

        #region protected field

        /// <summary>
        /// Keys are price-type codes from the config, and values are SQL expressions inserted
        /// verbatim into the select lists. There is no key 1, so that type yields 0. NULLIF turns
        /// empty formula text into NULL, and the caller's ISNULL then turns it into 0: '' becomes
        /// NULL, which becomes 0.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>
                    {
                        { 0, "pp.retailPriceNew" },
                        { 2, "p.invsCost" },    //原公式
                        { 3, "NULLIF(pp.invsCost1Formula,'')" },
                        { 4, "NULLIF(pp.invsCost2Formula,'')" },
                        { 5, "NULLIF(pp.invsCost3Formula,'')" },
                        { 6, "NULLIF(pp.invsCost4Formula,'')" }
                    };
                }
                return _priceTypeTest;
            }
        }

        /// <summary>
        /// 取得所有未删除的sku编号，用作逻辑删除判断
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId">shopid</param>
        /// <returns></returns>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            // Returns the distinct SKU ids of all this shop's relation rows. IsEcDelete is not
            // filtered, so flagged rows are included too.
            string sql = string.Format(@"select distinct EcShopSkuID from {0}RaldalinProductRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            // Clears the flag on every flagged row of the shop and returns ExecSQL's result.
            string sql = string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }

        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // Null or empty input returns false and leaves all flags untouched.
            if (skuIdList == null || !skuIdList.Any()) return false;
            bool result = false;
            // Zeros are removed from the caller's own list and duplicates are dropped. If nothing
            // is left, it returns false before the reset runs.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any()) return false;
            // Because the reset comes first, the flagged set afterwards holds only the given ids
            // that exist for this shop. The reset's result is not part of the return value.
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);

            // Below 100 ids, one UPDATE runs. Otherwise the ids are cut into chunks of 100, each
            // with its own UPDATE statement, and all are sent in one ExecSQL batch. For example,
            // 250 ids give pages of 100, 100 and 50, and the empty fourth page ends the loop.
            if (skuIdList.Count < 100)
            {
                string sql = string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", "raldalin_sys_data..", shopId, string.Join(",", skuIdList));
                result = db.ExecSQL(sql);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                int pageIndex = 1;
                int pageSize = 100;
                while (true)
                {
                    var tempIdList = skuIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (tempIdList == null || !tempIdList.Any()) break;
                    sb.Append(string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", "raldalin_sys_data..", shopId, string.Join(",", tempIdList)));
                    pageIndex++;
                }
                result = db.ExecSQL(sb.ToString());
            }

            return result;
        }


        public override List<Model.CustomField.CustomFieldData> GetCustomFieldData(IDataBase db, int shopId)
        {
            // Ten fixed backup fields that can be added to the shop's list of custom fields for
            // Inventory.
            List<Model.CustomField.CustomFieldData> erpBackupFieldList = new List<Model.CustomField.CustomFieldData>();
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefnvc1", DisplayField = "存货备用1" });
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefnvc2", DisplayField = "存货备用2" });
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefnvc3", DisplayField = "存货备用3" });
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefnvc4", DisplayField = "存货备用4" });
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefnvc5", DisplayField = "存货备用5" });
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefdecm1", DisplayField = "存货备用6" });
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefdecm2", DisplayField = "存货备用7" });
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefdecm3", DisplayField = "存货备用8" });
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefdecm4", DisplayField = "存货备用9" });
            erpBackupFieldList.Add(new Model.CustomField.CustomFieldData() { DataField = "priuserdefdecm5", DisplayField = "存货备用10" });

            //附加数据，若数据表有新增字段（字段未设置），则在这里添加上
            List<Model.CustomField.CustomFieldData> erpFieldList = SyncFactory.GetConfig(shopId.ToString()).GetCustomFieldData(db, "Inventory");
            foreach (var field in erpBackupFieldList)
            {
                // A fixed field whose DisplayField matches an entry takes that entry's Label and
                // is appended, so the result can hold both entries with the same DisplayField.
                // Fixed fields with no match are left out.
                var isExsit = erpFieldList.Find(x => x.DisplayField == field.DisplayField);
                if (isExsit != null)
                {
                    field.Label = isExsit.Label;
                    erpFieldList.Add(field);
                }
            }

            return erpFieldList;
        }
        #endregion

    }
}
