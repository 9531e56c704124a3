/*
 * Keeps a per-shop price trace, one row per SkuId, ProductID and storeId, counting how many times
 * a price was synced, and clears price-related tables for a shop. Add runs Check inside a
 * transaction and then either calls Update, which increments SyncQty, or inserts a new row
 * starting at SyncQty 1. GetList pages the trace rows and keeps only those whose product and store
 * have matching relation rows. The delete methods remove whole-shop or failed rows from the price
 * trace, price list and base price tables.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RaldalinPriceTraceDal : InterFace.RaldalinPriceTraceDal
    {
        public override bool Add(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            // Check, then Update or the insert, all run inside one transaction, so the existence
            // test and the write are committed together.
            try
            {
                db.BeginTransaction();
                // An existing row for the same SkuId, ProductID, storeId and shop is updated in
                // place, with SyncQty going up by one, instead of being inserted again.
                if (Check(db, shopID, model))
                {
                    var res = Update(db, shopID, model);
                    db.CommitTransaction();
                    return res;
                }

                string sql =
               @"
               insert into raldalin_sys_data.RaldalinPriceTrace(
               ErpProductID,ErpBtypeId,ErpBtypeName,ErpProductName,SkuId,ProductID,storeId,storeName,SyncQty,Price,ShopID,CreateTime,UpdateTime)
                values(@ErpProductID,@ErpBtypeId,@ErpBtypeName,@ErpProductName,@SkuId,@ProductID,@storeId,@storeName,@SyncQty,@Price,@ShopID,@CreateTime,@UpdateTime);";

                db.AddInParam("ErpProductID", model.ErpProductID);
                db.AddInParam("ErpBtypeId", model.ErpBtypeId);
                db.AddInParam("ErpBtypeName", model.ErpBtypeName);
                db.AddInParam("ErpProductName", model.ErpProductName);
                db.AddInParam("SkuId", model.SkuId);
                db.AddInParam("ProductID", model.ProductID);
                db.AddInParam("storeId", model.storeId);
                db.AddInParam("storeName", model.storeName);
                // A new trace row starts its sync count at 1; every later save through Update
                // raises it by one, e.g. a third save leaves SyncQty at 3.
                db.AddInParam("SyncQty", 1);
                db.AddInParam("Price", model.Price);
                db.AddInParam("ShopID", shopID);
                // Both times are millisecond timestamps from TimeHelper, so they are numbers, not
                // date values.
                db.AddInParam("CreateTime", TimeHelper.MilliTimeStamp());
                db.AddInParam("UpdateTime", TimeHelper.MilliTimeStamp());
                var res1 = db.ExecSQL(sql);
                db.CommitTransaction();
                return res1;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool Update(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            // The WHERE matches on SkuId, ProductID, storeId and shopID, the same keys Check uses,
            // so the row Check finds is the row this statement updates.
            string sql =
              @"
               update  raldalin_sys_data.RaldalinPriceTrace set
               ErpProductID=@ErpProductID,ErpBtypeId=@ErpBtypeId,ErpBtypeName=@ErpBtypeName,
               ErpProductName=@ErpProductName,
               SyncQty=SyncQty+1,Price=@Price,
               UpdateTime=@UpdateTime,
               storeId=@storeId,SkuId=@SkuId,ProductID=@ProductID
               where  SkuId=@SkuId and ProductID=@ProductID and storeId=@storeId and shopID=@shopID; ";

            // Besides the key columns in the WHERE clause, this sets the ERP product and unit
            // fields, Price and UpdateTime; CreateTime is left as it was.
            db.AddInParam("ErpProductID", model.ErpProductID);
            db.AddInParam("ErpBtypeId", model.ErpBtypeId);
            db.AddInParam("ErpBtypeName", model.ErpBtypeName);
            db.AddInParam("ErpProductName", model.ErpProductName);
            db.AddInParam("SkuId", model.SkuId);
            db.AddInParam("ProductID", model.ProductID);
            db.AddInParam("storeId", model.storeId);
            db.AddInParam("storeName", model.storeName);
            db.AddInParam("Price", model.Price);
            db.AddInParam("ShopID", shopID);
            db.AddInParam("UpdateTime", TimeHelper.MilliTimeStamp());
            return db.ExecSQL(sql);

        }

        /// <summary>
        /// 存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool Check(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            string sql = @"select count(0) from raldalin_sys_data.RaldalinPriceTrace  where  SkuId=@SkuId and ProductID=@ProductID  and storeId=@storeId and shopID=@shopID;";
            db.AddInParam("ErpProductID", model.ErpProductID);
            db.AddInParam("ErpBtypeId", model.ErpBtypeId);
            db.AddInParam("SkuId", model.SkuId);
            db.AddInParam("ProductID", model.ProductID);
            db.AddInParam("storeId", model.storeId);
            db.AddInParam("ShopID", shopID);
            // Returns true when at least one row matches the four keys, which is the condition Add
            // uses to pick Update over insert.
            return db.GetInt32(sql) > 0;

        }

        /// <summary>
        /// 查询价格跟踪
        /// </summary>
        /// <param name="param">参数</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetList(IDataBase db, Dictionary<string, string> param, int shopID, int pageSize, int pageCurrent)
        {
            //左联查询
            db.AddSelect(RaldalinTableName.RaldalinSysDatabase + "RaldalinPriceTrace p LEFT JOIN RaldalinProductRelations qp on p.ErpProductID=qp.ErpProductID and qp.shopID=" + shopID + @"
                LEFT JOIN " + RaldalinTableName.RaldalinSysDatabase + "RaldalinCustomerRelations qc on p.storeid = qc.ecshopStoreID and qc.shopID = " + shopID, "p.ID");
            // qc.ErpBtypeNo, qp.ErpProductNo, qp.EcShopSkuNo and qp.EcShopSkuName come from the
            // two joined relation tables and are returned with every column of the trace row.
            db.ColumnNames = "qc.ErpBtypeNo,qp.ErpProductNo,qp.EcShopSkuNo,qp.EcShopSkuName,p.* ";
            db.PageSize = pageSize;
            // Newest updates come first, and Id descending breaks ties between rows with the same
            // UpdateTime.
            db.SortColumnNames = "p.UpdateTime desc, p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            // Requiring qp.id and qc.id to be non-null drops trace rows whose product or store has
            // no relation row for this shop, so the left joins act as inner joins.
            db.AddFilter("qp.id is not null");
            db.AddFilter("qc.id is not null");
            // Adds the caller's extra filters from param to the same db before the page is
            // fetched.
            GetListWhere(db, param);
            // pageCurrent selects the page; count and pagecount come back through out parameters
            // and are returned with the page's rows.
            var dt = db.GetResultToTable(pageCurrent, out int count, out int pagecount);
            return new QueryListResult<RaldalinPriceTrace>() { list = dt.ToEntitiyList<RaldalinPriceTrace>(), count = count, pagecount = pagecount };
        }

        /// <summary>
        /// 清除全部价格跟踪
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool DeleteRaldalinPriceTrace(IDataBase db, int shopId)
        {
            // Deletes every trace row for the shop.
            string sql = "delete from raldalin_sys_data.RaldalinPriceTrace where shopId=" + shopId;
            return db.ExecSQL(sql);
        }

        #region 清除价目表、基础价格
        /// <summary>
        /// 清除全部价目表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool DeleteRaldalinPreSalePrice(IDataBase db, int shopId)
        {
            // Removes every price list row for the shop.
            string sql = $@"delete from {RaldalinTableName.RaldalinSysDatabase}RaldalinProductPrice where shopId=" + shopId;
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清除上传失败的价目表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ClearRaldalinPreSalePriceUploadFail(IDataBase db, int shopId)
        {
            // Lists the price columns of RaldalinProductPrice by leaving out the key and
            // bookkeeping columns, so the filter below follows whatever price columns the table
            // has.
            string sqlQuery = $@"SELECT COLUMN_NAME AS name FROM information_schema.COLUMNS WHERE TABLE_SCHEMA='raldalin_sys_data' AND TABLE_NAME='RaldalinProductPrice' 
                        and COLUMN_NAME not in('id','RaldalinUpdateTime','shopId','ProductRelationsID','ErpProductId');";
            DataTable dtUploadOrRebuildState = db.GetDataTable(sqlQuery);
            string wherePriceInIds = "";
            foreach (DataRow dr in dtUploadOrRebuildState.Rows)
            {
                if (wherePriceInIds != "")
                {
                    wherePriceInIds += " or ";
                }
                // Builds one OR chain, e.g. price columns X and Y give " X=-1 or  Y=-1", so a row
                // is deleted when any of its price columns holds -1.
                wherePriceInIds += $@" {dr["name"].ToString()}=-1";
            }
            if (string.IsNullOrEmpty(wherePriceInIds))
            {
                // With no price columns there is nothing to test, and the method reports success
                // without deleting anything.
                return true;
            }
            sqlQuery = $"delete from {RaldalinTableName.RaldalinSysDatabase}RaldalinProductPrice where shopId={shopId} and ({wherePriceInIds})";
            return db.ExecSQL(sqlQuery);
        }

        /// <summary>
        /// 清除全部基础价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool UpdateRaldalinBasePriceTime(IDataBase db, int shopId)
        {
            // Deletes every base price row for the shop rather than updating a time value.
            string sql = "delete from raldalin_sys_data.RaldalinProductBasePrice  where shopId=" + shopId;
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 重置云同步商品基础价格失败数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetRaldalinFailBasePrice(IDataBase db, int shopId)
        {
            // Keeps rows whose state is 1 and deletes the rest for the shop.
            string sql = "delete from raldalin_sys_data.RaldalinProductBasePrice where state<>1 and shopId=" + shopId;
            return db.ExecSQL(sql);
        }
        #endregion

    }

}
