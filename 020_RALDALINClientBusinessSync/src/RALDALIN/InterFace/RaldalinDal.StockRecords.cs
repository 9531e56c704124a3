/*
 * Reads and writes the RaldalinStock, RaldalinProductRelations, RaldalinProductSelect and
 * RaldalinConfig tables for one shop, as part of RaldalinDal. Every method binds its values to the
 * supplied IDataBase with AddInParam and then runs one batch through ExecSQL or GetEntity, so the
 * parameters and the SQL travel together on that object. Stock rows are looked up by one of three
 * keys: shop SKU, size and color, or ErpKWId. Each Add method deletes rows matching its key before
 * inserting, so writing replaces a row rather than adding a second one. UpdateRaldalinStock works
 * on an existing row by ID, and the delete methods clear or mark rows by shop or by product.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract partial class RaldalinDal
    {
        /// <summary>
        /// Deletes the shop's RaldalinProductSelect rows whose erpProductId is one whole item of
        /// the comma-separated list pIds; a null pIds is sent as an empty string.
        /// </summary>
        public virtual bool DeleteRaldalinSyncProduct(IDataBase db, int shopId, String pIds)
        {
		    // Wrapping both sides in commas makes the match exact per item: with pIds "12,34" the
		    // search text is ",12,34,", which contains ",34," but not ",3,". shopId is an int, so
		    // formatting it into {0} inserts only digits.
		    string sql =   "delete RaldalinProductSelect where shopId = {0} and CHARINDEX(','+erpProductId+',',','+@pIds+',') > 0;";
			sql = string.Format(sql, shopId);
            db.AddInParam("pIds", pIds ?? string.Empty);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Sets IsStop and stamps UpdateTime on every relation row of the shop that has the
        /// product's ErpProductID; no other field of product is read.
        /// </summary>
        public virtual bool UpdateProductIsStop(IDataBase db, int shopId, RaldalinProductRelations product)
        {
            string strSql = @"UPDATE [RaldalinProductRelations] SET  [UpdateTime]=@UpdateTime,[IsStop]=@IsStop
                WHERE (shopID=@shopID and ErpProductID=@ErpProductID);";
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("IsStop", product.IsStop);
            db.AddInParam("shopID", shopId);
            db.AddInParam("ErpProductID", product.ErpProductID);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Looks up the stock row keyed by product, storage, shop SKU and shop; GetFZRaldalinStock
        /// and GetSPRaldalinStock do the same with size and color, or with ErpKWId, in place of the
        /// SKU.
        /// </summary>
        public virtual RaldalinStock GetRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, string EcShopSkuID,int shopID)
        {
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("shopid", shopID);
            string strSql = "select * from raldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and EcShopSkuID=@EcShopSkuID and shopid=@shopid";
            return db.GetEntity<RaldalinStock>(strSql);
        }

        public virtual RaldalinStock GetFZRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int sizeID,int colorID,int shopID)
        {
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopid", shopID);
            db.AddInParam("ErpSizeId", sizeID);
            db.AddInParam("ErpColorId", colorID);
            string strSql = "select * from raldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and shopid=@shopid and ErpSizeId=@ErpSizeId and ErpColorId=@ErpColorId";
            return db.GetEntity<RaldalinStock>(strSql);
        }

        /// <summary>
        /// Unlike the delete in AddSPRaldalinStock, this match ignores EcShopSkuID, so rows for
        /// several SKUs under one ErpKWId can all satisfy it.
        /// </summary>
        public virtual RaldalinStock GetSPRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int erpKwId,int shopID)
        {
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopid", shopID);
            db.AddInParam("ErpKWId", erpKwId);
            string strSql = "select * from raldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and shopid=@shopid and ErpKWId=@ErpKWId ";
            return db.GetEntity<RaldalinStock>(strSql);
        }

        /// <summary>
        /// Writes one stock row by replacement: the three statements run as one batch, first
        /// removing placeholder rows of the product and storage whose EcShopSkuID is '0' or null,
        /// then any row with the same SKU, then inserting the new values. Because the row is
        /// re-inserted, CreateTime is reset on each call. state and msg come from the arguments and
        /// the rest from stock.
        /// </summary>
        public virtual bool AddRaldalinStock(IDataBase db, StockInfo stock, int state, string msg)
        {
            string productID = stock.ErpProductID;
            string storageID = stock.ErpStorageID;
            string qty = stock.Qty;

            db.AddInParam("ErpProductID", productID);
            db.AddInParam("ErpStorageID", storageID);
            db.AddInParam("EcShopSkuID", stock.EcShopSkuID);
            db.AddInParam("Qty", qty);
            db.AddInParam("ShopID", stock.shopId);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("state", state);
            db.AddInParam("msg", msg);
            db.AddInParam("RaldalinUpdateTime", stock.RaldalinUpdateTime);
            db.AddInParam("ErpCostPrice", stock.ErpCostPrice);

            // Without this delete, a row saved before the SKU was known would remain beside the
            // new SKU row for the same product and storage.
            string strSql = @"delete from  [RaldalinStock] where [ErpProductID]=@ErpProductID and [ErpStorageID]=@ErpStorageID and ([EcShopSkuID]='0' or [EcShopSkuID] is null) and [ShopID]=@ShopID ;";
            strSql += @"delete from  [RaldalinStock] where [ErpProductID]=@ErpProductID and [ErpStorageID]=@ErpStorageID and [EcShopSkuID]=@EcShopSkuID and [ShopID]=@ShopID ;";
            strSql += @"INSERT INTO [RaldalinStock] ( [ErpProductID], [ErpStorageID], [EcShopSkuID], [Qty], [ShopID], [CreateTime], [UpdateTime],[state],[msg],[RaldalinUpdateTime],[ErpCostPrice]) 
                                           VALUES (@ErpProductID, @ErpStorageID, @EcShopSkuID, @Qty, @ShopID, @CreateTime, @UpdateTime,@state,@msg,@RaldalinUpdateTime,@ErpCostPrice);";

            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Size-and-color variant: deletes the row with the same product, storage, shop, size and
        /// color, then inserts Qty with fresh times. The SKU, state and msg columns are not
        /// written.
        /// </summary>
        public virtual bool AddFZRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int sizeID, int colorID,int shopid, string Qty)
        {
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("Qty", Qty);
            db.AddInParam("ShopID", shopid);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("ErpSizeId", sizeID);
            db.AddInParam("ErpColorId", colorID);
            string strSql = @"delete from  [RaldalinStock] where [ErpProductID]=@ErpProductID and [ErpStorageID]=@ErpStorageID and [ShopID]=@ShopID and [ErpSizeId]=@ErpSizeId and [ErpColorId]=@ErpColorId;";
            strSql += @"INSERT INTO [RaldalinStock] ( [ErpProductID], [ErpStorageID], [Qty], [ShopID], [CreateTime], [UpdateTime],[ErpSizeId],[ErpColorId]) 
                                           VALUES (@ErpProductID, @ErpStorageID, @Qty, @ShopID, @CreateTime, @UpdateTime,@ErpSizeId,@ErpColorId);";

            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Variant keyed by ErpKWId; state and msg are taken from stock itself rather than from
        /// arguments, and ErpCostPrice is not among the inserted columns.
        /// </summary>
        public virtual bool AddSPRaldalinStock(IDataBase db, StockInfo stock)
        {
            db.AddInParam("ErpProductID", stock.ErpProductID);
            db.AddInParam("ErpStorageID", stock.ErpStorageID);
            db.AddInParam("EcShopSkuID", stock.EcShopSkuID);
            db.AddInParam("Qty", stock.Qty);
            db.AddInParam("ShopID", stock.shopId);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("ErpKWId", stock.ErpKWId);
            db.AddInParam("state", stock.State);
            db.AddInParam("msg", stock.Msg);
            db.AddInParam("RaldalinUpdateTime", stock.RaldalinUpdateTime);
            // Same placeholder cleanup as AddRaldalinStock. Here the exact-row delete also matches
            // on ErpKWId, so rows for other ErpKWId values with the same SKU remain.
            string strSql = @"delete from  [RaldalinStock] where [ErpProductID]=@ErpProductID and [ErpStorageID]=@ErpStorageID and ([EcShopSkuID]='0' or [EcShopSkuID] is null) and [ShopID]=@ShopID ;
                           delete from  [RaldalinStock] where [ErpProductID]=@ErpProductID and [ErpStorageID]=@ErpStorageID and [EcShopSkuID]=@EcShopSkuID and [ShopID]=@ShopID and [ErpKWId]=@ErpKWId ;
                           INSERT INTO [RaldalinStock] ( 
                                [ErpProductID], [ErpStorageID], [Qty], [ShopID], [CreateTime], [UpdateTime], [RaldalinUpdateTime], [State], [Msg], [ErpKWId], [EcShopSkuID]
                           ) VALUES (
                                @ErpProductID, @ErpStorageID, @Qty, @ShopID, @CreateTime, @UpdateTime,@RaldalinUpdateTime,@State,@Msg,@ErpKWId,@EcShopSkuID
                           );";

            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Updates row stock.ID in place, after first removing every other row of the same shop
        /// that shares its product, storage and SKU, so after the call that key is held by this row
        /// only. Qty, state, msg and RaldalinUpdateTime come from the arguments, while ErpCostPrice
        /// comes from stock.
        /// </summary>
        public virtual bool UpdateRaldalinStock(IDataBase db, RaldalinStock stock, string Qty, int state, Int64 RaldalinUpdateTime, string msg)
        {
            db.AddInParam("ID", stock.ID);
            db.AddInParam("Qty", Qty);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("RaldalinUpdateTime", RaldalinUpdateTime);
            db.AddInParam("state", state);
            db.AddInParam("msg", msg);
            db.AddInParam("ErpCostPrice", stock.ErpCostPrice);
            // The key is read from the stored row by ID, not from the stock object, so the delete
            // targets what the database holds. If no row has this ID, the variables stay null,
            // nothing is deleted and the update changes no row.
            string strSql = @"
                declare @tmpKId varchar(100);
                declare @tmpPId varchar(100);
                declare @tmpEcPId varchar(100);
                SELECT TOP 1 @tmpPId=ErpProductID,@tmpKId=ErpStorageID,@tmpEcPId=EcShopSkuID FROM RaldalinStock WHERE Id = @ID;";
            // ID!=@ID keeps the target row out of the delete, so the update that follows still
            // finds it.
            strSql += @"delete from  [RaldalinStock] where [ErpProductID]=@tmpPId and [ErpStorageID]=@tmpKId  and [EcShopSkuID]=@tmpEcPId and [ShopID]=(SELECT TOP 1 ShopID FROM RaldalinStock WHERE Id = @ID) and ID!=@ID;";
            strSql += @"update RaldalinStock set Qty=@Qty,UpdateTime=@UpdateTime,RaldalinUpdateTime=@RaldalinUpdateTime,[state]=@state,[msg]=@msg,[ErpCostPrice]=@ErpCostPrice where ID=@ID;";

            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Removes every stock row of the shop, whatever its key or State.
        /// </summary>
        public virtual bool DeleteRaldalinStock(IDataBase db, int shopID)
        {
            string strSql = "delete RaldalinStock where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// time is stored as passed. If the shop has no RaldalinConfig row, nothing is written.
        /// </summary>
        public virtual bool UpdateStorageTime(IDataBase db, int shopId, String time)
        {
            string strSql = "update RaldalinConfig set StorageTime=@StorageTime where shopID=@shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("StorageTime", time);
            return db.ExecSQL(strSql);
        }


        /// <summary>
        /// Deletes nothing despite its name: rows of the shop with State 1 get Qty and
        /// RaldalinUpdateTime set to -99999, and rows with any other State are left as they are.
        /// </summary>
        public virtual bool deleteAllStock(IDataBase db, int shopId)
        {
            string strSql = " update RaldalinStock set Qty = -99999,RaldalinUpdateTime = -99999 where shopId = @shopID and State = 1 ";
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Removes all stock rows of the product in the shop across every storage, SKU, size, color
        /// and ErpKWId; a null erpId is sent as an empty string.
        /// </summary>
        public virtual bool deleteStockByErpPId(IDataBase db, int shopId,String erpId)
        {
            string strSql = "delete from RaldalinStock where shopId=@shopID  and ErpProductID=@ErpProductID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("ErpProductID", erpId ?? string.Empty);
            return db.ExecSQL(strSql);
        }
    }
}
