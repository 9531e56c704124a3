/*
 * Stores and reads the raw copy of each shop's e-commerce order in RaldalinOriginalOrder through
 * an IDataBase, where each method adds named parameters with AddInParam before the single SQL or
 * procedure call that uses them. Add stores an order by deleting any row with the same shop and
 * order ID and inserting a fresh one, while Update and UpdateContent overwrite chosen columns in
 * place and DeleteOriginOrder marks one row closed. GetLastUpdateTime turns the newest stored
 * BillupdateTime into the starting time for the next order download. The list queries join
 * RaldalinNewOrder and RALDALINOrderLog to page stored orders, to find closed orders that have no
 * new-order row, and to return changed orders. The class is abstract and every method virtual, so
 * a derived class supplies the instance and may replace any query.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 电商订单
    /// </summary>
    public abstract class RaldalinOriginalOrderDal
    {
        /// <summary>
        /// The delete runs before the insert in one batch, so calling Add again for the same shopId
        /// and orderID replaces the row instead of adding a second one.
        /// </summary>
        public virtual bool Add(IDataBase db, RaldalinNewOrder model)
        {
            var sbSql = @"
                        delete from RaldalinOriginalOrder where shopId=@shopId and orderID=@orderID;
                        insert into RaldalinOriginalOrder(shopId,orderID,userCode,userName,OrderState,finalFee,dlyFee,parentID,
                        BillcreateTime,BillupdateTime,createTime,storageID,OriginalInfo,dataVersion)
                        values(@shopId,@orderID,@userCode,@userName,@OrderState,@finalFee,@dlyFee,@parentID,
                        @BillcreateTime,@BillupdateTime,@createTime,@storageID,@OriginalInfo,@dataVersion)";
            db.AddInParam("shopId", model.shopID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("OrderState", model.OrderState);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            db.AddInParam("parentID", model.parentID);
            // The two Bill times come from the order's own created and updated times, while
            // createTime below records the local time of this write.
            db.AddInParam("BillcreateTime", model.createTime);
            db.AddInParam("BillupdateTime", model.updateTime);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("storageID", model.storageID);
            db.AddInParam("OriginalInfo", model.OriginalInfo);
            db.AddInParam("dataVersion", model.dataVersion);
            return db.ExecSQL(sbSql);
        }

        /// <summary>
        /// Only orderID and OriginalInfo are selected, so the other fields of the returned entity
        /// are not read from the table.
        /// </summary>
        public virtual RaldalinNewOrder Exists(IDataBase db, string orderId, int shopId)
        {
            string strSql = "select orderID,OriginalInfo from RaldalinOriginalOrder where shopId=@shopId and orderID=@orderID";
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderID", orderId);
            return db.GetDataRow(strSql).ToEntity<RaldalinNewOrder>();
        }

        public virtual RaldalinNewOrder GetOrderBuyErpNo(IDataBase db, string erpOrderNo)
        {
            // Both halves may each return a row; only the first row is read, so an order number
            // found in RaldalinOriginalOrder takes precedence over a returned-order match.
            var strSql = @"select top 1 erpOrderNo,shopID from RaldalinOriginalOrder where erpOrderNo=@erpOrderNo union all select top 1 erpReturnedOrderID as erpOrderNo,shopID from RaldalinNewReturnedOrder where erpReturnedOrderID=@erpOrderNo";
            db.AddInParam("erpOrderNo", erpOrderNo);
            return db.GetDataRow(strSql).ToEntity<RaldalinNewOrder>();
        }

        /// <summary>
        /// BillupdateTime is changed only when isUpdateBillDate is true; otherwise the stored value
        /// stays, and GetLastUpdateTime keeps reading it as the newest bill time.
        /// </summary>
        public virtual bool Update(IDataBase db, RaldalinNewOrder model, bool isUpdateBillDate)
        {
            string sqlUpdateupdateTime = "";
            if (isUpdateBillDate)
            {
                // The fragment ends with a comma so it joins straight onto BillcreateTime, giving
                // "set BillupdateTime=@BillupdateTime,BillcreateTime=...".
                sqlUpdateupdateTime = "BillupdateTime=@BillupdateTime,";
                db.AddInParam("BillupdateTime", model.updateTime);
            }
            string sSql = @"
                update RaldalinOriginalOrder 
                set " + sqlUpdateupdateTime + @"BillcreateTime=@BillcreateTime,
                OriginalInfo=@OriginalInfo,OrderState=@OrderState,finalFee=@finalFee,dataVersion=@dataVersion
                where shopId=@shopid and orderID=@orderID;";
            db.AddInParam("shopId", model.shopID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("OrderState", model.OrderState);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("BillcreateTime", model.createTime);
            db.AddInParam("OriginalInfo", model.OriginalInfo);
            db.AddInParam("dataVersion", model.dataVersion);
            return db.ExecSQL(sSql);
        }

        /// <summary>
        /// Same match on shop and order as Update, but the bill times and dataVersion are left
        /// unchanged.
        /// </summary>
        public virtual bool UpdateContent(IDataBase db, RaldalinNewOrder model)
        {
            string sSql = @"
                update RaldalinOriginalOrder 
                set OriginalInfo=@OriginalInfo,OrderState=@OrderState,finalFee=@finalFee
                where shopId=@shopid and orderID=@orderID;";
            db.AddInParam("shopId", model.shopID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("OrderState", model.OrderState);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("OriginalInfo", model.OriginalInfo);
            return db.ExecSQL(sSql);
        }

        /// <summary>
        /// 设置原订单为关闭状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="originId"></param>
        /// <returns></returns>
        public virtual bool DeleteOriginOrder(IDataBase db, int originId)
        {
            // Matches the table's ID column, not orderID, and closes the order by writing the enum
            // name TRADE_CLOSED as text, the same value GetUnSyncErpCancelList filters on.
            string strSql = @"update RaldalinOriginalOrder set OrderState=@OrderState where ID=@originId";
            db.AddInParam("OrderState", OrderTradeStatusEnum.TRADE_CLOSED.ToString());
            db.AddInParam("originId", originId);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 获取订单最大修改时间
        /// </summary>
        /// <returns></returns>
        public virtual DateTime GetLastUpdateTime(IDataBase db, int shopId)
        {
            //默认时间
            DateTime defaultStartDate = DateTime.Now.AddDays(ConstantSet.DefaultSyncOrderDay);
            // A non-empty orderDownStartTime setting replaces the default start, and the default
            // is passed as the fallback for the conversion.
            string orderDownStartTime = WebConfigHelper.GetSiteAppSetting("orderDownStartTime");
            if (!String.IsNullOrEmpty(orderDownStartTime))
            {
                defaultStartDate =  orderDownStartTime.ToDateTimeIfNull(defaultStartDate);
            }
            // The outer filter drops the row that MAX returns as null, so a shop with no stored
            // orders gives no row and the default is returned. shopId is an int, so it is written
            // into the text directly. For example, if shop 5's latest BillupdateTime is 10:00, the
            // method returns 10:00.
            var strSql = string.Format(@"select BillupdateTime from (
                            select MAX(BillupdateTime) as BillupdateTime
                        from RaldalinOriginalOrder where shopId={0})a 
                        where BillupdateTime is not null", shopId);
            var row = db.GetDataRow(strSql);
            if (row == null)
                return defaultStartDate;
            return row["BillupdateTime"].ToDateTimeIfNull(defaultStartDate);
        }

        public virtual List<RaldalinNewOrder> GetUnSyncErpCancelList(IDataBase db, int shopId)
        {
            // b.status!=1 is false when the left join finds no log row, so only closed orders that
            // have a log entry with a status other than 1 are returned. c.ID is null keeps only
            // orders with no RaldalinNewOrder row.
            var strSql = string.Format(@"select raldalin.userCode,b.orderID,raldalin.OriginalInfo 
             from RaldalinOriginalOrder raldalin
             left join RALDALINOrderLog b on raldalin.shopId=b.shopID and raldalin.orderID=b.parentOrderId
             left join RaldalinNewOrder c on raldalin.shopId=c.shopID and raldalin.orderID=c.parentOrderId
            where raldalin.shopId={0}  and raldalin.OrderState='TRADE_CLOSED' and b.status!=1 and c.ID is null ", shopId);
            // Only userCode, orderID and OriginalInfo are selected, and orderID comes from the log
            // row rather than from the original order.
            return db.GetEntityList<RaldalinNewOrder>(strSql);
        }

        public virtual PageResult<List<RaldalinNewOrder>> GetOriginOrderList(IDataBase db, QueryPageParam param)
        {
            int shopId = param.shopId;

            //三方原订单
            int recordCount = 0;
            int numTotal;
            int pageNum = param.pageIndex;
            db.PageSize = param.pageSize;
            // ErpOrderNo and isSync come from the left-joined RaldalinNewOrder, so an order not
            // yet turned into a new order still appears, with those two columns null.
            db.ColumnNames = "a.ID,a.OrderID,b.ErpOrderNo,a.OriginalInfo,a.OrderState,b.isSync";
            // Sorting by a.ID desc shows the most recently inserted rows first.
            db.AddSelect(string.Format(@"RaldalinOriginalOrder a
                            left join RaldalinNewOrder b on a.orderID = b.orderId and b.shopId = {0}", shopId), "a.ID desc");
            db.AddFilter(string.Format("a.shopid={0}", shopId));
            // The keyword filter is added only when the keyword has text other than whitespace.
            // Otherwise every order of the shop is paged.
            if (!string.IsNullOrWhiteSpace(param.keyword))
            {
                db.AddWhereByTextBox("a.OrderID", param.keyword);
            }
            // GetResultToTable fills recordCount with the total number of matching rows and
            // numTotal with the number of pages, and these become rowCount and pageCount.
            List<RaldalinNewOrder> ql = db.GetResultToTable(pageNum, out recordCount, out numTotal).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>()
            {
                pageCount = numTotal,
                rowCount = recordCount,
                pageSize = param.pageSize,
                data = ql
            };
        }

        /// <summary>
        /// 找出变动的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinNewOrder>> GetOrderModifyList(IDataBase db, QueryPageParam param)
        {
            // The stored procedure receives only shopId, so the paging values in param are not
            // used.
            db.AddInParam("shopId", param.shopId);
            List<RaldalinNewOrder> ql = db.GetDataTableByProc("RALDALIN_GetOrderModifyList").ToEntitiyList<RaldalinNewOrder>();
            // All rows are returned as one page: 37 rows give pageCount 1, rowCount 37 and
            // pageSize 37, and no rows give pageSize 0.
            return new PageResult<List<RaldalinNewOrder>>()
            {
                pageCount = 1,
                rowCount = ql.Count,
                pageSize = ql.Count,
                data = ql
            };
        }

        public virtual bool SetDataVersion(IDataBase db, RaldalinNewOrder model)
        {
            // This writes dataVersion on RaldalinNewOrder, not on RaldalinOriginalOrder.
            string sSql = "update RaldalinNewOrder set dataVersion=@dataVersion where orderID=@orderID and shopID=@shopId;";
            // The row is found by orderID and shopID, and only its dataVersion is changed.
            db.AddInParam("shopId", model.shopID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("dataVersion", model.dataVersion);
            return db.ExecSQL(sSql);
        }

    }
}
