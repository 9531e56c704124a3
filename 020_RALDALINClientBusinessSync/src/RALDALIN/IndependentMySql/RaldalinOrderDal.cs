/*
 * Keeps order headers and their lines for each shop through their sync life cycle. A new header is
 * inserted only after a duplicate check on shop, order and ERP number. As the ERP reports lines,
 * their erpqty is raised, and the header moves to issync=1, isCancel=-1 once no line is short.
 * Other updates set messages, cancel flags or buy-bill links, or put rows back to issync=0,
 * isCancel=0. Lookups and deletes over lists of ids share AddInParamList, which turns a list into
 * numbered parameters for an IN clause. Each method registers its parameters on the caller's db
 * and then runs its SQL on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    /// <summary>
    /// Order header access for raldalin_sys_data.RaldalinNewOrder, including sync and cancel flags,
    /// purchase bill links and purging.
    /// </summary>
    public class RaldalinOrderDal : InterFace.RaldalinOrderDal
    {
        public override int Add(IDataBase db, RaldalinNewOrder model, int isSync = 0)
        {
            // exists matches shopID, orderID and ErpOrderNo together, so the same orderID with a
            // different ERP number is still inserted. -1000 marks a duplicate and is distinct from
            // 0 (null scalar) and from a positive new id.
            if (exists(db, model))
            {
                return -1000;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("insert into raldalin_sys_data.RaldalinNewOrder(");
            sb.Append("orderID,erpOrderNo,userCode,userName,itemsQty,finalFee,dlyFee,issync,parentID,createTime,updateTime,storageID,shopID,parentOrderId,AssignId,SyncPayState,IsAddBuyBill,message,billType,billTypeName,dataVersion)");
            sb.Append(" values (");
            sb.Append("@orderID,@erpOrderNo,@userCode,@userName,@itemsQty,@finalFee,@dlyFee,@issync,@parentID,@createTime,@updateTime,@storageID,@shopID,@parentOrderId,@AssignId,@SyncPayState,@IsAddBuyBill,@message,@billType,@billTypeName,@dataVersion)");
            sb.Append(";select last_insert_Id();");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("erpOrderNo", model.ErpOrderNo);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            // issync comes from the isSync argument (default 0), not from the model.
            db.AddInParam("issync", isSync);
            db.AddInParam("parentID", model.parentID);
            db.AddInParam("createTime", model.createTime);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("storageID", model.storageID);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("parentOrderId", model.parentOrderId);
            db.AddInParam("AssignId", model.AssignId);
            db.AddInParam("SyncPayState", model.SyncPayState);
            db.AddInParam("IsAddBuyBill", model.IsAddBuyBill);
            db.AddInParam("message", model.message);
            db.AddInParam("billType", model.BillType);
            db.AddInParam("billTypeName", model.BillTypeName);
            db.AddInParam("dataVersion", model.dataVersion);
            var obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
                return 0;
            else
                return System.Convert.ToInt32(obj);
        }

        public override bool exists(IDataBase db, RaldalinNewOrder model)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("ErpOrderNo", model.ErpOrderNo);
            // A count above zero means the row is already stored; a null scalar counts as absent.
            sb.Append(" select count(0) from  raldalin_sys_data.RaldalinNewOrder where shopID=@shopID and orderID=@orderID and ErpOrderNo=@ErpOrderNo");
            var obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
                return false;
            else
                return System.Convert.ToInt32(obj) > 0;
        }

        /// <summary>
        /// 根据订单编号查询数据库是否存在
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsRaldalinNewOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // An orderIds list of ["A","B"] becomes "@orderID_0,@orderID_1" inside the IN clause,
            // with the values bound as parameters. Only orderID and erpOrderNo are selected.
            var orderIdsSqlStr = AddInParamList(db, "orderID", orderIds);
            var sql = $@"select a.orderID,a.erpOrderNo 
                            from {Constant.SysDataDbName}RaldalinNewOrder a 
                            where  a.orderID in ({orderIdsSqlStr}) and a.shopID='{shopId}';";
            // Only ids already stored for this shop come back, so callers can compare the result
            // with the input list to find new ids.
            var dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<RaldalinNewOrder>();
        }

        public override List<RaldalinReturnedOrder> GetExistsRaldalinNewReturnedOrder(IDataBase db, int shopId, List<string> returnedOrderIds)
        {
            // This uses the same pattern on the returned-order table and selects returnedOrderID,
            // orderID and erpReturnedOrderID.
            var orderIdsSqlStr = AddInParamList(db, "returnedOrderID", returnedOrderIds);
            var sql = $@"select a.returnedOrderID,a.orderID,a.erpReturnedOrderID 
                            from {Constant.SysDataDbName}RaldalinNewReturnedOrder a 
                            where  a.returnedOrderID in ({orderIdsSqlStr}) and a.shopID='{shopId}';";
            var dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<RaldalinReturnedOrder>();
        }

        /// <summary>
        /// 根据ERP订单号查询数据库是否存在
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsRaldalinNewOrderByErpOrderNo(IDataBase db, int shopId, List<string> erpOrderNo)
        {
            // This matches on erpOrderNo instead of orderID and uses the erpOrderNo_ parameter
            // prefix.
            var orderIdsSqlStr = AddInParamList(db, "erpOrderNo", erpOrderNo);
            var sql = $@"select a.orderID,a.erpOrderNo 
                            from {Constant.SysDataDbName}RaldalinNewOrder a 
                            where  a.erpOrderNo in ({orderIdsSqlStr}) and a.shopID='{shopId}';";
            var dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 获取订单数量
        /// </summary>
        public override int Count(IDataBase db, RaldalinNewOrder model)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            // Unlike exists, this ignores ErpOrderNo. It counts every header with this order id in
            // the shop, for example 2 if the order was stored under two ERP numbers.
            sb.Append(" select count(0) from  raldalin_sys_data.RaldalinNewOrder where shopID=@shopID and orderID=@orderID");
            var obj = db.ExecSQLReturnObj(sb.ToString());
            if (obj == null)
                return 0;
            else
                return System.Convert.ToInt32(obj);
        }
        /// <summary>
        /// 获取订单数量
        /// </summary>
        public override int Count(IDataBase db, int shopID, string orderId)
        {
            // Count reads only shopID and orderID, so the other fields of this model stay at their
            // defaults.
            RaldalinNewOrder model = new RaldalinNewOrder();
            model.shopID = shopID;
            model.orderID = orderId;
            return Count(db, model);
        }
        /// <summary>
        /// 更改同步状态
        /// </summary>
        public override bool UpdateSyncTag(IDataBase db, string orderId, int shopID)
        {
            // This sets the same issync=1, isCancel=-1 pair that UpdateSyncQty writes, but without
            // checking line quantities.
            var sb = $@"update raldalin_sys_data.RaldalinNewOrder set issync=1,isCancel=-1 where orderID=@orderID and shopID=@shopID";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sb);
        }

        /// <summary>
        /// 更新完成消息，提示协同那边的状态变更
        /// </summary>
        public override bool UpdateSyncMessage(IDataBase db, string message, string orderId, string erpOrderNo, int shopID, int isCancel = -1)
        {
            // The match includes erpOrderNo, so only the header tied to that ERP number changes.
            // With the default isCancel of -1, a header still at issync=0 becomes a row that
            // ResetReBackFail puts back to 0/0.
            var sb = $@"update raldalin_sys_data.RaldalinNewOrder set `message`=@message,isCancel=@isCancel where orderID=@orderID and shopID=@shopID and erpOrderNo=@erpOrderNo";
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopID);
            db.AddInParam("message", message);
            db.AddInParam("erpOrderNo", erpOrderNo);
            db.AddInParam("isCancel", isCancel);
            return db.ExecSQL(sb);
        }

        /// <summary>
        ///  成功修改数量修改订单同步成功
        /// </summary>
        public override bool UpdateSyncQty(IDataBase db, string orderId, int shopId, Dictionary<string, string> items)
        {
            if (items == null || items.Count == 0)//没有商品同步成功时不做数量修改,后续触发取消单
            {
                // true means success with nothing written; the header's issync and isCancel are
                // left as they are.
                return true;
            }
            // {{0}} stays as a literal {0} in the interpolated string, so AppendFormat can number
            // each statement. erpqty is added to, not replaced, so repeating a call with the same
            // quantities adds them twice.
            var erpOrderItemUpdateSql = $@"update raldalin_sys_data. RaldalinNewOrderItems set  erpqty=erpqty+@erpqty{{0}} where itemID=@itemID{{0}} and orderID=@orderID and shopID=@shopID;";
            var sb = new StringBuilder();
            var index = 0;

            foreach (var item in items)
            {
                sb.AppendFormat(erpOrderItemUpdateSql, index);
                // For items {"i1":"2","i2":"3"}, the loop produces two updates: @erpqty0=2 for
                // @itemID0=i1, and @erpqty1=3 for @itemID1=i2.
                db.AddInParam("erpqty" + index, item.Value);
                db.AddInParam("itemID" + index, item.Key);
                index++;
            }
            // orderID and shopID are bound once and are shared by every line update and by the
            // header update. The header update is appended last, so it sees the new erpqty values.
            // NOT EXISTS leaves the header unchanged while any line still has erpqty<qty, for
            // example qty 5 with erpqty 3.
            db.AddInParam("orderID", orderId);
            db.AddInParam("shopID", shopId);
            #region
            //query类型修改count方法无法过滤
            sb.Append($@"
                update {Constant.SysDataDbName}RaldalinNewOrder set issync=1,isCancel=-1 where orderID=@orderID and shopID=@shopID
                and NOT EXISTS(select Id from  {Constant.SysDataDbName}RaldalinNewOrderItems where  erpqty<qty and OrderId=@orderID and ShopId=@shopID);");

            #endregion
            // Every line update and the header update run in this one ExecSQL call, and its bool
            // is the result.
            return db.ExecSQL(sb.ToString());
        }

        public override List<RaldalinNewOrder> GetList(IDataBase db, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect($"{Constant.SysDataDbName}RaldalinNewOrder p ", "p.ID");
            // isCancel, message and the buy-bill columns are not selected.
            db.ColumnNames = " p.ID,p.orderID,p.userCode,p.erpOrderNo,p.userName,p.itemsQty,p.finalFee,p.dlyFee,p.issync,p.parentID,p.createTime,p.updateTime,p.storageID";
            // The issync filter is added only when the "sync" key is present.
            if (param.ContainsKey("sync"))
            {
                db.AddInWhere("p.issync", param["sync"]);
            }
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        ///作废
        /// </summary>
        public override bool UpdateCancel(IDataBase db, RaldalinNewOrder model)
        {
            // This marks the header cancelled and stamps updateTime with the database's now();
            // issync is left unchanged.
            string strSql = $@"update raldalin_sys_data.RaldalinNewOrder set isCancel=1,updateTime=now()  where shopId=@shopid and orderId=@orderId";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(strSql);
        }
        public override bool DelCancel(IDataBase db, RaldalinNewOrder model)
        {
            // This removes the header, its lines and its RALDALINOrderLog rows in one command.
            // Delete, below, leaves the log rows in place.
            string strSql = $@"delete from  raldalin_sys_data.RaldalinNewOrder  where shopId=@shopid and orderId=@orderId;
                           delete from  raldalin_sys_data.RaldalinNewOrderItems  where shopId=@shopid and orderId=@orderId;
                           delete from  raldalin_sys_data.RALDALINOrderLog  where shopId=@shopid and orderId=@orderId;
                        ";
            db.AddInParam("shopid", model.shopID);
            db.AddInParam("orderId", model.orderID);
            return db.ExecSQL(strSql);
        }
        public override bool UpdateImportBuyBillRelationByOrderId(IDataBase db, int shopId, string orderId, string ErpBuyBillNo, bool succese = false)
        {
            try
            {
                if (string.IsNullOrEmpty(orderId))
                {
                    // An empty or null orderId returns false before any query runs.
                    return false;
                }
                // Both the lookup and the update filter on orderId and shopId, so they cover only
                // the given shop's order.
                string strSql = $"SELECT * FROM {Constant.SysDataDbName}RaldalinNewOrder q where q.orderId=@orderId and q.shopID=@shopID";
                db.AddInParam("orderId", orderId);
                db.AddInParam("shopID", shopId);
                var dr = db.GetDataRow(strSql);
                if (dr == null)
                {
                    // With no matching header, nothing is updated and the method returns false.
                    return false;
                }
                strSql = $@"update {Constant.SysDataDbName}RaldalinNewOrder set IsAddBuyBill=@succese,ErpBuyBillNo=@ErpBuyBillNo where orderId=@orderId and shopID=@shopID";
                db.AddInParam("orderId", orderId);
                db.AddInParam("shopID", shopId);
                // succese goes into IsAddBuyBill. Its default is false, so a call without it
                // stores the bill number with IsAddBuyBill false.
                db.AddInParam("succese", succese);
                db.AddInParam("ErpBuyBillNo", ErpBuyBillNo);
                return db.ExecSQL(strSql);
            }
            catch (System.Exception)
            {
                // Any exception from the lookup or the update is returned as false, the same
                // result as a missing order.
                return false;
            }
        }
        public override int GetUnCallBackCount(IDataBase db, int shopId)
        {
            if (db == null)
            {
                // A null db is replaced by one that MyDBHelper returns for the shop id as a
                // string.
                db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            }
            // This counts headers that have a status 1 log row with the same orderID and ERP
            // number but are neither synced nor cancelled.
            string strSql = $@"select count(0) as num from {Constant.SysDataDbName}RaldalinNewOrder a
                        inner join {Constant.SysDataDbName}RALDALINOrderLog p on  a.orderID=p.orderID and a.erpOrderNo=p.ErpOrderId
                        where p.status=1 and  a.issync<>1 and a.isCancel<>1 and a.shopId ={shopId}";
            return db.GetInt32(strSql);
        }
        public override bool ResetReBackFail(IDataBase db, int shopId)
        {
            // Only rows left at isCancel=-1 with issync=0 are reset, and their faileCount is
            // cleared as well.
            string strSql = $@"update raldalin_sys_data.RaldalinNewOrder set issync=0,isCancel=0,faileCount=0 where isCancel=-1 AND issync=0 AND shopID=@shopID;";
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 删除同步过的订单
        /// </summary>
        public override bool Delete(IDataBase db, int shopId, string orderID)
        {
            // This removes the header and its lines but keeps the RALDALINOrderLog rows.
            string strSql = $@"delete from {Constant.SysDataDbName}RaldalinNewOrder where orderID=@orderID and  shopID=@shopID;
                 delete from {Constant.SysDataDbName}RaldalinNewOrderItems where orderID=@orderID and  shopID=@shopID;
                ";
            db.AddInParam("orderID", orderID);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(strSql);
        }
        public override bool DeleteDeleteOldOrder(IDataBase db, int shopId, DateTime deadTime)
        {
            // These are orders whose updateTime is before deadTime, compared at second precision.
            string strSql = $@"select orderID from {Constant.SysDataDbName}RaldalinNewOrder where shopID={shopId} and updateTime<'{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}'";
            var dt = db.GetDataTable(strSql);
            var orderIds = dt.ToStringList("orderID");
            if (orderIds != null && orderIds.Count > 0)
            {
                // Trace for 2500 ids: skipBase 1 skips 0 and takes 1000, 2 skips 1000, and 3 skips
                // 2000 and takes 500. At 4 the page is empty and the loop breaks, so three batches
                // run.
                if (orderIds.Count > 1000) //分批次删除1000以上数据
                {
                    int skipBase = 1;
                    int takpBase = 1000;
                    while (true)
                    {
                        // The post-increment moves skipBase to the next batch after its current
                        // value has been used.
                        var temp = orderIds.Skip((skipBase++ - 1) * takpBase).Take(takpBase)?.ToList();
                        if (temp == null || !temp.Any())
                        {
                            break;
                        }
                        var tempSqlStr = AddInParamList(db, "orderID", temp);
                        string sql =
                        $@"
                            delete from {Constant.SysDataDbName}RaldalinNewOrderItems where shopID={shopId} and orderID in ({tempSqlStr});
                            delete from {Constant.SysDataDbName}RaldalinNewOrder where shopID={shopId} and orderID in ({tempSqlStr});
                        ";
                        db.ExecSQL(sql);
                    }
                }
                else
                {
                    var orderIdsSqlStr = AddInParamList(db, "orderID", orderIds);
                    var sql =
                    $@"
                            delete from {Constant.SysDataDbName}RaldalinNewOrderItems where shopID={shopId} and orderID in ({orderIdsSqlStr});
                            delete from {Constant.SysDataDbName}RaldalinNewOrder where shopID={shopId} and orderID in ({orderIdsSqlStr});
                        ";
                    db.ExecSQL(sql);
                }
            }
            // This cleanup runs whether or not any orders matched. Four tables use deadTime, but
            // the operation log uses a fixed 15 days before now and only rows with keyword
            // UpdateUpdateOriginalChange.
            string sql1 = $@"
                delete from {Constant.SysDataDbName}RaldalinOrderJobbatch where shopID={shopId} and BeginTime < '{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}';
                delete from {Constant.SysDataDbName}RALDALINOrderLog where shopID={shopId} and updateTime < '{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}';
                delete from {Constant.SysDataDbName}RaldalinOrderFullJobbatch where shopID={shopId} and BeginTime < '{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}';
                delete from {Constant.SysDataDbName}RaldalinOriginalOrder where shopID={shopId} and BillupdateTime < '{deadTime.ToString("yyyy-MM-dd HH:mm:ss")}';
                delete from {Constant.SysDataDbName}RaldalinOperationlog where shopID={shopId} and createTime < '{DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd HH:mm:ss")}' and keyword='UpdateUpdateOriginalChange';
            ";
            return db.ExecSQL(sql1);
        }

        private static string AddInParamList(IDataBase db, string prefix, List<string> values)
        {
            var names = new List<string>();
            // With prefix "orderID" and values ["x","y"], this binds orderID_0="x" and
            // orderID_1="y" and returns "@orderID_0,@orderID_1", so only parameter names enter the
            // SQL text.
            for (int i = 0; i < values.Count; i++)
            {
                db.AddInParam(prefix + "_" + i, values[i]);
                names.Add("@" + prefix + "_" + i);
            }
            return string.Join(",", names);
        }
    }
}
