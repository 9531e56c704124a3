/*
 * Reads ERP products joined to their Bas_PType_Item rows and to RaldalinProductRelations, builds
 * per-item SKU details and attribute lists, and writes relation rows back, replacing parts of the
 * V50 Product behaviour. GetAddProduct, GetUpdateProduct and GetProductCanNot fetch products and
 * then pass them through SetProductDetails. SetProductDetails calls GetItems, GetSkuAttrs and
 * GetSkuInfo to fill each product's items and skuAttributes. AddMoreSpecProduct and
 * UpdateMoreSpecProductSuccess then walk those items, running one SQL statement per item inside a
 * single transaction. Queries share the parameter collection of the passed IDataBase, so the order
 * of adding, executing and clearing parameters matters. Combined item codes, names and ids use 'я'
 * as a separator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Version.S3.V50;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public  class Product : V50.Product
    {
        /// <summary>
        /// Extra condition text handed unchanged to the ProductS3Helper SQL builders in
        /// GetAddProduct and GetProductCanNot; it defaults to empty.
        /// </summary>
        public string where = "";
        /// <summary>
        /// Runs the helper-built query for products to add, then enriches every row through
        /// SetProductDetails so that items and skuAttributes are filled before AddMoreSpecProduct
        /// iterates them.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            var sql = ProductS3Helper.GetAddProductSql_V50(raldalinConfig, where, shopID, top);
            var result = db.GetEntityList<RaldalinProductRelations>(sql);
            SetProductDetails(db, raldalinConfig, result);
            return result;
        }
        /// <summary>
        /// Updates one relation row per entry in product.items, all in one transaction, so either
        /// every item's row is updated or none is. Product-level fields are shared by all items,
        /// while the row is chosen by the configured shopID and the item's EcShopSkuID.
        /// </summary>
        public override bool UpdateMoreSpecProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {
            db.BeginTransaction();
            try
            {
                // The {0} slot is filled per item with either nothing or the SKU number and name
                // assignments; each assignment ends with a comma so the fixed column list still
                // parses.
                var sql = @"UPDATE [RaldalinProductRelations] SET {0}
[ErpProductNo]=@ErpProductNo, [ErpProductName]=@ErpProductName, 
[barCode]=@barCode, [unit]=@unit, [bigUnit1]=@bigUnit1, [UnitRate1]=@UnitRate1, [bigUnit2]=@bigUnit2, [UnitRate2]=@UnitRate2, [bigUnit3]=@bigUnit3,
[UnitRate3]=@UnitRate3, [MktPrice]=@MktPrice, [CostPrice]=@CostPrice, [Price]=@Price, [UpdateTime]=@UpdateTime, [state]=@state, [message]=@message,ProductUpdateTime=@ProductUpdateTime
WHERE (shopID=@shopID and EcShopSkuid=@EcShopSkuId);";
                // product.items must already hold the SKU details, normally filled by
                // SetProductDetails. If it is empty, nothing is updated and the method still
                // returns true.
                foreach (var item in product.items)
                {
                    var extendss = "";
                    // The SKU number and name are only overwritten when msg differs from this
                    // fixed literal, so an update that passes this literal leaves them as stored.
                    if (msg != "价格更新成功")
                    {
                        extendss = "[EcShopSkuNo]=@EcShopSkuNo, [EcShopSkuName]=@EcShopSkuName,";
                        db.AddInParam("EcShopSkuNo", item.EcShopSkuNo);
                        db.AddInParam("EcShopSkuName", item.EcShopSkuName);
                    }
                    db.AddInParam("ErpProductNo", product.ErpProductNo);
                    db.AddInParam("ErpProductName", product.ErpProductName);
                    db.AddInParam("barCode", product.barCode);
                    db.AddInParam("unit", product.unit);
                    db.AddInParam("bigUnit1", product.bigUnit1);
                    db.AddInParam("UnitRate1", product.UnitRate1);
                    db.AddInParam("bigUnit2", product.bigUnit2);
                    db.AddInParam("UnitRate2", product.UnitRate2);
                    db.AddInParam("bigUnit3", product.bigUnit3);
                    db.AddInParam("UnitRate3", product.UnitRate3);
                    db.AddInParam("MktPrice", product.MktPrice);
                    db.AddInParam("CostPrice", product.CostPrice);
                    db.AddInParam("Price", product.Price);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    db.AddInParam("state", product.state);
                    db.AddInParam("message", product.message);
                    db.AddInParam("shopID", qctconfig.shopID);
                    db.AddInParam("ErpProductID", product.ErpProductID);
                    db.AddInParam("EcShopSkuID", item.EcShopSkuID);
                    db.AddInParam("ProductUpdateTime", product.ProductUpdateTime);
                    // The SQL text is formatted per item because the optional assignments can
                    // differ between calls.
                    db.ExecSQL(string.Format(sql, extendss));
                    // Parameters are cleared after each statement so the next item starts with an
                    // empty parameter set and no stale SKU values.
                    db.ClearParam();
                }

                db.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from any item undoes all updates made so far in this call. The
                // caller sees false instead of an exception.
                db.RollbackTransaction();
                return false;
            }
        }
        /// <summary>
        /// Inserts a relation row for each item of the product that is not yet related for this
        /// shop and owner, all inside one transaction. It returns true even when every item was
        /// skipped.
        /// </summary>
        public override bool AddMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            db.BeginTransaction();
            try
            {
                var sql = @"INSERT INTO [RaldalinProductRelations] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification],
            [OwnerID], [OwnerNo], [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime], [shopID], [EcShopProductID],
            [barCode], [unit], [bigUnit1], [UnitRate1], [bigUnit2], [UnitRate2], [bigUnit3], [UnitRate3], [MktPrice], [CostPrice], [Price],
            [UpdateTime], [state], [message],erpcolorids,ProductUpdateTime) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@erpcolorids,@ProductUpdateTime);";
                foreach (var item in product.items)
                {
                    // The existence check adds and clears its own parameters, so it has to run
                    // before this item's insert parameters are added; otherwise its ClearParam
                    // would remove them.
                    if (CheckProductRelation(db, item.EcShopSkuID.ToString(), product.OwnerID.ToString(), qctconfig.shopID))
                    {
                        continue;
                    }
                    db.AddInParam("EcShopSkuID", item.EcShopSkuID);
                    db.AddInParam("EcShopSkuNo", item.EcShopSkuNo);
                    db.AddInParam("EcShopSkuName", item.EcShopSkuName);
                    db.AddInParam("EcShopSpecification", item.EcShopSpecification);
                    db.AddInParam("OwnerID", product.OwnerID);
                    db.AddInParam("OwnerNo", product.OwnerNo);
                    db.AddInParam("OwnerName", product.OwnerName);
                    db.AddInParam("ErpProductID", product.ErpProductID);
                    db.AddInParam("ErpProductNo", product.ErpProductNo);
                    db.AddInParam("ErpProductName", product.ErpProductName);
                    db.AddInParam("CreateTime", DateTime.Now);
                    db.AddInParam("shopID", qctconfig.shopID);
                    db.AddInParam("EcShopProductID", product.EcShopProductID);
                    db.AddInParam("barCode", product.barCode);
                    // unit is passed as its string form, while the update path passes it
                    // unchanged.
                    db.AddInParam("unit", product.unit.ToString());
                    db.AddInParam("bigUnit1", product.bigUnit1);
                    db.AddInParam("UnitRate1", product.UnitRate1);
                    db.AddInParam("bigUnit2", product.bigUnit2);
                    db.AddInParam("UnitRate2", product.UnitRate2);
                    db.AddInParam("bigUnit3", product.bigUnit3);
                    db.AddInParam("UnitRate3", product.UnitRate3);
                    db.AddInParam("MktPrice", product.MktPrice);
                    db.AddInParam("CostPrice", product.CostPrice);
                    db.AddInParam("Price", product.Price);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    db.AddInParam("state", product.state);
                    db.AddInParam("message", product.message);
                    // erpcolorids stores the item id of this SKU, which later queries join against
                    // Bas_PType_Item.ItemID.
                    db.AddInParam("erpcolorids",item.ErpColorIds);
                    db.AddInParam("ProductUpdateTime", product.ProductUpdateTime);
                    db.ExecSQL(sql);
                    db.ClearParam();
                }
                // The commit happens only after the loop, so a failure on the third item also
                // discards the first two inserts.
                db.CommitTransaction();
               
                return true;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
               
                return false;
            }
        }
       
        /// <summary>
        /// Checks for an existing relation by shop, owner and EC SKU id and returns the GetBoolean
        /// result of a select 1 query.
        /// </summary>
        public virtual bool CheckProductRelation(IDataBase db, string ecshopSkuid, string ownerId, int shopID)
        {
            // The "check" prefix keeps these names apart from parameters a caller may add later
            // for its own statement.
            db.AddInParam("checkShopID", shopID);
            db.AddInParam("checkOwnerID", ownerId);
            db.AddInParam("checkEcShopSkuID", ecshopSkuid);
            var exists = db.GetBoolean("select 1 from qctproductrelations where shopid=@checkShopID and ownerid=@checkOwnerID and ecshopskuid=@checkEcShopSkuID");
            // Clearing here wipes every parameter on db, including any a caller added beforehand.
            db.ClearParam();
            return exists;
        }
        /// <summary>
        /// Pages the products listed by the helper query for the given reason types, filtered by
        /// partial ERP number and name. rowCount receives the total match count, and the page rows
        /// are then enriched with item details.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var entityList = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount;
            var sql = ProductS3Helper.GetProductCanNotSql_S3PtypeItem(raldalinConfig, ReasonType, where);
            // y.ErpProductID is passed as the key column for the paged select built by AddSelect.
            db.AddSelect(sql, "y.ErpProductID");
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            entityList = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
            // Runs after paging, so item lookups happen only for the rows on the requested page.
            SetProductDetails(db, raldalinConfig, entityList);
            return entityList;
        }
        /// <summary>
        /// Finds ERP products, one row per product item, whose combined code equals ecShopSkuNo,
        /// together with any relation row for the shop. Only the first page of at most 10 rows is
        /// returned.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int recordCount;
            int pageCount;
            int pageIndex = 1;
            // Page size 10 with pageIndex 1 caps the result at ten matches.
            db.PageSize = 10;
            db.AddSelect($@"Bas_ptype p 
				left join Bas_PType_Item item with(nolock) on p.ItemTypeid=item.ItemTypeID
                left join Bas_PType_Price d on d.pid=p.pid and IsBaseUnitID=1
                LEFT JOIN RaldalinProductRelations qp with(nolock) on p.pid=qp.ErpProductID and (item.ItemID = qp.ErpColorIds or item.ItemID is null) and qp.shopID={shopId}"
                        , "p.pid");
            // Only rows with deleted=0 and sonnum=0 are kept.
            db.AddFilter($"deleted=0");
            db.AddFilter($"sonnum=0");
            // The shop configuration is loaded before ColumnNames because the three price columns
            // are picked from PriceTypeTest using its configured price types.
            var qctconfig = new Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(db, shopId.ToString());

            db.ColumnNames = $@"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname + ISNULL(item.FullName, '') as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    d.{PriceTypeTest[qctconfig.MktPriceType]} as MktPrice,d.{PriceTypeTest[qctconfig.PriceType]} as Price,d.{PriceTypeTest[qctconfig.CostPriceType]} as CostPrice,qp.IsSpec,qp.SpecJson ";
            db.AddInParam("ecShopSkuNo", ecShopSkuNo);
            // The item code is joined after a '-' with 'я' replaced by '-', the same form GetSkuInfo builds.
            // Example: product "P100" with item "RяL" matches "P100-R-L".
            db.AddFilter($"( p.UserCode+isnull('-'+REPLACE(item.UserCode,'я','-'),'') = @ecShopSkuNo)");
            // The ecShopSkuNo parameter is not cleared here.
            return db.GetResultToTable(pageIndex, out recordCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// Builds one attribute per item type for the product, each holding one value per row. An
        /// empty list is returned when there are no rows, when no row has an item id, or when all
        /// rows carry "-1".
        /// </summary>
        public virtual List<RaldalinProductskuAttributes> GetSkuAttrs(IDataBase db, List<RaldalinProductRelationsDetail> rows, List<PtypeItemType> ptypeItemTypes, List<PtypeItem> ptypeItems)
        {
            var skuAttrs = new List<RaldalinProductskuAttributes>();

            if (rows == null || !rows.Any())
            {
                return skuAttrs;
            }

            // Products without item types come back from GetItems with null ErpColorIds, so they
            // produce no attributes.
            if (rows.All(r => String.IsNullOrEmpty(r.ErpColorIds)))
            {
                return skuAttrs;
            }

            // A product whose rows all carry "-1" is treated like one with no items.
            if (rows.All(r => r.ErpColorIds == "-1"))
            {
                return skuAttrs;
            }

            // The type is taken from the first row only, since every row of one product shares the
            // product's item type. A matching type must exist in ptypeItemTypes.
            var typeInfo = ptypeItemTypes.FirstOrDefault(p => p.ItemTypeID == rows[0].ErpSizeIds);

            // A plain type yields a single attribute named after the type; a combined type yields
            // one attribute per listed member type that can be found.
            if (typeInfo.ReferenceItemTypeID.IsNullOrWhiteSpace())
            {
                skuAttrs.Add(new RaldalinProductskuAttributes
                {
                    attrName = typeInfo.fullname,
                    vals = new List<RaldalinProductskuAttributesVal>()
                });
            }
            else
            {
                // A combined type lists its member type ids separated by 'я'. The attributes
                // follow the order in this list.
                var typeids = typeInfo.ReferenceItemTypeID.Split('я');
                foreach (var typeid in typeids)
                {
                    var x = ptypeItemTypes.FirstOrDefault(p => p.ItemTypeID == typeid);
                    if (x != null)
                    {
                        skuAttrs.Add(new RaldalinProductskuAttributes() { attrName = x.fullname, vals = new List<RaldalinProductskuAttributesVal>() });
                    }
                }
            }

            // Each row must match an item in ptypeItems. Its 'я'-separated names and reference ids
            // are spread over the attributes by position. Example: types "Color" and "Size", with
            // item FullName "RedяL" and ReferenceItemID "11я22", add {11, Red} to Color and {22,
            // L} to Size.
            foreach (var row in rows)
            {
                var pitem = ptypeItems.FirstOrDefault(p => p.ItemID == row.ErpColorIds);
                var names = pitem.FullName.Split('я');
                // For a plain type the item's own id is the value id, and the whole FullName is
                // its single name.
                var ids = typeInfo.ReferenceItemTypeID.IsNullOrWhiteSpace() ? new[] { pitem.ItemID } : pitem.ReferenceItemID.Split('я');

                // Position i in names and ids must line up with attribute i, so an item needs at
                // least as many parts as there are attributes.
                for (var i = 0; i < skuAttrs.Count; i++)
                {
                    skuAttrs[i].vals.Add(new RaldalinProductskuAttributesVal
                    {
                        valId = ids[i],
                        valName = names[i]
                    });
                }
            }

            return skuAttrs;
        }
        /// <summary>
        /// Turns each row from GetItems into a SKU detail with its attribute list, combined SKU
        /// number and name, and a specification text. It returns an empty list when there are no
        /// rows or no row has an item id.
        /// </summary>
        public virtual List<RaldalinProductRelationsDetail> GetSkuInfo(IDataBase db, RaldalinProductRelations pitem, List<RaldalinProductRelationsDetail> rows, List<PtypeItemType> ptypeItemTypes, List<PtypeItem> ptypeItems)
        {
            var skuInfos = new List<RaldalinProductRelationsDetail>();
            if (rows == null || !rows.Any())
            {
                return skuInfos;
            }
            if (rows.All(r => String.IsNullOrEmpty(r.ErpColorIds)))
            {
                return skuInfos;
            }
            // The type comes from the first row, as in GetSkuAttrs, and must be found.
            var typeInfo = ptypeItemTypes.FirstOrDefault(p => p.ItemTypeID == rows[0].ErpSizeIds);
            foreach (var row in rows)
            {

                var attrs = new List<RaldalinProductDetailAttrs>();
                // For a plain type the single attribute uses the row's item name, code and id
                // directly.
                if (typeInfo.ReferenceItemTypeID.IsNullOrWhiteSpace())
                {
                    attrs.Add(new RaldalinProductDetailAttrs
                    {
                        attrName = typeInfo.fullname,
                        attrVal = row.ErpColorName,
                        attrValCode = row.ErpColorCode,
                        attrValId = row.ErpColorIds
                    });
                }
                else
                {
                    var typeids = typeInfo.ReferenceItemTypeID.Split('я').ToList();
                    // For a combined type the item's codes, names and reference ids are split by
                    // 'я' and paired with the member type ids by position. Each attribute name is
                    // looked up separately and stays null when the type is missing.
                    var ptypeitem = ptypeItems.FirstOrDefault(p => p.ItemID == row.ErpColorIds);
                    var usercodes = ptypeitem?.UserCode.Split('я').ToList();
                    var fullnames = ptypeitem?.FullName.Split('я').ToList();
                    var itemids = ptypeitem?.ReferenceItemID.Split('я').ToList();
                    for (var i = 0; i < typeids.Count; i++)
                    {
                        attrs.Add(new RaldalinProductDetailAttrs
                        {
                            attrName = ptypeItemTypes.FirstOrDefault(it => it.ItemTypeID == typeids[i])?.fullname,
                            attrVal = fullnames[i],
                            attrValCode = usercodes[i],
                            attrValId = itemids[i]
                        });
                    }
                }

                // Example: product "Shirt" with item name "RedяL", type names Color and Size,
                // gives EcShopSkuName "Shirt[Red-L]" and EcShopSpecification "(Color:Red;Size:L)".
                // With no item code or name, the product number and name are used unchanged.
                var info = new RaldalinProductRelationsDetail
                {
                    ErpProductID = row.ErpProductID,
                    ErpProductNo = row.ErpProductNo,
                    ErpProductName = row.ErpProductName,
                    EcShopSkuNo = row.EcShopSkuNo.IsNullOrWhiteSpace() ? row.ErpProductNo : row.ErpProductNo + "-" + row.EcShopSkuNo.Replace('я', '-'),
                    EcShopSkuName =
                        row.EcShopSkuName.IsNullOrWhiteSpace() ? row.ErpProductName : row.ErpProductName + "[" + row.EcShopSkuName.Replace('я', '-') + "]",
                    EcShopSpecification = "(" + String.Join(";", attrs.Select(a => a.attrName + ":" + a.attrVal)) + ")",
                    EcShopSkuID = row.EcShopSkuID ?? "",
                    ErpColorIds = row.ErpColorIds,
                    ErpSizeIds = row.ErpSizeIds,
                    ErpColorCode = row.ErpColorCode,
                    ErpColorName = row.ErpColorName,
                    ErpKwBarCode = null,
                    attr = attrs,
                };
                skuInfos.Add(info);
            }
            return skuInfos;
        }
        /// <summary>
        /// Uses the base query for products to update and then enriches them exactly like
        /// GetAddProduct.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            var result = base.GetUpdateProduct(db, raldalinConfig, shopID, top);
            SetProductDetails(db, raldalinConfig, result);

            return result;
        }
        /// <summary>
        /// Fills each product's item name, item code, skuAttributes and items in place. An empty or
        /// null list is left untouched.
        /// </summary>
        private void SetProductDetails(IDataBase db, RaldalinConfig raldalinConfig, List<RaldalinProductRelations> productList)
        {
            if (productList == null || !productList.Any())
            {
                return;
            }
            // All item types and all items are loaded once per call and shared by every product in
            // the list, rather than being queried per product.
            var ptypeItemTypes = db.GetDataTable($@"select ItemTypeID,fullname,iscombined,ReferenceItemTypeID from Bas_PType_ItemType(nolock)").ToEntitiyList<PtypeItemType>();
            var ptypeItems = db.GetDataTable($@"select ItemID,ItemTypeID,ReferenceItemID,FullName,UserCode from Bas_PType_Item(nolock)").ToEntitiyList<PtypeItem>();
            foreach (var pitem in productList)
            {
                // GetItems runs one query per product, keyed by its ErpProductID and the
                // configured shop.
                var items = GetItems(db, pitem.ErpProductID, raldalinConfig.shopID);
                // The item name and code come from the row whose item id equals the product's
                // ErpColorIds; they stay null when no row matches.
                pitem.itemFullName = items.FirstOrDefault(i => i.ErpColorIds == pitem.ErpColorIds)?.ErpColorName;
                pitem.itemUserCode = items.FirstOrDefault(i => i.ErpColorIds == pitem.ErpColorIds)?.ErpColorCode;
                pitem.skuAttributes = GetSkuAttrs(db, items, ptypeItemTypes, ptypeItems);
                pitem.items = GetSkuInfo(db, pitem, items, ptypeItemTypes, ptypeItems);
            }
        }

        /// <summary>
        /// Returns three tables for the shop's products related to the given EC SKU ids: product
        /// rows, enabled assist units, and base-unit rows. It returns null when no ids are given.
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            var shopId = queryParam.shopID;
            var skuIds = queryParam.skuIds;
            // This early return also keeps AddInListParams from producing an empty IN list.
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            // Each SKU id becomes its own parameter, for example three ids give
            // "@ecshopSkuId0,@ecshopSkuId1,@ecshopSkuId2", reused in all three statements.
            var ecshopSkuids = AddInListParams(db, "ecshopSkuId", skuIds);
            // Tax falls back from SaleTax to the alltaxrate user setting and then to 0. ext2 is
            // the item id, or 0 for products without items. IsDefaultUnit is 1 only for the unit
            // equal to the product's SaleUnitId.
            var sql = $@"
            select p.pid as ptypeid,p.usercode as Pusercode,p.fullname as Pfullname,p.sonnum as soncount,p.parid,p.pid as Prec,raldalin.shopID,raldalin.EcShopSkuID,
            isnull(SaleTax,isnull((select top 1 isnull(value,0) from Sys_Userconfig where ConfigName='alltaxrate'),0)) as tax,EntryCode,CostingMethod as ext1,
            BuyTax as buytax,isnull(item.ItemID,0) ext2
            from Bas_PType p with(nolock) 
            left join Bas_PType_Item item with(nolock) on p.ItemTypeid=item.ItemTypeID
             JOIN  RaldalinProductRelations raldalin with(nolock)  on p.pid=raldalin.ErpProductID and (item.ItemID = raldalin.ErpColorIds or item.ItemID is null)  and raldalin.shopID='{shopId}'
            where raldalin.shopID='{shopId}'
            and raldalin.EcShopSkuID in ({ecshopSkuids});
            
           select  p1.UId as UnitsId,p1.UnitRate as Rate,Pu.fullname as unit,p1.PID as ptypeid,p1.IsUse,
            case when p.SaleUnitId=p1.UId then 1 else 0 end as  IsDefaultUnit
            from Bas_PType_Unit_Assist p1 with(nolock) 
            left JOIN  Bas_PType_Unit pu with(nolock)  on p1.UId=pu.UId
            left join Bas_PType p with(nolock)  on p1.PID=p.PID
            where  p1.UId=pu.UId and IsUse=1 and p1.PID in (
            select p.pid 
            from Bas_PType p  with(nolock) 
             JOIN  RaldalinProductRelations raldalin with(nolock)  on p.pid=raldalin.ErpProductID and raldalin.shopID='{shopId}'
            where  raldalin.shopID='{shopId}'
            and raldalin.EcShopSkuID in ({ecshopSkuids}));

            select  p1.uid as UnitsId,p1.UnitRate as Rate,p2.baseUnitId,p1.PID as ptypeid 
            from Bas_PType_Unit_Assist p1 with(nolock) , Bas_PType p2  with(nolock) 
            where  p1.PID=p2.PID  and p2.baseUnitId=p1.UId
            and p1.PID in (
            select p.pid 
            from Bas_PType p  with(nolock) 
             JOIN  RaldalinProductRelations raldalin with(nolock)  on p.pid=raldalin.ErpProductID and raldalin.shopID='{shopId}'
            where  raldalin.shopID='{shopId}'
            and raldalin.EcShopSkuID in ({ecshopSkuids}));
            ";

            // The three result sets arrive in statement order, which the table indexes below rely
            // on.
            var ds = db.GetDataSet(sql);
            db.ClearParam();
            // Tables 0, 1 and 2 map to ptype, ptypeUnits and Ext1, in that order.
            return new PtypeQuery
            {
                ptype = ds.Tables[0],
                ptypeUnits = ds.Tables[1],
                Ext1 = ds.Tables[2]
            };
        }
        /// <summary>
        /// Returns "pid-itemId" for the relation matching the shop, owner and EC SKU id; a relation
        /// without ErpColorIds gives "pid-0".
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);

            // The join accepts either a matching item row or a product whose item type has no
            // items, so the same SKU resolves for products with and without items.
            string sql1 = @"select CONCAT( pid,'-',isnull(qr.ErpColorIds,'0')) as pid from Bas_ptype p
left join Bas_PType_Item bp on p.ItemTypeid=bp.ItemTypeid
join RaldalinProductRelations qr on qr.ErpProductID=p.PID and (qr.ErpColorIds = bp.ItemID or bp.ItemTypeid is NULL)
  where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID";

            string oldPType = db.GetString(sql1);
           

            string PtypeID;
            // When no relation is found the result is "0-2".
            if (string.IsNullOrEmpty(oldPType))
            {
                PtypeID = "0-2";
            }
            else
            {
                PtypeID = oldPType;
            }
            if (!string.IsNullOrEmpty(PtypeID))
                return PtypeID;
            return "0-1";
        }
    
        /// <summary>
        /// Pages the shop's products, one row per product item, joined to any existing relation and
        /// the base-unit price row. The total row count and page count are written back into query.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            var raldalinDal = new RALDALIN.RaldalinDal();
            var qctconfig = raldalinDal.GetRaldalinConfig(db, query.shopId.ToString());

            // The condition text is appended directly after sonnum=0 in the query below.
            var strwhere = GetProductWhereByDicWhere(db, query.dicWhere);
            // Item codes and names are returned with 'я' replaced by '-', and the three price
            // columns follow the shop's configured price types.
            var sql = $@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.pid as ErpProductID,
                                p.usercode  as ErpProductNo,
                                p.fullname as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName, 
                                d.{ PriceTypeTest[qctconfig.MktPriceType]} as MktPrice,
                                d.{ PriceTypeTest[qctconfig.PriceType]} as Price,
                                d.{ PriceTypeTest[qctconfig.CostPriceType]} as CostPrice,
                                qp.IsSpec,
                                qp.SpecJson,
                                qp.IsEcDelete,
                                p.deleted as IsStop,
                                p.Standard AS package,
								REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                REPLACE(item.FullName,'я','-')  itemFullName,
                                p.[Type] AS modelType
                            from Bas_ptype p  with(nolock)
							left join Bas_PType_Item item with(nolock) on p.ItemTypeid=item.ItemTypeID
                            left join Bas_PType_Price d with(nolock) on d.pid=p.pid and d.IsBaseUnitID=1
                            LEFT JOIN RaldalinProductRelations qp with(nolock) on p.pid=qp.ErpProductID and (item.ItemID = qp.ErpColorIds or item.ItemID is null) and qp.shopID={ query.shopId}
                            where  sonnum=0 {strwhere}";

            // The query is wrapped as derived table y, so paging and ordering work on
            // y.ErpProductID.
            db.AddSelect($"({sql})y", "y.ErpProductID");
            db.PageSize = query.pageSize;

            int pageCount;
            int recordCount;
            var data = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            // The counts are returned through query because the method's return value holds only
            // the page rows.
            query.rowCount = recordCount;
            query.pageCount = pageCount;
            return data.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Pages existing relation rows whose ERP product still exists, filtered by partial product
        /// number and name. rowCount receives the total.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var entityList = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount;
            // The shop id sits in the product join condition, not in a filter on qp.
            db.AddSelect($"RaldalinProductRelations qp LEFT JOIN Bas_ptype p on p.pid=qp.ErpProductID and qp.shopID={shopID} left join Bas_PType_Item item on item.ItemID=qp.ErpColorIds ", "qp.ErpProductID");
            // Rows whose product join found nothing are dropped here.
            db.AddFilter($"p.pid is not null");
            db.ColumnNames = "p.pid as ErpProductID,p.usercode  as ErpProductNo,p.fullname as ErpProductName,REPLACE(item.UserCode,'я','-') itemUserCode,item.ItemID ItemTypeId, REPLACE(item.FullName,'я','-')  itemFullName ";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            entityList = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
            return entityList;
        }

        /// <summary>
        /// Returns one row per product and item, or one row with null item fields for products
        /// without items. Each row carries the relation for the shop when one exists and id 0
        /// otherwise.
        /// </summary>
        public override List<RaldalinProductRelationsDetail> GetItems(IDataBase db, string erpProductIds, int shopId)
        {
            if (string.IsNullOrEmpty(erpProductIds))
            { 
                return new List<RaldalinProductRelationsDetail>();
            }
            // Accepts a comma-separated id list and strips spaces and single quotes, for example
            // "'12', 15," becomes 12 and 15.
            var idValues = erpProductIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim().Trim('\''))
                .Where(s => s.Length > 0)
                .ToList();
            if (idValues.Count == 0)
            {
                return new List<RaldalinProductRelationsDetail>();
            }
            // Each id is bound as its own parameter, and the parameters are cleared once the query
            // has run.
            var productIdParams = AddInListParams(db, "erpProductId", idValues);
            // ErpSizeIds carries the item's ItemTypeID, which GetSkuAttrs and GetSkuInfo use to
            // find the type. EcShopSkuNo and EcShopSkuName keep the raw 'я'-separated code and
            // name for GetSkuInfo.
            var sql = $@"
select isnull(a.ID,0) id,EcShopProductID,EcShopSkuID,item.UserCode EcShopSkuNo,item.FullName EcShopSkuName,OwnerNo,OwnerName,p.PID ErpProductID,
p.FullName ErpProductName,p.usercode  ErpProductNo,
    REPLACE(item.UserCode,'я','-') ErpColorCode,item.ItemID ErpColorIds,REPLACE(item.FullName,'я','-') ErpColorName,CreateTime,IsEcDelete,item.ItemTypeID ErpSizeIds
    from  Bas_PType p with(nolock)
	left join Bas_PType_Item item with(nolock) on p.ItemTypeid=item.ItemTypeID 
	left join RaldalinProductRelations a with(nolock)  on a.ErpProductID=p.PID  and a.shopID={shopId} and a.ErpColorIds= item.ItemID
                            where p.pid in({productIdParams})  ";
            var result = db.GetEntityList<RaldalinProductRelationsDetail>(sql);
            db.ClearParam();
            return result;
        }

        /// <summary>
        /// Adds one parameter per value, named prefix plus its index, and returns the comma-joined
        /// placeholders. No values give an empty string, and the caller must clear the parameters
        /// after use.
        /// </summary>
        private static string AddInListParams(IDataBase db, string prefix, IEnumerable values)
        {
            var names = new List<string>();
            foreach (var value in values)
            {
                // names.Count serves as the running index, so the names are prefix0, prefix1 and
                // so on, with no duplicates within one call.
                var name = prefix + names.Count;
                db.AddInParam(name, value);
                names.Add("@" + name);
            }
            return string.Join(",", names);
        }
    }
}
