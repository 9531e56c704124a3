/*
 * Stores and reads returned-order sync data in the raldalin_sys_data tables on SQL Server: job
 * batches that record each fetch window, header and item rows for each returned order, and a
 * per-order outcome log. Every method works through an IDataBase, either passed in or opened per
 * shop, and registers named parameters with AddInParam before the statement that uses them is
 * executed. AddJobBatch creates a batch row and returns its ID, and UpdateJobBatch later writes
 * that batch's success and failure totals. AddReturned writes a header and then its items.
 * AddReturnedLog updates the existing log row for the same order, status and shop rather than
 * adding a second one. The paged list methods read these tables back, newest ID first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// Table names are fully qualified as raldalin_sys_data..Table, so statements reach that
    /// database whatever the connection's default is. Every read query here filters by shop, while
    /// the updates locate rows by ID alone.
    /// </summary>
    public class RaldalinReturnedOrderDal: InterFace.RaldalinReturnedOrderDal
    {
      
        /// <summary>
        /// /返回最后一次任务数据（成功读取了订单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override RaldalinReturnedOrderJobbatch GetJobbatch(IDataBase db, int shopID)
        {
      
            db.AddInParam("shopID", shopID);

            // Only batches with DataCount>0 qualify, so a window that fetched no orders never
            // counts as the last batch; ordering by ID desc puts the newest qualifying batch
            // first.
            string strSql = @"select ID,BeginTime,EndTime,DataCount,shopID from raldalin_sys_data..RaldalinReturnedOrderJobbatch
                           where DataCount>0 and shopID=@shopID order by ID desc";

            return db.GetEntity<RaldalinReturnedOrderJobbatch>(strSql);

        }
        /// <summary>
        /// //写入抓取订单记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="begin"></param>
        /// <param name="End"></param>
        /// <param name="DataCount"></param>
        /// <returns></returns>
        public override int AddJobBatch(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            
            // Unlike the other writes here, the values are placed in the SQL text through
            // string.Format, with the table prefix as argument {0}; both times use the pattern
            // yyyy-MM-dd HH:mm:ss, so any sub-second part is dropped.
            string strSql = string.Format("insert into {0}RaldalinReturnedOrderJobbatch(BeginTime, EndTime, DataCount,shopID) values('{1}', '{2}', '{3}','{4}');", "raldalin_sys_data..", begin.ToString("yyyy-MM-dd HH:mm:ss"), End.ToString("yyyy-MM-dd HH:mm:ss"), DataCount, shopID);
     
            // Running select @@IDENTITY in the same batch as the insert makes the execute call
            // return the ID the insert generated, which becomes the batch ID callers pass back as
            // JobbatchId.
            strSql += "select @@IDENTITY;";
            var reval= db.ExecSQLReturnObj(strSql).ToInt32IfNull();
            return reval;
        }
        /// <summary>
        /// 更新一批订单下载成功，失败UpdateJobBatch(db, JobbatchId, successCount, failCount);
        /// </summary>
        /// <param name="db"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="successCount"></param>
        /// <param name="failCount"></param>
        public override void UpdateJobBatch(IDataBase db, int JobbatchId, int successCount, int failCount)
        {
            
            // string.Format has no arguments here, so the text is used unchanged; the counts
            // overwrite the stored values rather than adding to them, so callers pass totals for
            // the whole batch.
            string strSql = string.Format("update raldalin_sys_data..RaldalinReturnedOrderJobbatch set successCount=@successCount,failCount=@failCount where ID=@ID");
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("ID", JobbatchId);
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 写入新QCT单据控制表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private int AddReturnedLog(IDataBase db,
            RALDALINReturnedOrderLog model)
        {
            // Inserts one log row and returns its identity, or 0 when the scalar comes back null;
            // it is reached from the public AddReturnedLog only when GetReturnedLog found no row
            // for the same order, status and shop.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data..RaldalinReturnedOrderLog(");
            strSql.Append("ReturnedOrderId,ErpReturnedOrderId,status,content,[desc],createTime,JobbatchId,shopID,updateTime,SyncCount)");
            strSql.Append(" values (");
            strSql.Append("@ReturnedOrderId,@ErpReturnedOrderId,@status,@content,@desc,@createTime,@JobbatchId,@shopID,@updateTime,@SyncCount)");
            strSql.Append(";select @@IDENTITY");
          
            db.AddInParam("ReturnedOrderId", model.ReturnedOrderId);
            db.AddInParam("ErpReturnedOrderId", model.ErpReturnedOrderId);
            db.AddInParam("status", model.status);
            db.AddInParam("content", model.content);
            db.AddInParam("desc", model.desc);
            // createTime and updateTime both take the current local time, so a new row starts with
            // equal stamps; UpdateReturnedLog later moves only updateTime.
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("JobbatchId", model.JobbatchId);
            // A new row starts with SyncCount 1, and each repeat of the same order, status and
            // shop raises it by one in UpdateReturnedLog.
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
        /// 日志
        /// </summary>
        /// <param name="info"></param>
        public override void AddReturnedLog(int shopId, int JobbatchId, returnedOrderListResult index, string desc, int status, string erpReturnOrderNo = "", IDataBase db = null)
        {
            // Without a caller-supplied connection, one is opened for the shop, keyed by the shop
            // ID as a string.
            if (db == null)
            {
                db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            }
            string erpOrderNo = "";
            // The ERP return number is derived from the returned order ID and shop with an empty
            // ERP order number; a non-empty erpReturnOrderNo replaces it.
            string TH_ErpOrderNo = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, shopId, erpOrderNo);
            if (!string.IsNullOrEmpty(erpReturnOrderNo))
            {
                TH_ErpOrderNo = erpReturnOrderNo;
            }

            RALDALINReturnedOrderLog log = new RALDALINReturnedOrderLog();
            log.shopID = shopId;
            log.ReturnedOrderId = index.returnedOrderID;
            log.ErpReturnedOrderId = TH_ErpOrderNo;
            log.status = status;
            // The whole source record is stored as JSON in content, but this only takes effect on
            // insert; an update changes just desc, updateTime and syncCount.
            log.content = index.GetJsonByObj();
            log.desc = desc;
            log.JobbatchId = JobbatchId;
            // Looks up an existing row by order ID, status and shop, and an ID of 0 is taken as no
            // match, so one order can hold one row per status. Example: logging the same order
            // twice with status 2 leaves one row with syncCount 2, while a later status 1 call
            // adds a second row.
            int id = GetReturnedLog(db, log);
            // The found ID is kept on the model because UpdateReturnedLog locates the row by it.
            log.ID = id;
            if (id == 0)
                AddReturnedLog(db, log);
            else
                UpdateReturnedLog(db, log);

        }
        /// <summary>
        /// 新退单改版
        /// </summary>
        /// <param name="db"></param>
        /// <param name="logModel"></param>
        /// <returns></returns>
        private int GetReturnedLog(IDataBase db,
           RALDALINReturnedOrderLog logModel)
        {
            // Matches on the same three values the caller uses to decide between insert and
            // update; the string result is converted with ToInt, and the caller treats 0 as no
            // existing row.
            string strSql = "select ID from raldalin_sys_data..RaldalinReturnedOrderLog where ReturnedOrderId=@ReturnedOrderId and status=@status and shopID=@shopID";

            db.AddInParam("ReturnedOrderId", logModel.ReturnedOrderId);
            db.AddInParam("status", logModel.status);
            db.AddInParam("shopID", logModel.shopID);

            return db.GetString(strSql).ToInt();
        }
        /// <summary>
        /// 更新日志记录超过1条时，执行次数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="logModel"></param>
        private void UpdateReturnedLog(IDataBase db, RALDALINReturnedOrderLog logModel)
        {
            // syncCount is incremented inside SQL rather than taken from the model, so each
            // repeated call adds one to the stored count, while content, JobbatchId and createTime
            // keep their first values.
            string sql = "update raldalin_sys_data..RaldalinReturnedOrderLog set updateTime=@updateTime,syncCount=syncCount+1,[desc]=@desc where ID=@ID";
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("ID", logModel.ID);
            db.AddInParam("desc", logModel.desc);
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 添加退单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public override bool AddReturned(IDataBase db, int shopId, returnedOrderListResult index, string erpReturnOrderNo="")
        {
            // Unlike AddReturnedLog, the ERP return number is derived from order ID and shop
            // alone; a non-empty erpReturnOrderNo again takes precedence.
            string TH_ErpOrderNo = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, shopId);
            if (!string.IsNullOrEmpty(erpReturnOrderNo))
            {
                TH_ErpOrderNo = erpReturnOrderNo;
            }
            // The header starts with issync 0 and both timestamps set to the current time;
            // returnedFee is converted with ToDecimal.
            RaldalinReturnedOrder model = new RaldalinReturnedOrder();
            model.returnedOrderID = index.returnedOrderID;
            model.erpReturnedOrderID = TH_ErpOrderNo;
            model.orderID = index.orderID;
            model.userCode = index.userCode;
            model.userName = index.userName;
            model.returnedFee = index.returnedFee.ToDecimal();
            model.createTime = DateTime.Now;
            model.updateTime = DateTime.Now;
            model.issync = 0;
            model.description = index.description;
            model.shopID = shopId;
            // Items are written only after the header insert returns an ID above 0; otherwise the
            // method returns false without writing any item.
            var reval = AddRaldalinReturnedOrder(db, model);
            if (reval > 0)
            {
                RaldalinNewReturnedOrderItems items = new RaldalinNewReturnedOrderItems();
                // Each item takes the header's returned order ID and shop; an empty item list
                // leaves just the header and the method returns true.
                for (int j = 0; j < index.returnedItems.Count; j++)
                {
                    items = new RaldalinNewReturnedOrderItems();
                    items.returnedOrderID = index.returnedOrderID;
                    items.returnedItemID = index.returnedItems[j].returnedItemID;
                    items.skuID = index.returnedItems[j].skuId.ToInt(); ;
                    items.skuNo = index.returnedItems[j].skuNo;
                    items.skuName = index.returnedItems[j].skuName;
                    items.buyQty = index.returnedItems[j].buyQty;
                    items.alreadyReturnedQty = index.returnedItems[j].alreadyReturnedQty;
                    items.returnedQty = index.returnedItems[j].returnedQty;
                    items.returnedPrice = index.returnedItems[j].returnedPrice.ToDecimal();
                    items.returnedTotal = index.returnedItems[j].returnedTotal.ToDecimal();
                    items.shopID = model.shopID;
                    // The first item insert yielding an ID below 1 ends the method with false, and
                    // later items are not written; the header and the items already inserted are
                    // not removed by this method.
                    reval = AddRaldalinRetrunedOrderItems(db, items);
                    if (reval < 1)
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
        /// 写入新退单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override int AddRaldalinReturnedOrder(IDataBase db, RaldalinReturnedOrder model)
        {
          // Inserts the header and returns its identity through select @@IDENTITY, or 0 when the
          // scalar is null; AddReturned treats a positive result as the signal to write the items.
          var strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data..RaldalinNewReturnedOrder(");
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
        /// 关联新退单的子订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override int AddRaldalinRetrunedOrderItems(IDataBase db, RaldalinNewReturnedOrderItems model)
        {
           // Same pattern for one item row, returning its identity or 0; the item links to its
           // header by returnedOrderID, not by the header's identity.
           var strSql = new StringBuilder();
            strSql.Append("insert into raldalin_sys_data..RaldalinNewReturnedOrderItems(");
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
        /// 更新退单同步状态
        /// </summary>
        /// <param name="list"></param>
        /// <param name="cfg"></param>
        public override void UpdateReturnedOrderSyncTag(RaldalinReturnedOrder list, RaldalinConfig cfg)
        {
            // Opens its own connection for cfg.shopID instead of taking one, and writes the
            // model's issync onto the header row found by ID alone.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            db.AddInParam("issync", list.issync);
            db.AddInParam("ID", list.ID);
            string strSql = "update raldalin_sys_data..RaldalinNewReturnedOrder set issync=@issync where ID=@ID";
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 成功队列
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RALDALINReturnedOrderLog> GetReturnedOrderSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Builds a paged query for status 1 rows through the IDataBase builder: AddSelect
            // names the table and key column, ColumnNames the select list, and AddInWhere and
            // AddWhereByTextBox add the conditions; GetResultToTable then returns one page and
            // reports the row and page counts.
            db.AddSelect("raldalin_sys_data..RaldalinReturnedOrderLog p  with(nolock) ", "p.ID");
            // syncStatus is the issync of the header row for the same shop and returned order.
            // desc comes from the newest log row written after this one for the same ERP return
            // number and shop whose status is not 1; for a row with ID 10 followed by rows 12 and
            // 15, it shows row 15's desc, and it is null when no later row exists.
            db.ColumnNames = @" p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.createTime,p.JobbatchId,
                           (select top 1 issync from raldalin_sys_data..RaldalinNewReturnedOrder with(nolock) where shopID=p.shopid and returnedOrderID=p.ReturnedOrderId) as syncStatus,
                           (select top 1 [desc] from raldalin_sys_data..RaldalinReturnedOrderLog with(nolock) where shopID=p.shopid and ErpReturnedOrderId=p.ErpReturnedOrderId and status <>1  and ID > p.ID order by ID desc) as [desc]
                           ";
            db.AddInWhere("p.status", "1");
            // The order-number filter applies only when the key is present and non-empty, and it
            // is matched with Like on ReturnedOrderId.
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddWhereByTextBox("p.ReturnedOrderId", param["orderno"], QueryOperator.Like);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RALDALINReturnedOrderLog>();
        }
        /// <summary>
        /// 获取退单下载批次列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinReturnedOrderJobbatch> GetReturnedOrderJobList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Lists the shop's batches newest first, including the successCount and failCount
            // written by UpdateJobBatch.
            db.AddSelect("raldalin_sys_data..RaldalinReturnedOrderJobbatch p ", "p.ID");
            db.ColumnNames = @"p.ID,p.BeginTime,p.EndTime,p.DataCount,p.successCount,p.failCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinReturnedOrderJobbatch>();
        }
        /// <summary>
        /// 失败队列
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RALDALINReturnedOrderLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data..RaldalinReturnedOrderLog p ", "p.ID");
            db.ColumnNames = "p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.updateTime,p.syncCount ";
            // Failure rows are those with any status other than 1.
            db.AddFilter("p.status !=1");
            // Any returned order that has a status 1 row for this shop is left out entirely, so
            // once an order succeeds, its earlier failures drop off this list; shopId enters the
            // filter text as an integer.
            db.AddFilter(string.Format("p.ReturnedOrderId not in(select ReturnedOrderId from {0}RaldalinReturnedOrderLog p1 where p1.ReturnedOrderId=p.ReturnedOrderId and p1.status=1 and p1.shopID={1})", "raldalin_sys_data..", shopId));

            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddWhereByTextBox("p.ReturnedOrderId", param["orderno"], QueryOperator.Like);
            }
            db.AddInWhere("p.shopId", shopId.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RALDALINReturnedOrderLog>();
        }
        /// <summary>
        /// 根据订单号获得订单状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RALDALINReturnedOrderLog> GetReturnedOrderLogList(IDataBase db, int shopId, List<string> orderIds)
        {
            // Reads the shop's log rows with the same columns as the failure list, optionally
            // narrowed to the given returned order IDs.
            var strSql = @"select p.Id,p.ReturnedOrderId,p.ErpReturnedOrderId,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.updateTime,p.syncCount  from  
                            raldalin_sys_data..RaldalinReturnedOrderLog p  where p.shopId=@shopId ";
            db.AddInParam("shopId", shopId.ToString());
            // A null or empty list adds no ID filter. Otherwise each ID gets its own parameter, so
            // for IDs A and B the filter reads p.ReturnedOrderId in (@orderId0,@orderId1).
            if (orderIds != null && orderIds.Any())
            {
                var orderIdParams = new List<string>();
                for (int i = 0; i < orderIds.Count; i++)
                {
                    db.AddInParam("orderId" + i, orderIds[i]);
                    orderIdParams.Add("@orderId" + i);
                }
                db.AddFilter(" p.ReturnedOrderId in (" + string.Join(",", orderIdParams) + ") ");
            }
            return db.GetDataTable(strSql).ToEntitiyList<RALDALINReturnedOrderLog>();
        }
    }
}
