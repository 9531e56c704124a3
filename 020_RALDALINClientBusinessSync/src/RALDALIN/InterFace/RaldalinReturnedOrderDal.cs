/*
 * Data access for returned orders pulled from an API and written toward an ERP, using SQL
 * statements on a per-shop IDataBase. AddReturned stores a returned-order header and its items,
 * while the public AddReturnedLog records one log row per returned order and status, updating that
 * row on later attempts instead of adding another. Job batch rows track each import run, with
 * counts filled in later by UpdateJobBatch. The paged list methods feed views of batches,
 * successful logs and failed logs. Each method binds its parameters with AddInParam before
 * executing its SQL on the same db object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// Abstract base whose members are all virtual, so a derived data class can replace any single
    /// query while keeping the rest.
    /// </summary>
    public abstract class RaldalinReturnedOrderDal
    {
        /// <summary>
        /// 获取订单导入批次
        /// </summary>
        public virtual RaldalinReturnedOrderJobbatch GetJobbatch(IDataBase db, int shopID)
        {
            // The shopID parameter is bound before the SQL text exists; the query refers to it as
            // @shopID.
            db.AddInParam("shopID", shopID);
            // Only batches that imported at least one row qualify, and they are ordered with the
            // highest ID first.
            String sqlStr = @"select ID,BeginTime,EndTime,DataCount,shopID from RaldalinReturnedOrderJobbatch
                           where DataCount>0 and shopID=@shopID order by ID desc";
            return db.GetEntity<RaldalinReturnedOrderJobbatch>(sqlStr); ;
        }       
        /// <summary>
        /// 增加订单导入批次
        /// </summary>
        public virtual int AddJobBatch(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            // DataCount is fixed at insert time; successCount and failCount are not set here and
            // are written afterwards by UpdateJobBatch.
            String sqlStr = @"insert into RaldalinReturnedOrderJobbatch(BeginTime, EndTime, DataCount,shopID) values(@BeginTime, @EndTime, @DataCount,@shopID);";
            // Begin and end times are bound as formatted "yyyy-MM-dd HH:mm:ss" strings, not as
            // DateTime values.
            db.AddInParam("BeginTime", begin.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndTime", End.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("DataCount", DataCount);
            db.AddInParam("shopID", shopID);
            // The identity query is appended to the same batch, so executing it returns the new
            // batch ID, which callers pass to UpdateJobBatch and the log methods.
            sqlStr += @"select @@IDENTITY;";
            return db.ExecSQLReturnObj(sqlStr).ToInt32IfNull();
        }
        /// <summary>
        /// 更新订单批次状态
        /// </summary>
        public virtual void UpdateJobBatch(IDataBase db, int JobbatchId,int successCount, int failCount)
        {
            // Overwrites both counters on every call rather than adding to them, so the caller
            // must pass the final totals for the batch.
            string sql = "update RaldalinReturnedOrderJobbatch set successCount=@successCount,failCount=@failCount where ID=@ID";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("ID", JobbatchId);
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加订单日志
        /// </summary>
        protected virtual int AddReturnedLog(IDataBase db, RALDALINReturnedOrderLog model)
        {
            // Inserts a new log row and returns its identity; it is reached from the public
            // overload only when GetReturnedLog finds no row with the same order, status and shop.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinReturnedOrderLog(");
            strSql.Append("ReturnedOrderId,ErpReturnedOrderId,status,content,[desc],createTime,JobbatchId,shopID,updateTime,SyncCount)");
            strSql.Append(" values (");
            strSql.Append("@ReturnedOrderId,@ErpReturnedOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,@updateTime,@SyncCount)");
            strSql.Append(";select @@IDENTITY");

            db.AddInParam("ReturnedOrderId", model.ReturnedOrderId);
            db.AddInParam("ErpReturnedOrderId", model.ErpReturnedOrderId);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            // createTime and updateTime both take the current local time, not values from the
            // model.
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);

            // The first log row for an order and status always starts with a sync count of 1;
            // UpdateReturnedLog raises it on each later attempt.
            db.AddInParam("syncCount", 1);
            db.AddInParam("shopID", model.shopID);
            object result = db.ExecSQLReturnObj(strSql.ToString());
            // A null result from the identity query is reported as 0, the value callers read as
            // "not inserted".
            if (result == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Records the outcome of one returned order as an upsert, keyed by returned order ID,
        /// status and shop. When no db is passed, one is opened for the shop from its ID. For
        /// example, a second failure with the same status for the same order does not add a row; it
        /// raises syncCount and replaces desc on the existing row.
        /// </summary>
        public virtual void AddReturnedLog(int shopId, int JobbatchId, returnedOrderListResult index, string desc, int status, string erpReturnOrderNo = "", IDataBase db = null)
        {
            if (db == null)
            {
                db = DataBaseHelper.GetDB(shopId.ToString());
            }

            var res = "";
            // Derives the ERP return number from the API's returned order ID and shop.
            var erpOrderNo = ERP.Version.OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, shopId, res);

            // A non-empty erpReturnOrderNo replaces the derived number; an empty string keeps it.
            if (!string.IsNullOrEmpty(erpReturnOrderNo))//可能需要自定义批次单号
            {
                erpOrderNo = erpReturnOrderNo;
            }

            // content holds the whole API record serialized by GetJsonByObj, so the log keeps the
            // original input.
            RALDALINReturnedOrderLog logModel = new RALDALINReturnedOrderLog
            {
                shopID = shopId,
                ReturnedOrderId = index.returnedOrderID,
                ErpReturnedOrderId = erpOrderNo,
                status = status,
                content = index.GetJsonByObj(),
                desc = desc,
                JobbatchId = JobbatchId
            };

            // The lookup ID is stored on the model before branching, because UpdateReturnedLog
            // targets the row by logModel.ID.
            var logId = GetReturnedLog(db, logModel);
            logModel.ID = logId;
            if (logId == 0)
            {
                AddReturnedLog(db, logModel);
            }
            else
            {
                UpdateReturnedLog(db, logModel);
            }
        }

        /// <summary>
        /// 获取订单日志是否存在
        /// </summary>
        protected virtual int GetReturnedLog(IDataBase db, RALDALINReturnedOrderLog logModel)
        {
            // Match on order, status and shop only, so each distinct status of the same order gets
            // its own log row.
            String sqlStr = "select ID from RaldalinReturnedOrderLog where ReturnedOrderId=@ReturnedOrderId and status=@status and shopID=@shopID";
            db.AddInParam("ReturnedOrderId", logModel.ReturnedOrderId);
            db.AddInParam("status", logModel.status);
            db.AddInParam("shopID", logModel.shopID);
            // The caller treats 0 as no matching row.
            return db.GetString(sqlStr).ToInt();
        }

        /// <summary>
        /// Writes one returned order and its items, returning true only when the header and every
        /// item insert yield an ID above 0. An empty item list stores only the header and returns
        /// true.
        /// </summary>
        public virtual bool AddReturned(IDataBase db, int shopId, returnedOrderListResult index, string erpReturnOrderNo = "")
        {
            // This call passes two arguments, unlike the three-argument call used when logging, so
            // the number is derived the same way only if both overloads agree.
            var ThNumberNew = ERP.Version.OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, shopId);
            if (!string.IsNullOrEmpty(erpReturnOrderNo))//可能需要自定义批次单号
            {
                ThNumberNew = erpReturnOrderNo;
            }
            RaldalinReturnedOrder orderItme = new RaldalinReturnedOrder();
            orderItme.returnedOrderID = index.returnedOrderID;
            orderItme.erpReturnedOrderID = ThNumberNew;
            orderItme.orderID = index.orderID;
            orderItme.userCode = index.userCode;
            orderItme.userName = index.userName;
            // Fee and price fields arrive as values converted here with ToDecimal before storage.
            orderItme.returnedFee = index.returnedFee.ToDecimal();
            orderItme.createTime = DateTime.Now;
            orderItme.updateTime = DateTime.Now;
            // New orders are stored with issync 0; UpdateReturnedOrderSyncTag later sets the
            // value.
            orderItme.issync = 0;
            orderItme.description = index.description;
            orderItme.shopID = shopId;
            // Items are inserted only when the header insert returned an identity above 0.
            if (AddRaldalinReturnedOrder(db, orderItme) > 0)
            {
                for (int j = 0; j < index.returnedItems.Count; j++)
                {
                    RaldalinNewReturnedOrderItems detailItme = new RaldalinNewReturnedOrderItems();
                    // Items link to the header by the API's returnedOrderID, not by the new header
                    // identity.
                    detailItme.returnedOrderID = index.returnedOrderID;
                    detailItme.returnedItemID = index.returnedItems[j].returnedItemID;
                    detailItme.skuID = index.returnedItems[j].skuId.ToInt();
                    detailItme.skuNo = index.returnedItems[j].skuNo;
                    detailItme.skuName = index.returnedItems[j].skuName;
                    detailItme.buyQty = index.returnedItems[j].buyQty;
                    detailItme.alreadyReturnedQty = index.returnedItems[j].alreadyReturnedQty;
                    detailItme.returnedQty = index.returnedItems[j].returnedQty;
                    detailItme.returnedPrice = index.returnedItems[j].returnedPrice.ToDecimal();
                    detailItme.returnedTotal = index.returnedItems[j].returnedTotal.ToDecimal();
                    detailItme.shopID = orderItme.shopID;
                    // Stops at the first failed item. For example, with three items where the
                    // second insert returns 0, the method returns false after one item row is
                    // written; the header and that first item are not removed here.
                    if (AddRaldalinRetrunedOrderItems(db, detailItme) < 1)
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

        public virtual int AddRaldalinReturnedOrder(IDataBase db, RaldalinReturnedOrder model)
        {
            // Inserts the header into RaldalinNewReturnedOrder and returns its identity, or 0 when
            // the identity query returns null.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewReturnedOrder(");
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
            object result = db.ExecSQLReturnObj(strSql.ToString());
            if (result == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(result);
            }
        }

        public virtual int AddRaldalinRetrunedOrderItems(IDataBase db, RaldalinNewReturnedOrderItems model)
        {

            // Same pattern as the header insert: one insert plus the identity select, returning 0
            // on a null result.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinNewReturnedOrderItems(");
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
            object result = db.ExecSQLReturnObj(strSql.ToString());
            if (result == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// 订单信息状态改成已生成到ERP
        /// </summary>
        public virtual void UpdateReturnedOrderSyncTag(RaldalinReturnedOrder list, RaldalinConfig cfg)
        {
            // Opens its own db from cfg.shopID instead of taking one from the caller, so this
            // update runs on a separate db object from the caller's work.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // The flag value comes from the passed order, so the caller sets issync on the model
            // before calling; the row is matched by its table ID, not by returnedOrderID.
            db.AddInParam("issync", list.issync);
            db.AddInParam("ID", list.ID);
            var sql = "update RaldalinNewReturnedOrder set issync=@issync where ID=@ID";

            db.ExecSQL(sql);
        }

        //显示订单日志
        public virtual List<RALDALINReturnedOrderLog> GetReturnedOrderSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out Int32 rowCount, out Int32 pageCount)
        {
            // The with(nolock) hint reads without shared locks, so the list may include rows from
            // uncommitted inserts.
            db.AddSelect("RaldalinReturnedOrderLog p with(nolock) ", "p.ID");
            // syncStatus is read from the returned-order table for the same shop and order. desc
            // is taken from the newest non-success log row with the same ERP number and a higher
            // ID than this success row.
            db.ColumnNames = @" p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.createTime,p.JobbatchId,
                           (select top 1 issync from RaldalinNewReturnedOrder with(nolock) where shopID=p.shopid and returnedOrderID=p.ReturnedOrderId) as syncStatus,
                           (select top 1 [desc] from RaldalinReturnedOrderLog with(nolock) where shopID=p.shopid and ErpReturnedOrderId = p.ErpReturnedOrderId and status <>1 and ID>p.ID order by ID desc) as [desc]
                           ";

            // Only status 1 rows are listed here; GetFailList covers the other statuses.
            db.AddInWhere("p.status", "1");
            // The order filter applies only when the "orderno" key exists and its value is
            // non-empty, and it matches the ID exactly.
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddWhereByTextBox("p.ReturnedOrderId", param["orderno"], QueryOperator.Equal);
            }

            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            // The page is ordered by ID descending. rowCount and pageCount come back through the
            // out parameters, and the table is mapped to log entities.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINReturnedOrderLog>();
        }

        //显示订单批次
        public virtual List<RaldalinReturnedOrderJobbatch> GetReturnedOrderJobList(IDataBase db, int shopID, int pageSize, int pageCurrent, out Int32 rowCount, out Int32 pageCount)
        {
            // Lists import batches for one shop, newest first, including the counters written by
            // UpdateJobBatch.
            db.AddSelect("RaldalinReturnedOrderJobbatch p ", "p.ID");
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount,p.successCount,p.failCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinReturnedOrderJobbatch>();
        }

        //查询推送失败订单列表
        public virtual List<RALDALINReturnedOrderLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out Int32 rowCount, out Int32 pageCount)
        {
            db.AddSelect("RaldalinReturnedOrderLog p ", "p.ID");
            db.ColumnNames = "p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.updateTime,p.syncCount ";
            // Lists non-success log rows only for orders that have no status 1 row in the same
            // shop. An order that failed and later succeeded therefore drops out of the list.
            db.AddFilter("p.status !=1");
            // shopId is an int, so formatting it into the filter text yields only digits.
            db.AddFilter(string.Format("p.ReturnedOrderId not in(select ReturnedOrderId from RaldalinReturnedOrderLog p1 where p1.ReturnedOrderId=p.ReturnedOrderId and p1.status=1 and p1.shopID={0})", shopId));

            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddWhereByTextBox("p.ReturnedOrderId", param["orderno"], QueryOperator.Equal);
            }

            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINReturnedOrderLog>();
        }

        /// <summary>
        /// 退货单日志
        /// </summary>
        public virtual List<RALDALINReturnedOrderLog> GetReturnedOrderLogList(IDataBase db, Int32 shopId, List<string> orderIds)
        {
            // Returns every log row for the shop, of any status, without paging.
            string sqlStr = @"select p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.updateTime,p.syncCount  from 
                            RaldalinReturnedOrderLog p  where p.shopId=@shopId ";
            db.AddInParam("shopId", shopId.ToString());
            // A null or empty orderIds list adds no ID filter, so all of the shop's rows are
            // requested.
            if (orderIds != null && orderIds.Any())
            {
                db.AddFilter(" p.ReturnedOrderId in (" + orderIds.ToJoinSqlString() + ") ");
            }
            return db.GetDataTable(sqlStr).ToEntitiyList<RALDALINReturnedOrderLog>();
        }

        /// <summary>
        /// 修改订单日志
        /// </summary>
        protected virtual void UpdateReturnedLog(IDataBase db, RALDALINReturnedOrderLog logModel)
        {
            // Keeps the row's createTime and status. It stamps updateTime, adds 1 to syncCount and
            // replaces desc with the latest message.
            String sqlStr = "update RaldalinReturnedOrderLog set updateTime=@updateTime,syncCount=syncCount+1,[desc]=@desc where ID=@ID";
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("ID", logModel.ID);
            db.AddInParam("desc", logModel.desc);
            db.ExecSQL(sqlStr);
        }
    }
}
