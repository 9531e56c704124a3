/*
 * Stores and reads the product-sync state of a shop in SQL Server tables: relation rows that link
 * an ERP product to shop SKUs, their colour and size detail rows, failure records, base prices,
 * spec analysis results and a product selection list. Most methods register named parameters on
 * the IDataBase with AddInParam just before the statement that uses them, then run one batch
 * through ExecSQL or a query helper. Only UpdateMoreSpecProductSuccess opens its own transaction;
 * the other writes each run as one batch, and several first check sysobjects so they touch an
 * optional table only when it exists. The GetMax readers return the largest stored time value for
 * a shop as a long, or zero when none is stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using mars = RALDALIN.SDK.SymeVia;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract partial class RaldalinDal
    {
        /// <summary>
        /// Updates the relation row matched by shopID and ErpProductID and then, if the product
        /// carries items, replaces its detail rows. All of this runs in one transaction. Returns
        /// true only after the commit. Returns false when the update reports failure or when
        /// anything throws; in both cases the work is rolled back.
        /// </summary>
        public virtual bool UpdateMoreSpecProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {
            // The update and the delete-then-insert of the detail rows must land together, so a
            // failure part way through does not leave a product with its details removed.
            db.BeginTransaction();
            try
            {
                // The {0} placeholder takes the optional SKU columns built below. It needs the
                // trailing comma in that text so that the SET list stays valid either way.
                string sql = @"UPDATE [RaldalinProductRelations] SET {0}
[ErpProductNo]=@ErpProductNo, [ErpProductName]=@ErpProductName, 
[barCode]=@barCode, [unit]=@unit, [bigUnit1]=@bigUnit1, [UnitRate1]=@UnitRate1, [bigUnit2]=@bigUnit2, [UnitRate2]=@UnitRate2, [bigUnit3]=@bigUnit3,
[UnitRate3]=@UnitRate3, [MktPrice]=@MktPrice, [CostPrice]=@CostPrice, [Price]=@Price, [UpdateTime]=@UpdateTime, [state]=@state, [message]=@message,
[ErpColorIds]=@ErpColorIds,[ErpSizeIds]=@ErpSizeIds,[productUpdateTime]=@productUpdateTime
WHERE (shopID=@shopID and ErpProductID=@ErpProductID);";
                string setSql = "";
                // When msg equals the fixed price-update message, the shop SKU number and name are
                // left as stored. For any other message, both are overwritten with the ERP product
                // number and name.
                if (msg != "价格更新成功")
                {
                    setSql = "[EcShopSkuNo]=@EcShopSkuNo, [EcShopSkuName]=@EcShopSkuName,";
                    db.AddInParam("EcShopSkuNo", product.ErpProductNo);
                    db.AddInParam("EcShopSkuName", product.ErpProductName);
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
                // UpdateTime is the local clock at the time of the write. productUpdateTime is a
                // separate value that comes from the product.
                db.AddInParam("UpdateTime", DateTime.Now);
                db.AddInParam("state", product.state);
                db.AddInParam("message", product.message);
                db.AddInParam("shopID", qctconfig.shopID);
                db.AddInParam("ErpProductID", product.ErpProductID);
                db.AddInParam("ErpColorIds", product.ErpColorIds);
                db.AddInParam("ErpSizeIds", product.ErpSizeIds);
                db.AddInParam("productUpdateTime", product.ProductUpdateTime);

                // If the UPDATE reports failure, nothing else runs and the transaction is rolled
                // back below.
                if (db.ExecSQL(string.Format(sql, setSql)))
                {
                    string sqlDetail = @"INSERT INTO [RaldalinProductRelationsDetail] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [OwnerID], [OwnerNo],
                [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [ErpColorId], [ErpColorCode], [ErpColorName], [ErpSizeId], 
                [ErpSizeCode], [ErpSizeName], [CreateTime], [shopId],EcShopProductID) 
                 VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                  @ErpColorId,@ErpColorCode,@ErpColorName,@ErpSizeId,@ErpSizeCode,@ErpSizeName,@CreateTime,@shopId,@EcShopProductID);";

                    // Detail rows are replaced only when items is non-null and non-empty. With no
                    // items, the existing detail rows of the product stay as they were.
                    if (product.items != null && product.items.Count > 0)
                    {
                        // Parameters are added again right before each statement, so the delete
                        // and every insert in the loop get their own values.
                        db.AddInParam("ErpProductID", product.ErpProductID);
                        db.AddInParam("shopId", qctconfig.shopID);
                        // Removes every existing detail row of this product in this shop, so the
                        // loop below writes the full set fresh and duplicates do not build up.
                        db.ExecSQL("delete RaldalinProductRelationsDetail where ErpProductID=@ErpProductID and shopId=@shopId");
                        foreach (var item in product.items)
                        {
                            // Each item becomes one detail row. The row mixes product-level fields
                            // (shop product id, owner, ERP product) with the item's own SKU,
                            // colour and size fields. For example, three items give three rows
                            // with the same ErpProductID.
                            db.AddInParam("EcShopProductID", product.EcShopProductID);
                            db.AddInParam("EcShopSkuID", item.EcShopSkuID);
                            db.AddInParam("EcShopSkuNo", item.EcShopSkuNo);
                            db.AddInParam("EcShopSkuName", item.EcShopSkuName);
                            db.AddInParam("OwnerID", product.OwnerID);
                            db.AddInParam("OwnerNo", product.OwnerNo);
                            db.AddInParam("OwnerName", product.OwnerName);
                            db.AddInParam("ErpProductID", product.ErpProductID);
                            db.AddInParam("ErpProductNo", product.ErpProductNo);
                            db.AddInParam("ErpProductName", product.ErpProductName);
                            db.AddInParam("ErpColorId", item.ErpColorId);
                            db.AddInParam("ErpColorCode", item.ErpColorCode);
                            db.AddInParam("ErpColorName", item.ErpColorName);
                            db.AddInParam("ErpSizeId", item.ErpSizeId);
                            db.AddInParam("ErpSizeCode", item.ErpSizeCode);
                            db.AddInParam("ErpSizeName", item.ErpSizeName);
                            db.AddInParam("CreateTime", DateTime.Now);
                            db.AddInParam("shopId", qctconfig.shopID);
                            db.ExecSQL(sqlDetail);
                        }
                    }
                    // Commit is reached only when the relation UPDATE succeeded. The results of
                    // the detail statements are not consulted before it.
                    db.CommitTransaction();
                    return true;
                }
                else
                {
                    db.RollbackTransaction();
                    return false;
                }


            }
            catch
            {
                // Any exception inside the block, including one from a detail insert, rolls back
                // the whole unit and is reported as false.
                db.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Removes the relation row of the product for the shop. It also removes the product's
        /// detail rows, but only if the detail table exists as a user table, so shops without that
        /// table do not fail. No transaction is opened here.
        /// </summary>
        public virtual bool DeleteProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            string sql = @"delete RaldalinProductRelations where shopID=@shopID and ErpProductID=@ErpProductID;
                           IF EXISTS ( SELECT *
                                             FROM   sysobjects
                                             WHERE  id = OBJECT_ID('[RaldalinProductRelationsDetail]') AND OBJECTPROPERTY(id, 'IsUserTable') = 1 ) 
                            begin
                                delete from RaldalinProductRelationsDetail where shopID=@shopID and ERPProductId=@ErpProductID
                            end
                            ";

            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("shopID", raldalinConfig.shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Finds this shop's relation rows whose EcShopProductID is still null. Only ID and
        /// EcShopSkuID are loaded, which is enough to look up the missing id by SKU and write it
        /// back by ID with UpdateProductIsNull.
        /// </summary>
        public virtual List<RaldalinProductRelations> GetProductIsNull(IDataBase db, int shopID)
        {
            string sql = @"select ID,EcShopSkuID from RaldalinProductRelations where EcShopProductID is null and shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Runs one UPDATE per list item, keyed by ID, outside any transaction. The ExecSQL results
        /// are not collected. An empty list does nothing.
        /// </summary>
        public virtual void UpdateProductIsNull(IDataBase db, List<RaldalinProductRelations> productList)
        {
            foreach (var item in productList)
            {
                string sql = @"update RaldalinProductRelations set EcShopProductID=@EcShopProductID where ID=@ID";
                db.AddInParam("ID", item.ID);
                db.AddInParam("EcShopProductID", item.EcShopProductID);
                db.ExecSQL(sql);
            }

        }

        /// <summary>
        /// Appends a failure row every time it is called, with no duplicate check. The upsert in
        /// DeleteProductRelationAndAddProductFail is the one that avoids duplicates.
        /// </summary>
        public virtual bool AddProductFail(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            string sql = @"INSERT INTO [RaldalinProductFail] ([ErpProductID], [ShopID], [CreateTime], [state], [message]) 
                           VALUES (@ErpProductID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state", product.state);
            db.AddInParam("message", product.message);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 添加产品失败并且删除产品表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="product"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public virtual bool DeleteProductRelationAndAddProductFail(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            // Resolves the ERP product id from the shop product id first, because the price, stock
            // and failure tables below are keyed by ErpProductID.
            string sqlErpProductId = @"select ErpProductId from RaldalinProductRelations where ShopID=@shopID and EcShopProductID=@EcShopProductID;";
            db.AddInParam("shopID", raldalinConfig.shopID);
            db.AddInParam("EcShopProductID", product.EcShopProductID);
            string ErpProductID = db.GetString(sqlErpProductId);
            // No matching relation row means there is nothing to delete, and this counts as
            // success.
            if (string.IsNullOrWhiteSpace(ErpProductID))
            {
                return true;
            }
            // Deletes the relation row and the product's price, base-price, trace and stock rows.
            // RaldalinProductPrice is touched only if that table exists. It then keeps one failure
            // row per product, shop and state: it inserts the row when none exists and otherwise
            // refreshes its time and message.
            string sql = @"
                        delete from RaldalinProductRelations where ShopID=@shopID and EcShopProductID=@EcShopProductID;
                        IF EXISTS(SELECT * FROM   sysobjects WHERE  id = OBJECT_ID('[RaldalinProductPrice]') AND OBJECTPROPERTY(id, 'IsUserTable')= 1) 
                        begin
                            delete from RaldalinProductPrice where ErpProductId=@ErpProductID and shopId=@shopID
                        end;
                        delete RaldalinProductBasePrice where ErpProductID=@ErpProductID and ShopID=@shopID;
                        delete RaldalinPriceTrace where ErpProductID=@ErpProductID and ShopID=@shopID;
                        delete RaldalinStock where ErpProductID=@ErpProductID and ShopID=@shopID;
                        
                        if not exists(select 1 from RaldalinProductFail where ErpProductID=@ErpProductID and ShopID=@ShopID and state=@state)
                        begin
                            INSERT INTO [RaldalinProductFail] ([ErpProductID], [ShopID], [CreateTime], [state], [message]) 
                            VALUES (@ErpProductID,@ShopID,@CreateTime,@state,@message);
                        end
                        else
                        begin
                            update [RaldalinProductFail] set CreateTime=@CreateTime,message=@message where ErpProductID=@ErpProductID and ShopID=@ShopID and state=@state
                        end
";
            // ErpProductID here is the value looked up above, not the one on product, so the
            // deletes follow the stored relation.
            db.AddInParam("EcShopProductID", product.EcShopProductID);
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("shopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state", product.state);
            db.AddInParam("message", product.message);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears the failure rows of one ERP product in one shop, whatever their state.
        /// </summary>
        public virtual bool DeleteProductFail(IDataBase db, string ErpProductID, int shopID)
        {
            string sql = @"delete RaldalinProductFail where ErpProductID=@ErpProductID and shopID=@shopID";
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears every failure row of the shop.
        /// </summary>
        public virtual bool DeleteProductFail(IDataBase db, int shopID)
        {
            string sql = @"delete RaldalinProductFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Returns the relation row for one shop SKU, built from the table by ToEntity. Only the
        /// listed columns are selected, so the other properties of the result are not loaded from
        /// the database.
        /// </summary>
        public virtual RaldalinProductRelations GetProductBySkuId(IDataBase db, int shopID, string skuId)
        {
            db.AddInParam("shopID", shopID);
            db.AddInParam("EcShopSkuID", skuId);
            string sql = "select ID,EcShopSkuID,EcShopSkuNo,EcShopSkuName,EcShopSpecification,ErpProductID,ErpProductName,ErpProductNo from RaldalinProductRelations where shopID=@shopID and EcShopSkuID=@EcShopSkuID";
            return db.GetDataTable(sql).ToEntity<RaldalinProductRelations>();
        }
        /// <summary>
        /// The SKU ids are joined into the IN list by ToJoinSqlString, and shopID is formatted into
        /// the text as an int. The result is a list of relation rows for those SKUs.
        /// </summary>
        public virtual List<RaldalinProductRelations> GetProductBySkuIds(IDataBase db, int shopID, List<string> skuIds)
        {
            string sqlIds = skuIds.ToJoinSqlString();
            string sql = string.Format("select ID,EcShopSkuID,EcShopSkuNo,EcShopSkuName,EcShopSpecification,ErpProductID,ErpProductName,ErpProductNo from RaldalinProductRelations where shopID={0} and EcShopSkuID in ({1})", shopID, sqlIds);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// Same lookup as GetProductBySkuIds, but against the detail table. Each returned row
        /// carries the size and colour names of its SKU.
        /// </summary>
        public virtual List<RaldalinProductRelationsDetail> GetProductBySkuIdsFZ(IDataBase db, int shopID, List<string> skuIds)
        {
            string sqlIds = skuIds.ToJoinSqlString();
            string sql = string.Format(@"select 
                                EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpProductID,ErpSizeName,ErpColorName
                                from RaldalinProductRelationsDetail where shopID={0} and EcShopSkuID in ({1})", shopID, sqlIds);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelationsDetail>();
        }

        /// <summary>
        /// Upserts one base-price row keyed by ERP product, shop, unitId and shop SKU. It refuses,
        /// returning false with no write, when either the shop SKU id or the shop product id is
        /// blank.
        /// </summary>
        public virtual bool SetProductPrice(IDataBase db, RaldalinProductRelations raldalinProductRelations)
        {
            if (string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopSkuID) ||
                string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopProductID))
            {
                return false;
            }
            db.AddInParam("ErpProductID", raldalinProductRelations.ErpProductID);
            db.AddInParam("EcShopSkuID", raldalinProductRelations.EcShopSkuID);
            db.AddInParam("PriceUpdateTime", raldalinProductRelations.PriceUpdateTime);
            db.AddInParam("shopID", raldalinProductRelations.shopID);
            db.AddInParam("Price", raldalinProductRelations.Price);
            db.AddInParam("CostPrice", raldalinProductRelations.CostPrice);
            db.AddInParam("MktPrice", raldalinProductRelations.MktPrice);
            db.AddInParam("unit", raldalinProductRelations.unit);
            db.AddInParam("unitId", raldalinProductRelations.unitId);
            db.AddInParam("remark", raldalinProductRelations.remark);
            db.AddInParam("state", raldalinProductRelations.state);
            // The INSERT adds a row only when no row with the same four-part key exists. The
            // derived table's columns must stay in the same order as the column list, because
            // SELECT * maps them by position.
            string sql = @"insert into raldalinProductBasePrice(ErpProductID,unit,unitId,Price,CostPrice,MktPrice,PriceUpdateTime,shopID,remark,[state],EcShopSkuID)
                       select * from (select @ErpProductID as c1,@unit as c2,@unitId as c3,@Price as c4,@CostPrice as c5,@MktPrice as c6,
                    @PriceUpdateTime as c7,@shopID as c8,@remark as c9,@state as c10,@EcShopSkuID as c11) a
                    where NOT Exists(select Id from raldalinProductBasePrice where ErpProductID=@ErpProductID and shopID=@shopID and unitId=@unitId and EcShopSkuID=@EcShopSkuID);";
            // The UPDATE always runs after the INSERT. On a first call it rewrites the row just
            // inserted with the same values. On a later call, with say a new Price of 12.5, only
            // this UPDATE changes the stored row.
            sql += @" update raldalinProductBasePrice set Price=@Price,CostPrice=@CostPrice,MktPrice=@MktPrice,PriceUpdateTime=@PriceUpdateTime,unit=@unit,remark=@remark,[state]=@state
                        where ErpProductID=@ErpProductID and shopID=@shopID and unitId=@unitId and EcShopSkuID=@EcShopSkuID;";
            return db.ExecSQL(sql);
        }

        public virtual long GetMaxSyncProductPriceTime(IDataBase db, int shopId)
        {
            // ISNULL turns the MAX of an empty set into 0, so a shop with no base prices yields 0
            // rather than a null that Int64.Parse could not read.
            string sql = "select ISNULL(MAX(PriceUpdateTime),0) as num from RaldalinProductBasePrice where shopID=" + shopId;
            DataRow row = db.GetDataRow(sql);
            if (row != null)
            {
                // The value is read back as text and parsed, so the column must hold a whole
                // number for the parse to succeed.
                return Int64.Parse(row["num"].ToString());
            }
            return 0;
        }

        public virtual long GetMaxSyncProductUpdateTime(IDataBase db, int shopId)
        {
            // Same pattern over ProductUpdateTime of the relation rows. Rows marked -1 by
            // TriggerProductUpdate count too: if every row of a shop is marked, MAX is -1 and this
            // returns -1, not 0.
            string sql = "select ISNULL(MAX(ProductUpdateTime),0) as num from RaldalinProductRelations where shopID=" + shopId;
            DataRow row = db.GetDataRow(sql);
            if (row != null)
            {
                return Int64.Parse(row["num"].ToString());
            }
            return 0;
        }

        public virtual long GetMaxPreSalePriceUpdateTime(IDataBase db, int shopId)
        {
            // Same pattern over RaldalinUpdateTime of the per-shop product prices, with 0 when the
            // shop has none.
            string sql = "select ISNULL(MAX(RaldalinUpdateTime),0) as num from RaldalinProductPrice where shopID=" + shopId;
            DataRow row = db.GetDataRow(sql);
            if (row != null)
            {
                return Int64.Parse(row["num"].ToString());
            }
            return 0;
        }

        /// <summary>
        /// Clears the shop's relation and failure rows in one batch. Detail rows are left in place,
        /// unlike the FZ and SP variants.
        /// </summary>
        public virtual bool DeleteRaldalinProduct(IDataBase db, int shopId)
        {
            string sql = string.Format(@"
                delete from RaldalinProductRelations where shopID={0};
                delete from RaldalinProductFail where ShopID={0};", shopId);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Runs only when the RaldalinProductRelations table exists. It turns off all six product
        /// sync flags of the shop's config and then clears its relation and failure rows. Detail
        /// rows are not removed here.
        /// </summary>
        public virtual bool TryDeleteRaldalinProduct(IDataBase db, int shopId)
        {
            //如果表存在执行
            string sql = string.Format(@"IF  EXISTS ( SELECT *
                                     FROM   sysobjects
                                     WHERE  id = OBJECT_ID('[RaldalinProductRelations]') AND OBJECTPROPERTY(id, 'IsUserTable') = 1 ) 
                    begin
                        update RaldalinConfig set isSyncProduct=0,isSyncUpdateProduct=0,isSyncProductStatus=0,isSyncDeleteProduct=0,isSyncProductBasePrice=0,isSyncProductPrice=0 where shopID={0};
                        delete from RaldalinProductRelations where shopID={1};
                        delete from RaldalinProductFail where ShopID={2};
                    end", shopId, shopId, shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears relation, detail and failure rows of the shop. The SQL is the same as in
        /// DeleteRaldalinProductSP.
        /// </summary>
        public virtual bool DeleteRaldalinProductFZ(IDataBase db, int shopId)
        {
            string sql = string.Format(@"
                delete from RaldalinProductRelations where shopID={0};
                delete from RaldalinProductRelationsDetail where shopID={0};
                delete from RaldalinProductFail where ShopID={0};", shopId);
            return db.ExecSQL(sql);
        }

        public virtual bool DeleteRaldalinProductSP(IDataBase db, int shopId)
        {
            string sql = string.Format(@"
                delete from RaldalinProductRelations where shopID={0};
                delete from RaldalinProductRelationsDetail where shopID={0};
                delete from RaldalinProductFail where ShopID={0};", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Like TryDeleteRaldalinProduct, guarded by the relation table existing and turning off
        /// the six sync flags. It also clears the shop's detail rows.
        /// </summary>
        public virtual bool TryDeleteRaldalinProductFZ(IDataBase db, int shopId)
        {
            //如果表存在执行
            string sql = string.Format(@"IF  EXISTS ( SELECT *
                                     FROM   sysobjects
                                     WHERE  id = OBJECT_ID('[RaldalinProductRelations]') AND OBJECTPROPERTY(id, 'IsUserTable') = 1 ) 
                    begin
                        update RaldalinConfig set isSyncProduct=0,isSyncUpdateProduct=0,isSyncDeleteProduct=0,isSyncProductStatus=0,isSyncProductBasePrice=0,isSyncProductPrice=0 where shopID={0};
                        delete from RaldalinProductRelations where shopID={1};
                        delete from RaldalinProductRelationsDetail where shopID={2};
                        delete from RaldalinProductFail where ShopID={3};
                 END", shopId, shopId, shopId, shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Writes one spec analysis result and rejects, with false, any ErpPtypeID below 1. With
        /// isAdd, it deletes every existing row for that ErpPtypeID across all shops and then
        /// inserts the new one. Without isAdd, it updates the matching rows in place, leaving
        /// shopID and createTime as stored.
        /// </summary>
        public virtual bool AddProductAnalysis(IDataBase db, RaldalinProductSpecAIResult model, bool isAdd)
        {
            if (model.ErpPtypeID < 1)
            {
                return false;
            }
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("ErpPtypeID", model.ErpPtypeID);
            db.AddInParam("ErpPtypeNo", model.ErpPtypeNo);
            db.AddInParam("ErpPtypeName", model.ErpPtypeName);
            db.AddInParam("ErpGroupPtypeID", model.ErpGroupPtypeID);
            db.AddInParam("ErpGroupPtypeName", model.ErpGroupPtypeName);
            db.AddInParam("ErpGroupPtypeNo", model.ErpGroupPtypeNo);
            db.AddInParam("createTime", DateTime.Now);
            string sql;
            if (isAdd)
            {
                sql = "delete RaldalinProductSpecAIResult where ErpPtypeID=@ErpPtypeID;";
                sql += @"INSERT INTO [RaldalinProductSpecAIResult]
 (shopID,[ErpPtypeID], [ErpPtypeNo], [ErpPtypeName], [ErpGroupPtypeID], [ErpGroupPtypeName], [ErpGroupPtypeNo],[createTime]) 
VALUES (@shopID,@ErpPtypeID,@ErpPtypeNo,@ErpPtypeName,@ErpGroupPtypeID,@ErpGroupPtypeName,@ErpGroupPtypeNo,@createTime);";
            }
            else
            {
                sql = @"update RaldalinProductSpecAIResult set ErpPtypeID=@ErpPtypeID,ErpPtypeNo=@ErpPtypeNo,ErpPtypeName=@ErpPtypeName,ErpGroupPtypeID=@ErpGroupPtypeID
                        ,ErpGroupPtypeName=@ErpGroupPtypeName,ErpGroupPtypeNo=@ErpGroupPtypeNo
                        where ErpPtypeID=@ErpPtypeID;";
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Loads the analysis result row for one ErpPtypeID through GetEntity. It is not filtered
        /// by shop.
        /// </summary>
        public virtual RaldalinProductSpecAIResult GetProductAnalysisByPtypeId(IDataBase db, string ptypeId)
        {
            string sql = @"select * from RaldalinProductSpecAIResult where ErpPtypeID=@ErpPtypeID";
            db.AddInParam("ErpPtypeID", ptypeId);
            return db.GetEntity<RaldalinProductSpecAIResult>(sql);
        }

        /// <summary>
        /// Marks relation rows for re-sync by appending an underscore to ErpProductNo and setting
        /// ProductUpdateTime to -1. This applies to the whole shop, or to one product when
        /// ErpProductID is given. Each call appends one more underscore, so A01 becomes A01_ and
        /// then A01__.
        /// </summary>
        public virtual bool TriggerProductUpdate(IDataBase db, int shopId, string ErpProductID = null)
        {
            string sql = string.Format(@"update RaldalinProductRelations set ErpProductNo=ErpProductNo+'_',ProductUpdateTime='-1' where shopID='{0}'", shopId);
            if (!string.IsNullOrWhiteSpace(ErpProductID))
            {
                db.AddInParam("ErpProductID", ErpProductID);
                sql += " and ErpProductID=@ErpProductID";
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Pages through the shop's selected products, renaming the columns to the PtypeInfo field
        /// names. The query is wrapped as derived table y, and AddSelect is given y.PtypeID as its
        /// key. PageSize must be set before GetResultToTable reads the requested page.
        /// </summary>
        public virtual QueryListResult<PtypeInfo> GetRaldalinSyncProductList(IDataBase db, int shopId, int pageIndex, int pageSize, string keyword)
        {
            db.AddInParam("shopId", shopId);
            string sql = @"select 
                ID, erpProductId as PtypeID, erpProductNo as PUserCode, ErpProductName as PFullName, shopId 
                from RaldalinProductSelect 
                where shopId=@shopId ";

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The keyword is wrapped in % signs for a contains match on the product name. A
                // blank keyword adds no filter.
                db.AddInParam("ErpProductName", "%" + keyword + "%");
                sql += " and ErpProductName like @ErpProductName";
            }
            int pageTotal = 0;
            int count = 0;
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            DataTable table = db.GetResultToTable(pageIndex, out pageTotal, out count);
            return new QueryListResult<PtypeInfo>()
            {
                list = table.ToEntitiyList<PtypeInfo>(),
                count = pageTotal,
                pagecount = count,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// Copies the ptype rows whose id appears in the comma-separated pIds into the selection
        /// list for the shop. There is no check for rows already selected.
        /// </summary>
        public bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // Both sides are wrapped in commas so that only whole ids match. With pIds "12,5" the
            // text is ",12,5,". Ptypeid "12" gives ",12,", which is found, while "1" gives ",1,",
            // which is not.
            string sql = "insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId) " +
                  " select ptypeid, pusercode, pfullname,{0} from ptype where CHARINDEX(',' + ptypeid + ',', ',' + @pIds + ',') > 0";
            sql = string.Format(sql, shopId);
            db.AddInParam("pIds", pIds);
            return db.ExecSQL(sql);
        }
    }
}
