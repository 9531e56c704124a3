/*
 * Stores returned orders fetched for a shop together with their items, and records each sync run
 * as a batch and each order's outcome as a log row. Every insert appends select @@IDENTITY to the
 * same batch, so one call both writes the row and returns its new ID, with 0 or a value below 1
 * meaning nothing came back. Logging keeps one row per order, status and shop: the public
 * AddReturnedLog looks that row up, then inserts it or bumps its sync count. The listing methods
 * build paged queries through the select, where and paging helpers of the IDataBase, filling its
 * state before GetResultToTable runs.
 */
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    /// <summary>
    /// Data access for returned orders, their sync batches and per-order logs, all kept in the
    /// raldalin_sys_data schema and always filtered by shop.
    /// </summary>
    public class RaldalinReturnedOrderDal : InterFace.RaldalinReturnedOrderDal
    { 
        #region  代码维护
        /// <summary>
        /// Sorting by ID descending puts the newest batch first, and batches with DataCount 0 are
        /// skipped.
        /// </summary>
        public override RaldalinReturnedOrderJobbatch GetJobbatch(IDataBase db, int shopID)
        {
            db.AddInParam("shopID", shopID);
            string sql = @"select ID,BeginTime,EndTime,DataCount,shopID from raldalin_sys_data.RaldalinReturnedOrderJobbatch
                           where DataCount>0 and shopID=@shopID order by ID desc";
            return db.GetEntity<RaldalinReturnedOrderJobbatch>(sql);
        }
        /// <summary>
        /// 添加批次
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="begin"></param>
        /// <param name="End"></param>
        /// <param name="DataCount"></param>
        /// <returns>返回刚插入的批次Bid</returns>
        public override int AddJobBatch(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            // Dates are written as yyyy-MM-dd HH:mm:ss, so fractional seconds are dropped. All
            // four values are placed in quotes inside the SQL text.
            string strSqlinsert = string.Format("insert into {0}RaldalinReturnedOrderJobbatch(BeginTime, EndTime, DataCount,shopID) values('{1}', '{2}', '{3}','{4}');", "raldalin_sys_data.", begin.ToString("yyyy-MM-dd HH:mm:ss"), End.ToString("yyyy-MM-dd HH:mm:ss"), DataCount, shopID);
            // Running the identity select in the same batch returns the ID just created for this
            // batch.
            strSqlinsert += "select @@IDENTITY;";
            object obj = db.ExecSQLReturnObj(strSqlinsert);
            return obj.ToInt32IfNull();
        }
        /// <summary>
        /// Matches the batch by ID alone and overwrites both counts rather than adding to them.
        /// </summary>
        public override void UpdateJobBatch(IDataBase db, int JobbatchId, int successCount, int failCount)
        {
            string sql = "update raldalin_sys_data.RaldalinReturnedOrderJobbatch set successCount=@successCount,failCount=@failCount where ID=@ID";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("ID", JobbatchId);
            db.ExecSQL(sql);
        }
        #endregion

        #region 方法
        /// <summary>
        /// Inserts a new log row with syncCount 1, with createTime and updateTime both set to now.
        /// It returns the new ID, or 0 when the statement returns nothing.
        /// </summary>
        private int AddReturnedLog(IDataBase db, RALDALINReturnedOrderLog model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data.RaldalinReturnedOrderLog(");
            // desc is bracketed because it is a SQL keyword.
            strSql.Append("ReturnedOrderId,ErpReturnedOrderId,status,content,[desc],createTime,JobbatchId,shopID,updateTime,SyncCount)");
            strSql.Append(" values (");
            strSql.Append("@ReturnedOrderId,@ErpReturnedOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,@updateTime,@SyncCount)");
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("ReturnedOrderId", model.ReturnedOrderId);
            db.AddInParam("ErpReturnedOrderId", model.ErpReturnedOrderId);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            db.AddInParam("syncCount", 1);
            db.AddInParam("shopID", model.shopID);
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
        /// <summary>
        /// Opens the shop's database when no db is passed. One log row is kept per order, status
        /// and shop. For example, an order that fails twice with the same status ends with one row
        /// whose syncCount is 2, and a later success with status 1 adds a separate row.
        /// </summary>
        public override void AddReturnedLog(int shopId, int JobbatchId, returnedOrderListResult index, string desc, int status, string erpReturnOrderNo = "", IDataBase db = null)
        {
            if (db == null)
            {
                db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            }
            string erpConfig = "";
            // The ERP number is derived from the returned order ID with an empty config string. A
            // non-empty erpReturnOrderNo replaces it.
            string _ErpOrderNo = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, shopId, erpConfig);
            if (!string.IsNullOrEmpty(erpReturnOrderNo)) _ErpOrderNo = erpReturnOrderNo;
            RALDALINReturnedOrderLog logModel = new RALDALINReturnedOrderLog()
            {
                shopID = shopId,
                ReturnedOrderId = index.returnedOrderID,
                ErpReturnedOrderId = _ErpOrderNo,
                status = status,
                content = index.GetJsonByObj(),
                desc = desc,
                JobbatchId = JobbatchId
            };
            // An ID of 0 means no matching row exists, so a new row is inserted; otherwise the
            // found ID drives the update.
            int id = GetReturnedLog(db, logModel);
            logModel.ID = id;
            if (id == 0)
            {
                AddReturnedLog(db, logModel);
            }
            else
            {
                UpdateReturnedLog(db, logModel);
            }
        }
        private int GetReturnedLog(IDataBase db, RALDALINReturnedOrderLog logModel)
        {
            // Looks up by order, status and shop, the same key that AddReturnedLog relies on to
            // keep one row per combination.
            string sql = @"select ID from raldalin_sys_data.RaldalinReturnedOrderLog where ReturnedOrderId=@ReturnedOrderId and status=@status and shopID=@shopID";
            db.AddInParam("ReturnedOrderId", logModel.ReturnedOrderId);
            db.AddInParam("status", logModel.status);
            db.AddInParam("shopID", logModel.shopID);
            return db.GetString(sql).ToInt();
        }
        private void UpdateReturnedLog(IDataBase db, RALDALINReturnedOrderLog logModel)
        {
            // Only updateTime and desc change, and syncCount is incremented in SQL. Content,
            // status and JobbatchId keep the values from the first insert.
            string sql = "update raldalin_sys_data.RaldalinReturnedOrderLog set updateTime=@updateTime,syncCount=syncCount+1,[desc]=@desc where ID=@ID";
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("ID", logModel.ID);
            db.AddInParam("desc", logModel.desc);
            db.ExecSQL(sql);
        }
        /// <summary>
        /// Inserts the order header with issync 0 and then one row per returned item. It returns
        /// false if the header insert yields no ID, or at the first item that yields none. Rows
        /// already written are not removed by this method.
        /// </summary>
        public override bool AddReturned(IDataBase db, int shopId, returnedOrderListResult index, string erpReturnOrderNo = "")
        {
            // Unlike the log method, getTH_ErpNumber is called here without a config argument. A
            // non-empty erpReturnOrderNo still overrides the result.
            string _ErpOrderNo = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, shopId);
            if (!string.IsNullOrEmpty(erpReturnOrderNo)) _ErpOrderNo = erpReturnOrderNo;

            RaldalinReturnedOrder model = new RaldalinReturnedOrder();
            model.returnedOrderID = index.returnedOrderID;
            model.erpReturnedOrderID = _ErpOrderNo;
            model.orderID = index.orderID;
            model.userCode = index.userCode;
            model.userName = index.userName;
            model.returnedFee = index.returnedFee.ToDecimal();
            model.createTime = DateTime.Now;
            model.updateTime = DateTime.Now;
            model.issync = 0;
            model.description = index.description;
            model.shopID = shopId;
            // Items are written only after the header insert has returned a positive ID.
            if (this.AddRaldalinReturnedOrder(db, model) > 0)
            {
                for (int j = 0; j < index.returnedItems.Count; j++)
                {
                    RaldalinNewReturnedOrderItems items = new RaldalinNewReturnedOrderItems();
                    items.returnedOrderID = index.returnedOrderID;
                    items.returnedItemID = index.returnedItems[j].returnedItemID;
                    // skuId is converted to an integer with ToInt before it is stored.
                    items.skuID = index.returnedItems[j].skuId.ToInt();
                    items.skuNo = index.returnedItems[j].skuNo;
                    items.skuName = index.returnedItems[j].skuName;
                    items.buyQty = index.returnedItems[j].buyQty;
                    items.alreadyReturnedQty = index.returnedItems[j].alreadyReturnedQty;
                    items.returnedQty = index.returnedItems[j].returnedQty;
                    items.returnedPrice = index.returnedItems[j].returnedPrice.ToDecimal();
                    items.returnedTotal = index.returnedItems[j].returnedTotal.ToDecimal();
                    items.shopID = model.shopID;
                    if (this.AddRaldalinRetrunedOrderItems(db, items) < 1)
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the new header ID, or 0 when nothing comes back. AddReturned treats 0 as
        /// failure.
        /// </summary>
        public override int AddRaldalinReturnedOrder(IDataBase db, RaldalinReturnedOrder model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data.RaldalinNewReturnedOrder(");
            strSql.Append("[returnedOrderID],[erpReturnedOrderID],[orderID],[userCode],[userName],[returnedFee],[issync],[createTime],[updateTime],[description],[shopID])");
            strSql.Append(" values (");
            strSql.Append("@returnedOrderID,@erpReturnedOrderID,@orderID,@userCode,@userName,@returnedFee,@issync,@createTime,@updateTime,@description,@shopID)");
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("returnedOrderID", model.returnedOrderID);
            db.AddInParam("erpReturnedOrderID", model.erpReturnedOrderID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("returnedFee", model.returnedFee);
            db.AddInParam("issync", model.issync);
            db.AddInParam("createTime", model.createTime);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("description", model.description);
            db.AddInParam("shopID", model.shopID);
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
        /// <summary>
        /// Returns the new item ID, or 0 when nothing comes back. AddReturned stops at any result
        /// below 1.
        /// </summary>
        public override int AddRaldalinRetrunedOrderItems(IDataBase db, RaldalinNewReturnedOrderItems model)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data.RaldalinNewReturnedOrderItems(");
            strSql.Append("[returnedOrderID],[returnedItemID],[skuID],[skuNo],[skuName],[buyQty],[alreadyReturnedQty],[returnedQty],[returnedPrice],[returnedTotal],[shopID])");
            strSql.Append(" values (");
            strSql.Append("@returnedOrderID,@returnedItemID,@skuID,@skuNo,@skuName,@buyQty,@alreadyReturnedQty,@returnedQty,@returnedPrice,@returnedTotal,@shopID)");
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("returnedOrderID", model.returnedOrderID);
            db.AddInParam("returnedItemID", model.returnedItemID);
            db.AddInParam("skuID", model.skuID);
            db.AddInParam("skuNo", model.skuNo);
            db.AddInParam("skuName", model.skuName);
            db.AddInParam("buyQty", model.buyQty);
            db.AddInParam("alreadyReturnedQty", model.alreadyReturnedQty);
            db.AddInParam("returnedQty", model.returnedQty);
            db.AddInParam("returnedPrice", model.returnedPrice);
            db.AddInParam("returnedTotal", model.returnedTotal);
            db.AddInParam("shopID", model.shopID);
            object obj = db.ExecSQLReturnObj(strSql.ToString());
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(obj);
            }
        }
        /// <summary>
        /// Opens its own database connection for cfg.shopID instead of taking one from the caller,
        /// and sets issync on the header row with the given ID.
        /// </summary>
        public override void UpdateReturnedOrderSyncTag(RaldalinReturnedOrder list, RaldalinConfig cfg)
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            db.AddInParam("issync", list.issync);
            db.AddInParam("ID", list.ID);
            string sql = "update raldalin_sys_data.RaldalinNewReturnedOrder set issync=@issync where ID=@ID";
            db.ExecSQL(sql);
        }
        public override List<RALDALINReturnedOrderLog> GetReturnedOrderSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {

            db.AddSelect("raldalin_sys_data.RaldalinReturnedOrderLog p ", "p.ID");
            // syncStatus comes from the first matching header found by returnedOrderID alone,
            // without a shop condition.
            db.ColumnNames = @" p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,
                           (select top 1 issync from raldalin_sys_data.RaldalinNewReturnedOrder where returnedOrderID=p.ReturnedOrderId) as syncStatus
                           ";
            // Only status 1 logs are listed. When param holds a non-empty "orderno", the listing
            // is narrowed to that exact returned order ID.
            db.AddInWhere("p.status", "1");
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddWhereByTextBox("p.ReturnedOrderId", param["orderno"], QueryOperator.Equal);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RALDALINReturnedOrderLog>();
        }
        /// <summary>
        /// Lists the shop's batches newest first, one page of pageSize rows, with the total rows
        /// and pages returned through the out parameters.
        /// </summary>
        public override List<RaldalinReturnedOrderJobbatch> GetReturnedOrderJobList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data.RaldalinReturnedOrderJobbatch p ", "p.ID");
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount,p.successCount,p.failCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinReturnedOrderJobbatch>();
        }
        public override List<RALDALINReturnedOrderLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data.RaldalinReturnedOrderLog p ", "p.ID");
            db.ColumnNames = "p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.updateTime,p.syncCount ";
            // Excludes any order that has a status 1 log for the shop. For example, an order that
            // failed and was later logged with status 1 drops out of this list.
            db.AddFilter("p.status !=1");
            // The shop ID is formatted into the subquery text, while the outer shop condition is
            // added through AddInWhere.
            db.AddFilter(string.Format("p.ReturnedOrderId not in(select ReturnedOrderId from {0}RaldalinReturnedOrderLog p1 where p1.ReturnedOrderId=p.ReturnedOrderId and p1.status=1 and p1.shopID={1})", "raldalin_sys_data.", shopId));
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddWhereByTextBox("p.ReturnedOrderId", param["orderno"], QueryOperator.Equal);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RALDALINReturnedOrderLog>();
        }

        public override List<RALDALINReturnedOrderLog> GetReturnedOrderLogList(IDataBase db, int shopId, List<string> orderIds)
        {
            string strsql = @"select p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.desc,p.createTime,p.JobbatchId,p.updateTime,p.syncCount  from  
                            raldalin_sys_data.RaldalinReturnedOrderLog p  where p.shopId=@shopId ";
            db.AddInParam("shopId", shopId.ToString());
            // A null or empty orderIds adds no order condition, so every log of the shop is read.
            if (orderIds != null && orderIds.Any())
            {
                List<string> orderIdParams = new List<string>();
                for (int i = 0; i < orderIds.Count; i++)
                {
                    // Each ID gets its own parameter. For example, two IDs give "p.ReturnedOrderId
                    // in (@orderId0,@orderId1)".
                    db.AddInParam("orderId" + i, orderIds[i]);
                    orderIdParams.Add("@orderId" + i);
                }
                db.AddFilter(" p.ReturnedOrderId in (" + string.Join(",", orderIdParams) + ") ");
            }
            DataTable dt = db.GetDataTable(strsql);
            return dt.ToEntitiyList<RALDALINReturnedOrderLog>();
        }

        #endregion
    }
}
