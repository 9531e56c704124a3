/*
 * Keeps a per-shop trace of prices pushed for each SKU, product and store combination, and clears
 * related price tables for a shop. Add works inside a transaction: Check counts rows with the same
 * SkuId, ProductID, storeId and shopID. On a hit, Update overwrites the ERP fields and price and
 * increments SyncQty; otherwise a new row starts with SyncQty 1. GetList returns one page of
 * traces that have both a product relation and a customer relation. The delete methods remove a
 * shop's trace, pre-sale or base price rows, in some cases only those marked as failed.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinPriceTraceDal : InterFace.RaldalinPriceTraceDal
    {
        /// <summary>
        /// Example: the first push for a key inserts SyncQty 1, and a second push with the same
        /// four keys goes through Update and makes it 2. Any exception rolls back and returns
        /// false, the same result as a failed ExecSQL.
        /// </summary>
        public override bool Add(IDataBase db,int shopID, RaldalinPriceTrace model)
        {
            try
            {
                db.BeginTransaction();
                if (this.Check(db, shopID, model))
                {
                    var bol = this.Update(db, shopID, model);
                    db.CommitTransaction();
                    return bol;
                }
                string sql = @"
               insert into raldalin_sys_data..RaldalinPriceTrace(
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
                db.AddInParam("SyncQty", 1);
                db.AddInParam("Price", model.Price);
                db.AddInParam("ShopID", shopID);
                // CreateTime and UpdateTime come from two separate MilliTimeStamp calls.
                db.AddInParam("CreateTime", TimeHelper.MilliTimeStamp());
                db.AddInParam("UpdateTime", TimeHelper.MilliTimeStamp());
                var flag = db.ExecSQL(sql);
                db.CommitTransaction();
                return flag;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Matches on the same four keys as Check. The ERP fields and Price take the latest values,
        /// SyncQty is incremented in SQL from its stored value, and CreateTime is kept.
        /// </summary>
        public override bool Update(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            string sql = @"
               update  raldalin_sys_data..RaldalinPriceTrace set
               ErpProductID=@ErpProductID,ErpBtypeId=@ErpBtypeId,ErpBtypeName=@ErpBtypeName,
               ErpProductName=@ErpProductName,
               SyncQty=SyncQty+1,Price=@Price,
               UpdateTime=@UpdateTime,
               storeId=@storeId,SkuId=@SkuId,ProductID=@ProductID
               where  SkuId=@SkuId and ProductID=@ProductID and storeId=@storeId and shopID=@shopID; ";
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

        public override bool Check(IDataBase db, int shopID, RaldalinPriceTrace model)
        {
            // The row counts as existing when at least one row matches; the ERP ids added as
            // parameters are not part of the match.
            string sql = "select count(0) from raldalin_sys_data..RaldalinPriceTrace  where  SkuId=@SkuId and ProductID=@ProductID  and storeId=@storeId and shopID=@shopID;";
            db.AddInParam("ErpProductID", model.ErpProductID);
            db.AddInParam("ErpBtypeId", model.ErpBtypeId);
            db.AddInParam("SkuId", model.SkuId);
            db.AddInParam("ProductID", model.ProductID);
            db.AddInParam("storeId", model.storeId);
            db.AddInParam("ShopID", shopID);
            return db.GetInt32(sql) > 0;
        }

        public override QueryListResult<RaldalinPriceTrace> GetList(IDataBase db, Dictionary<string, string> param, int shopID, int pageSize, int pageCurrent)
        {
            // Both relation joins filter on this shop. The two "id is not null" filters below turn
            // them into inner joins in effect, dropping traces that have no matching product
            // relation or customer relation.
            db.AddSelect(@"raldalin_sys_data..RaldalinPriceTrace p LEFT JOIN RaldalinProductRelations qp on p.ErpProductID=qp.ErpProductID and qp.shopID=" + shopID.ToString() + @"
                LEFT JOIN raldalin_sys_data..RaldalinCustomerRelations qc on p.storeid = qc.ecshopStoreID and qc.shopID = " + shopID.ToString(), "p.ID");
            db.ColumnNames = "qc.ErpBtypeNo,qp.ErpProductNo,qp.EcShopSkuNo,qp.EcShopSkuName,p.* ";
            db.PageSize = pageSize;
            //此处要按时间倒序查
            db.SortColumnNames = "p.UpdateTime desc, p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            db.AddFilter("qp.id is not null");
            db.AddFilter("qc.id is not null");
            GetListWhere(db, param);
            int listCount;
            int pageCount;
            var list = db.GetResultToTable(pageCurrent, out listCount, out pageCount).ToEntitiyList<RaldalinPriceTrace>();
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = list,
                count = listCount,
                pagecount = pageCount
            };
        }

        public override bool DeleteRaldalinPriceTrace(IDataBase db, int shopId)
        {
            // Removes every trace row of the shop, so later Adds start again at SyncQty 1.
            string sql = "delete from raldalin_sys_data..RaldalinPriceTrace where shopId=" + shopId.ToString();
            return db.ExecSQL(sql);
        }

        public override bool DeleteRaldalinPreSalePrice(IDataBase db, int shopId)
        {
            string sql = "delete from raldalin_sys_data..RaldalinProductPrice where shopId=" + shopId.ToString();
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Deletes the shop's RaldalinProductPrice rows in which any business column equals -1. The
        /// column names are read from sysCOLUMNs, leaving out the id and bookkeeping columns listed
        /// in the query.
        /// </summary>
        public override bool ClearRaldalinPreSalePriceUploadFail(IDataBase db, int shopId)
        {
            //删除上传失败的记录
            string sql = @"SELECT Id,name FROM raldalin_sys_data..sysCOLUMNs WHERE id =object_id('raldalin_sys_data..RaldalinProductPrice') 
                        and name not in('id','RaldalinUpdateTime','shopId','ProductRelationsID','ErpProductId');";
            DataTable bussCols = db.GetDataTable(sql);
            string fails = "";
            foreach (DataRow dr in bussCols.Rows)
            {
                if (!string.IsNullOrEmpty(fails))
                {
                    fails += " or ";
                }
                // Builds an OR chain. For example, columns P1 and P2 give " P1=-1 or  P2=-1".
                fails += $@" {dr["name"].ToString()}=-1";
            }
            // With no business columns there is nothing to test, so the method reports success
            // without deleting.
            if (string.IsNullOrEmpty(fails))
            {
                return true;
            }
            // The interpolation runs first and turns the doubled braces into {0} and {1}, which
            // string.Format then fills with shopId and the OR chain.
            sql = string.Format($@"delete from {"raldalin_sys_data.."}RaldalinProductPrice where shopId={{0}} and ({{1}})", shopId, fails);

            return db.ExecSQL(sql);
        }

        public override bool UpdateRaldalinBasePriceTime(IDataBase db, int shopId)
        {
            // Removes all base price rows of the shop, whatever their state.
            string sql = "delete raldalin_sys_data..RaldalinProductBasePrice  where shopId=" + shopId.ToString();
            return db.ExecSQL(sql);
        }

        public override bool ResetRaldalinFailBasePrice(IDataBase db, int shopId)
        {
            // Rows with state 1 stay. Rows whose state is NULL also stay, because "<>" does not
            // match NULL in SQL.
            string sql = "delete from raldalin_sys_data..RaldalinProductBasePrice where state<>1 and shopId=" + shopId.ToString();
            return db.ExecSQL(sql);
        }
    }
}
