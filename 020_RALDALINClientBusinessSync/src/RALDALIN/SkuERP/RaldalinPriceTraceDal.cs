/*
 * Keeps one price-trace row per shop, SKU, ERP product, ERP business type and ERP unit in
 * RaldalinPriceTrace, counting how often each was synced. Add runs Check and then Update or an
 * insert inside one transaction on the passed db, committing on success and rolling back on any
 * exception. GetList pages rows joined to product and customer relation tables.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.SkuERP
{
    using System.Data;
    using System.Data.Common;
    using System.Collections.Generic;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Model;

    using global::RALDALIN.Client.Infrastructure.Extension;


    public class RaldalinPriceTraceDal : RALDALIN.InterFace.RaldalinPriceTraceDal
    {
        /// <summary>
        /// Returns the result of Update or of the insert; any exception thrown by Check, Update or
        /// the insert is caught, rolls the transaction back and yields false, so callers see no
        /// exception.
        /// </summary>
        public override bool Add(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            try
            {
                db.BeginTransaction();
                if (this.Check(db, shopID, model))
                {
                    var result = this.Update(db, shopID, model);
                    db.CommitTransaction();
                    return result;
                }
                else
                {
                    var sql = @"
               insert into RaldalinPriceTrace(
               ErpProductID,ErpBtypeId,ErpBtypeName,ErpProductName,SkuId,ProductID,storeId,storeName,SyncQty,Price,ShopID,CreateTime,UpdateTime,ErpUnitid,ErpUnit)
                values(@ErpProductID,@ErpBtypeId,@ErpBtypeName,@ErpProductName,@SkuId,@ProductID,@storeId,@storeName,@SyncQty,@Price,@ShopID,@CreateTime,@UpdateTime,@ErpUnitid,@ErpUnit);";

                    db.AddInParam("ErpProductID", model.ErpProductID);
                    db.AddInParam("ErpBtypeId", model.ErpBtypeId);
                    db.AddInParam("ErpBtypeName", model.ErpBtypeName);
                    db.AddInParam("ErpProductName", model.ErpProductName);
                    db.AddInParam("SkuId", model.SkuId);
                    db.AddInParam("ProductID", model.ProductID);
                    db.AddInParam("storeId", model.storeId);
                    db.AddInParam("storeName", model.storeName);
                    // A new row starts with SyncQty 1 and CreateTime set to
                    // TimeHelper.MilliTimeStamp(), while UpdateTime is copied from the model.
                    db.AddInParam("SyncQty", 1);
                    db.AddInParam("Price", model.Price);
                    db.AddInParam("ShopID", shopID);
                    db.AddInParam("CreateTime", TimeHelper.MilliTimeStamp());
                    db.AddInParam("UpdateTime", model.UpdateTime);
                    db.AddInParam("ErpUnitid", model.ErpUnitId);
                    db.AddInParam("ErpUnit", model.ErpUnit);
                    var result = db.ExecSQL(sql);
                    db.CommitTransaction();
                    return result;
                }
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }
        }
        /// <summary>
        /// True when at least one row matches all five keys; these are the same columns Update uses
        /// in its where clause, so a true result means Update targets an existing row.
        /// </summary>
        public override bool Check(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            var sql = @"select count(0) from RaldalinPriceTrace  where  ErpProductID=@ErpProductID and ErpBtypeId=@ErpBtypeId and shopID=@shopID and SkuId=@SkuId and ErpUnitId=@ErpUnitId;";
            db.AddInParam("ErpProductID", model.ErpProductID);
            db.AddInParam("ErpBtypeId", model.ErpBtypeId);
            db.AddInParam("SkuId", model.SkuId);
            db.AddInParam("ErpUnitId", model.ErpUnitId);
            db.AddInParam("ShopID", shopID);
            return db.GetInt32(sql) > 0;
        }

        /// <summary>
        /// Adds 1 to SyncQty, so a row synced three times reads 3, and refreshes name, price, store
        /// and product fields; CreateTime is also reset to the current millisecond timestamp on
        /// every update.
        /// </summary>
        public override bool Update(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            var sql = @"
               update  RaldalinPriceTrace set
               ErpProductID=@ErpProductID,ErpBtypeId=@ErpBtypeId,ErpBtypeName=@ErpBtypeName,
               ErpProductName=@ErpProductName,
               SyncQty=SyncQty+1,Price=@Price,
               UpdateTime=@UpdateTime,
                CreateTime=@CreateTime,
               storeId=@storeId,
                ProductID=@ProductID
               where  SkuId=@SkuId and ErpBtypeId=@ErpBtypeId and shopID=@shopID and ErpUnitId=@ErpUnitId and ErpProductID=@ErpProductID; ";

            db.AddInParam("ErpProductID", model.ErpProductID);
            db.AddInParam("ErpBtypeId", model.ErpBtypeId);
            db.AddInParam("ErpBtypeName", model.ErpBtypeName);
            db.AddInParam("ErpProductName", model.ErpProductName);
            db.AddInParam("SkuId", model.SkuId);
            db.AddInParam("ErpUnitId", model.ErpUnitId);
            db.AddInParam("ProductID", model.ProductID);
            db.AddInParam("storeId", model.storeId);
            db.AddInParam("storeName", model.storeName);
            db.AddInParam("Price", model.Price);
            db.AddInParam("ShopID", shopID);
            db.AddInParam("UpdateTime", model.UpdateTime);
            db.AddInParam("CreateTime", TimeHelper.MilliTimeStamp());

            return db.ExecSQL(sql);
        }



        /// <summary>
        /// Pages a shop's trace rows, latest UpdateTime first with Id breaking ties, adding ERP
        /// customer, product and shop SKU numbers from the relation tables; GetListWhere is handed
        /// db and param after the fixed filters are set.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetList(IDataBase db, Dictionary<string, string> param, int shopID, int pageSize, int pageCurrent)
        {
            // shopID is placed in both join conditions so relations from other shops are not
            // matched.
            db.AddSelect(string.Format(@"RaldalinPriceTrace p LEFT JOIN RaldalinProductRelationsDetail qp on p.ErpProductID=qp.ErpProductID and p.SkuId=qp.EcShopSkuID and qp.shopID={0}
                            LEFT JOIN RaldalinCustomerRelations qc on p.storeid = qc.ecshopStoreID and qc.shopID={1}", shopID, shopID), "p.ID");
            db.ColumnNames = "qc.ErpBtypeNo,qp.ErpProductNo,qp.EcShopSkuNo,qp.EcShopSkuName,p.* ";

            db.PageSize = pageSize;
            db.SortColumnNames = "p.UpdateTime desc, p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            // Requiring qp.id and qc.id to be non-null keeps only traces that have both a product
            // relation and a customer relation for the shop, so the left joins act as inner joins.
            db.AddFilter("qp.id is not null");
            db.AddFilter("qc.id is not null");
            GetListWhere(db, param);

            int rowCount, pageCount;
            var ds = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);


            return new QueryListResult<RaldalinPriceTrace> { list = ds.ToEntitiyList<RaldalinPriceTrace>(), count = rowCount, pagecount = pageCount };
        }
    }
}
