/*
 * Stores and reads raw e-commerce order records in RaldalinOriginalOrder, each keyed by shop and
 * order id. Every method goes through the passed IDataBase object: it adds its parameters or
 * paging settings first, then runs a single ExecSQL or query call. Add replaces a record by
 * deleting and re-inserting it. Update and UpdateContent change state, fee and raw content in
 * place, and DeleteOriginOrder marks a record cancelled by its row ID. The readers find single
 * records, the latest bill update time for a shop, closed orders still lacking a RaldalinNewOrder
 * row, and a paged list joined to RaldalinNewOrder for its ERP number and sync flag.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinOriginalOrderDal : InterFace.RaldalinOriginalOrderDal
    {
        /// <summary>
        /// Delete and insert run as one batch, so adding the same shop and order twice leaves one
        /// row, whose createTime is the local time of the latest call. The model's createTime and
        /// updateTime are stored as BillcreateTime and BillupdateTime.
        /// </summary>
        public override bool Add(IDataBase db, RaldalinNewOrder model)
        {
            var sql = @"
                        delete from raldalin_sys_data..RaldalinOriginalOrder where shopId=@shopId and orderID=@orderID;
                        insert into raldalin_sys_data..RaldalinOriginalOrder(shopId,orderID,userCode,userName,OrderState,finalFee,dlyFee,parentID,
                        BillcreateTime,BillupdateTime,createTime,storageID,OriginalInfo)
                        values(@shopId,@orderID,@userCode,@userName,@OrderState,@finalFee,@dlyFee,@parentID,
                        @BillcreateTime,@BillupdateTime,@createTime,@storageID,@OriginalInfo)";
            db.AddInParam("shopId", model.shopID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("OrderState", model.OrderState);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            db.AddInParam("parentID", model.parentID);
            db.AddInParam("BillcreateTime", model.createTime);
            db.AddInParam("BillupdateTime", model.updateTime);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("storageID", model.storageID);
            db.AddInParam("OriginalInfo", model.OriginalInfo);
            return db.ExecSQL(sql);
        }

        public override bool Update(IDataBase db, RaldalinNewOrder model,bool isUpdateBillDate)
        {
            string temp = "";
            if (isUpdateBillDate)
            {
                temp += "BillupdateTime=@BillupdateTime,";
                db.AddInParam("BillupdateTime", model.updateTime);
            }
            var sql = $@"
                update raldalin_sys_data..RaldalinOriginalOrder 
                set {temp}BillcreateTime=@BillcreateTime,
                OriginalInfo=@OriginalInfo,OrderState=@OrderState,finalFee=@finalFee
                where shopId=@shopid and orderID=@orderID;";

            db.AddInParam("shopId", model.shopID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("OrderState", model.OrderState);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("BillcreateTime", model.createTime);
            db.AddInParam("OriginalInfo", model.OriginalInfo);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Same as Update, but both bill times are left untouched, so GetLastUpdateTime is not
        /// moved by this call.
        /// </summary>
        public override bool UpdateContent(IDataBase db, RaldalinNewOrder model)
        {
            var sql = $@"
                update raldalin_sys_data..RaldalinOriginalOrder 
                set OriginalInfo=@OriginalInfo,OrderState=@OrderState,finalFee=@finalFee
                where shopId=@shopid and orderID=@orderID;";

            db.AddInParam("shopId", model.shopID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("OrderState", model.OrderState);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("OriginalInfo", model.OriginalInfo);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// The row is not removed. Its OrderState becomes the enum name TRADE_CANCELLED, and it is
        /// matched by table ID rather than by shop and order id.
        /// </summary>
        public override bool DeleteOriginOrder(IDataBase db, int originId)
        {
            string sql = "update raldalin_sys_data..RaldalinOriginalOrder set OrderState=@OrderState where ID=@originId";
            db.AddInParam("OrderState", OrderTradeStatusEnum.TRADE_CANCELLED.ToString());
            db.AddInParam("originId", originId);
            return db.ExecSQL(sql);
        }

        public override RaldalinNewOrder Exists(IDataBase db, string orderId, int shopId)
        {
            // Only orderID and OriginalInfo are selected, so only those fields of the returned
            // entity come from the database.
            string sql = @"select orderID,OriginalInfo from raldalin_sys_data..RaldalinOriginalOrder where shopId=@shopId and orderID=@orderID";
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderID", orderId);
            return db.GetDataRow(sql).ToEntity<RaldalinNewOrder>();
        }

        /// <summary>
        /// 根据 ERP发货单号 获取电商订单信息(支持发货单与退货单)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpOrderNo"></param>
        /// <returns></returns>
        public override RaldalinNewOrder GetOrderBuyErpNo(IDataBase db, string erpOrderNo)
        {
            // Each branch takes at most one row, so the union yields up to two rows: one from the
            // order table and one from the returned-order table. The return id is aliased to
            // erpOrderNo so both map onto the same entity field.
            string sql = "select top 1 erpOrderNo,shopID from raldalin_sys_data..RaldalinOriginalOrder where erpOrderNo=@erpOrderNo " +
                "union all " +
                " select top 1 erpReturnedOrderID as erpOrderNo,shopID from raldalin_sys_data..RaldalinNewReturnedOrder where erpReturnedOrderID=@erpOrderNo";
            db.AddInParam("erpOrderNo", erpOrderNo);
            return db.GetDataRow(sql).ToEntity<RaldalinNewOrder>();
        }
        /// <summary>
        /// 获取订单最后一次处理时间
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override DateTime GetLastUpdateTime(IDataBase db, int shopId)
        {
            // Fallback used when the shop has no rows or only null BillupdateTime values. MAX over
            // no rows gives one NULL row, which the outer "is not null" filter drops, so
            // GetDataRow then returns no row.
            DateTime result = DateTime.Parse("2020-04-01 00:00:00");
            string sql = $@"select BillupdateTime from (
                            select MAX(BillupdateTime) as BillupdateTime
                        from {"raldalin_sys_data.."}RaldalinOriginalOrder where shopId={shopId})a 
                        where BillupdateTime is not null";
            var maxTime = db.GetDataRow(sql);
            if (maxTime == null)
            {
                return result;
            }
            return maxTime["BillupdateTime"].ToDateTimeIfNull(result);

        }

        public override List<RaldalinNewOrder> GetUnSyncErpCancelList(IDataBase db, int shopId)
        {
            // Picks closed orders for the shop that have no RaldalinNewOrder row and a log row whose
            // status is not 1. Because b.status is compared in the WHERE clause, an order with no
            // log row at all is excluded too.
            var sql = $@"select raldalin.userCode,raldalin.orderID,raldalin.OriginalInfo 
             from {"raldalin_sys_data.."}RaldalinOriginalOrder raldalin
             left join {"raldalin_sys_data.."}RALDALINOrderLog b on raldalin.shopId=b.shopID and raldalin.orderID=b.OrderId
             left join {"raldalin_sys_data.."}RaldalinNewOrder c on raldalin.shopId=c.shopID and raldalin.orderID=c.orderID
            where raldalin.shopId={shopId}  and raldalin.OrderState='TRADE_CLOSED' and b.status!=1 and c.ID is null ";
            // Only userCode, orderID and OriginalInfo are filled on each entity.
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 获取电商下载订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        public override PageResult<List<RaldalinNewOrder>> GetOriginOrderList(IDataBase db, QueryPageParam param)
        {
            // Page size, columns, source, sort and filters are set on db before GetResultToTable,
            // which runs the page and fills rowCount and pageCount. The left join keeps downloaded
            // orders with no RaldalinNewOrder row, and their ErpOrderNo and isSync come back
            // empty. Rows are ordered by a.ID, newest first.
            var shopId = param.shopId;
            int pageCount;
            int rowCount;
            int pageIndex = param.pageIndex;
            db.PageSize = param.pageSize;
            db.ColumnNames = @"a.ID,a.OrderID,b.ErpOrderNo,a.OriginalInfo,a.OrderState,b.isSync";
            db.AddSelect($@"{"raldalin_sys_data.."}RaldalinOriginalOrder a
                            left join {"raldalin_sys_data.."}RaldalinNewOrder b on a.orderID = b.orderId and b.shopId = {shopId}", "a.ID desc");
            db.AddFilter($@"a.shopid={shopId}");
            // A blank or whitespace-only keyword adds no filter, so every order of the shop is
            // listed.
            if (!string.IsNullOrWhiteSpace(param.keyword))
                db.AddWhereByTextBox("a.OrderID", param.keyword, QueryOperator.Like);
            var list = db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>()
            {
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = param.pageSize,
                data = list
            };
        }
    }
}
