/*
 * Maps online-shop SKUs to ERP products, using RaldalinProductRelations for one row per product
 * and RaldalinProductRelationsDetail for one row per spec SKU, and reads ERP ids back out of those
 * maps. The three lookups filter by SKU, owner and shop id and return a single column through
 * db.GetString. AddProduct replaces a single-spec mapping with a delete-then-insert batch and then
 * calls ClearStockPriceSql for the ERP product. AddMoreSpecProduct works inside one transaction:
 * it inserts the master row only when CheckErpProduct finds none, then inserts a detail row per
 * item, and rolls back everything on any failure. Every method binds its values as named
 * parameters on the shared db object before running the SQL that uses them.
 */
using System;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract partial class RaldalinDal
    {

        /// <summary>
        /// Looks up the ERP product id mapped to a shop SKU in the master table. All three filters
        /// must match, so the same SKU under another owner or shop gives no match.
        /// </summary>
        public virtual string GetErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID,int shopId)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("OwnerID", OwnerID);
            db.AddInParam("shopId", shopId);
            string sql = "select top(1) ErpProductID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopId=@shopId";
            return db.GetString(sql);
        }

        /// <summary>
        /// Runs the same lookup as GetErpGoodsId, but against the detail table, which holds the
        /// per-spec rows written by AddMoreSpecProduct.
        /// </summary>
        public virtual string GetFZErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("OwnerID", OwnerID);
            db.AddInParam("shopId", shopId);
            string sql = "select top(1) ErpProductID from RaldalinProductRelationsDetail where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopId=@shopId";
            return db.GetString(sql);
        }


        /// <summary>
        /// Reads ErpKWId rather than ErpProductID from the detail row matched by SKU, owner and
        /// shop.
        /// </summary>
        public virtual string GetErpGoodsNorm(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("OwnerID", OwnerID);
            db.AddInParam("shopId", shopId);
            string sql = "select top(1) ErpKWId from RaldalinProductRelationsDetail where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopId=@shopId";
            return db.GetString(sql);
        }

        /// <summary>
        /// Writes a single-spec mapping for the shop given in qctconfig and returns the ExecSQL
        /// result.
        /// </summary>
        public virtual bool AddProduct(IDataBase db, RaldalinProductRelations product,RaldalinConfig qctconfig)
        {
            // A blank SKU id returns false before any parameter is added or any SQL runs.
            if (string.IsNullOrWhiteSpace(product.EcShopSkuID))
            {
                return false;
            }
            // The DELETE removes every row in this shop that shares either the SKU or the ERP
            // product id, so only the new row remains for both. Example: rows (SKU A, ERP 10) and
            // (SKU B, ERP 20) exist; adding (SKU A, ERP 20) deletes both rows and inserts one.
            // OwnerID is not part of the DELETE filter.
            string sql = @"
            DELETE FROM [RaldalinProductRelations] where (EcShopSkuID=@EcShopSkuID or ErpProductID=@ErpProductID) and shopID=@shopID;
            INSERT INTO [RaldalinProductRelations] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification],
            [OwnerID], [OwnerNo], [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime], [shopID], [EcShopProductID],
            [barCode], [unit], [bigUnit1], [UnitRate1], [bigUnit2], [UnitRate2], [bigUnit3], [UnitRate3], [MktPrice], [CostPrice], [Price],
            [UpdateTime], [state], [message],IsSpec,SpecJson,GeneralName,ApprovalNumber,PackSpec,ExpireMonth,
            Factory,GSPAttr,MedType,ProductUpdateTime) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@IsSpec,@SpecJson,@GeneralName,@ApprovalNumber,@PackSpec,@ExpireMonth,
                @Factory,@GSPAttr,@MedType,@ProductUpdateTime);";

            db.AddInParam("EcShopSkuID", product.EcShopSkuID);
            db.AddInParam("EcShopSkuNo", product.EcShopSkuNo);
            db.AddInParam("EcShopSkuName", product.EcShopSkuName);
            db.AddInParam("EcShopSpecification", product.EcShopSpecification);
            db.AddInParam("OwnerID", product.OwnerID);
            db.AddInParam("OwnerNo", product.OwnerNo);
            db.AddInParam("OwnerName", product.OwnerName);
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("ErpProductNo", product.ErpProductNo);
            db.AddInParam("ErpProductName", product.ErpProductName);
            // CreateTime and UpdateTime both take the local clock at bind time. A replaced mapping
            // keeps no earlier creation time because its old row was deleted.
            db.AddInParam("CreateTime", DateTime.Now);
            // The shop id comes from the config, not from the product, so the DELETE and the
            // INSERT are both scoped to qctconfig.shopID.
            db.AddInParam("shopID", qctconfig.shopID);
            db.AddInParam("EcShopProductID", product.EcShopProductID);
            db.AddInParam("barCode", product.barCode);
            // The unit value goes through the ToString overload from Infrastructure.Extension
            // instead of being bound directly.
            db.AddInParam("unit", product.unit.ToString("", "", 0));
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
            // ProductUpdateTime is the product's own timestamp. UpdateTime, by contrast, records
            // when this row was written.
            db.AddInParam("ProductUpdateTime", product.ProductUpdateTime);
            db.AddInParam("state", product.state);
            db.AddInParam("message", product.message);
            db.AddInParam("IsSpec", product.IsSpec);
            db.AddInParam("SpecJson", product.SpecJson);

            db.AddInParam("GeneralName", product.GeneralName);
            db.AddInParam("ApprovalNumber", product.ApprovalNumber);
            db.AddInParam("PackSpec", product.PackSpec);
            db.AddInParam("ExpireMonth", product.ExpireMonth);
            db.AddInParam("Factory", product.Factory);
            db.AddInParam("GSPAttr", product.GSPAttr);
            db.AddInParam("MedType", product.MedType);
            // The DELETE and the INSERT are sent together in one ExecSQL call.
            bool result= db.ExecSQL(sql);

            // ClearStockPriceSql is called even when ExecSQL returned false, and its outcome does
            // not change the returned value.
            ClearStockPriceSql(db, qctconfig.shopID, product.ErpProductID);
            return result;
        }

        /// <summary>
        /// 添加多规格货品
        /// </summary>
        public virtual bool AddMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            ////查询是否有主表数据，有则添加到子表，没有添加到主表和子表
            db.BeginTransaction();
            try
            {
                // CheckErpProduct is asked whether a master row already exists for this ERP
                // product, owner and shop. A null row is treated as absent, and both ids are
                // passed as strings.
                DataRow drSKU = CheckErpProduct(db, product.ErpProductID.ToString(), product.OwnerID.ToString(), qctconfig.shopID);
              

                string sql = @"INSERT INTO [RaldalinProductRelations] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification],
            [OwnerID], [OwnerNo], [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime], [shopID], [EcShopProductID],
            [barCode], [unit], [bigUnit1], [UnitRate1], [bigUnit2], [UnitRate2], [bigUnit3], [UnitRate3], [MktPrice], [CostPrice], [Price],
            [UpdateTime], [state], [message],[ErpColorIds],[ErpSizeIds],[productUpdateTime]) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@ErpColorIds,@ErpSizeIds,@productUpdateTime);";
                // For a new master row, the SKU id, number and name columns are filled from the
                // ERP product id, number and name, so the master row is keyed by the ERP product
                // rather than by any one shop SKU.
                if (drSKU == null)
                {

                    db.AddInParam("EcShopSkuID", product.ErpProductID);
                    db.AddInParam("EcShopSkuNo", product.ErpProductNo);
                    db.AddInParam("EcShopSkuName", product.ErpProductName);

                    db.AddInParam("EcShopSpecification", product.EcShopSpecification);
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
                    db.AddInParam("unit", product.unit.ToString("", "", 0));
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

                    // Unlike AddProduct, this insert carries ErpColorIds and ErpSizeIds instead of
                    // the spec and medical fields.
                    db.AddInParam("ErpSizeIds", product.ErpSizeIds);
                    db.AddInParam("ErpColorIds", product.ErpColorIds);
                    db.AddInParam("productUpdateTime", product.ProductUpdateTime);
                }
                // When a master row already exists, nothing is bound or inserted here and the
                // method goes straight to the detail rows.
                if (drSKU == null)
                {
                    // A failed master insert rolls back and returns false before any detail row is
                    // attempted.
                    if (!db.ExecSQL(sql))
                    {
                        db.RollbackTransaction();
                        return false;
                    }
                }


                string sqldetail = @"INSERT INTO [RaldalinProductRelationsDetail] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [OwnerID], [OwnerNo],
                [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [ErpColorId], [ErpColorCode], [ErpColorName], [ErpSizeId], 
                [ErpSizeCode], [ErpSizeName], [CreateTime], [shopId],[EcShopProductID]) 
                 VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                  @ErpColorId,@ErpColorCode,@ErpColorName,@ErpSizeId,@ErpSizeCode,@ErpSizeName,@CreateTime,@shopId,@EcShopProductID);";

                // A null or empty items list adds no detail rows. The commit then keeps only the
                // master insert, or nothing at all if the master already existed.
                if (product.items != null && product.items.Count > 0)
                {
                    foreach (RaldalinProductRelationsDetail gs in product.items)
                    {
                        // One blank SKU id in any item rolls back the whole transaction, including
                        // the master row and earlier detail rows. Example: with three items where
                        // the second is blank, the first detail insert and any new master insert
                        // are undone and false is returned.
                        if (string.IsNullOrWhiteSpace(gs.EcShopSkuID))
                        {
                            db.RollbackTransaction();
                            return false;
                        }
                        db.AddInParam("EcShopSkuID", gs.EcShopSkuID);
                        db.AddInParam("EcShopSkuNo", gs.EcShopSkuNo);
                        db.AddInParam("EcShopSkuName", gs.EcShopSkuName);

                        // Owner and ERP product fields come from the parent product, so every
                        // detail row points at the same ERP product. Only the SKU, color and size
                        // values vary per item.
                        db.AddInParam("OwnerID", product.OwnerID);
                        db.AddInParam("OwnerNo", product.OwnerNo);
                        db.AddInParam("OwnerName", product.OwnerName);
                        db.AddInParam("ErpProductID", product.ErpProductID);
                        db.AddInParam("ErpProductNo", product.ErpProductNo);
                        db.AddInParam("ErpProductName", product.ErpProductName);
                        db.AddInParam("ErpColorId", gs.ErpColorId);
                        db.AddInParam("ErpColorCode", gs.ErpColorCode);
                        db.AddInParam("ErpColorName", gs.ErpColorName);
                        db.AddInParam("ErpSizeId", gs.ErpSizeId);
                        db.AddInParam("ErpSizeCode", gs.ErpSizeCode);
                        db.AddInParam("ErpSizeName", gs.ErpSizeName);
                        db.AddInParam("CreateTime", DateTime.Now);
                        db.AddInParam("shopId", qctconfig.shopID);
                        db.AddInParam("EcShopProductID", product.EcShopProductID);
                        // Each item is its own ExecSQL call inside the transaction, and the first
                        // failing insert undoes all earlier ones.
                        if (!db.ExecSQL(sqldetail))
                        {
                            db.RollbackTransaction();
                            return false;
                        }

                    }
                }
                // The commit is reached only after the master step and every detail insert have
                // succeeded.
                db.CommitTransaction();
                return true;
            }
            catch (System.Exception)
            {
                // Any exception from the lookup or the inserts is caught, rolled back and reported
                // as false, so callers see no exception details.
                db.RollbackTransaction();
                return false;
            }            
        }


    }
}
