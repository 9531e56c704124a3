/*
 * Stores, updates and queries one shop's raw e-commerce orders in the RaldalinOriginalOrder table
 * through the shared IDataBase helper, where each row is keyed by shopId and orderID. Each method
 * registers its named parameters on the same db object before calling ExecSQL, GetDataRow or a
 * paging call, so the parameters must be added before that call runs. Orders are closed by
 * changing their OrderState rather than by removing the row. GetLastUpdateTime reads back the
 * newest bill update time, GetUnSyncErpCancelList picks out closed orders not yet in
 * RaldalinNewOrder, and GetOriginOrderList pages the table joined to its ERP sync state.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RaldalinOriginalOrderDal : InterFace.RaldalinOriginalOrderDal
    {
        /// <summary>
        /// 保存原始订单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool Add(IDataBase db, RaldalinNewOrder model)
        {
            // The delete and insert run as one batch, so saving an order that already exists
            // replaces its row instead of adding a second one for the same shopId and orderID.
            string sqlOriginalOrder =
                @"
                        delete from raldalin_sys_data.RaldalinOriginalOrder where shopId=@shopId and orderID=@orderID;
                        insert into raldalin_sys_data.RaldalinOriginalOrder(shopId,orderID,userCode,userName,OrderState,finalFee,dlyFee,parentID,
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
            // The bill times come from the source order, while createTime below records when this
            // row was written, using local server time.
            db.AddInParam("BillcreateTime", model.createTime);
            db.AddInParam("BillupdateTime", model.updateTime);
            db.AddInParam("createTime", DateTime.Now);
            db.AddInParam("storageID", model.storageID);
            db.AddInParam("OriginalInfo", model.OriginalInfo);
            return db.ExecSQL(sqlOriginalOrder);
        }

        /// <summary>
        /// 保存原始订单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool Update(IDataBase db, RaldalinNewOrder model, bool isUpdateBillDate)
        {
            string updateBillDate = "";
            // When true, the SET list gets an extra leading assignment, for example "set
            // BillupdateTime=@BillupdateTime,BillcreateTime=@BillcreateTime,..."; when false, the
            // stored BillupdateTime keeps its value.
            if (isUpdateBillDate)
            {
                updateBillDate += "BillupdateTime=@BillupdateTime,";
                db.AddInParam("BillupdateTime", model.updateTime);
            }

            // Only the bill create time, payload, state and final fee are rewritten; userCode,
            // fees other than finalFee and the row's own createTime stay as first inserted.
            string sqlOriginalOrder = $@"
                update raldalin_sys_data.RaldalinOriginalOrder 
                set {updateBillDate}BillcreateTime=@BillcreateTime,
                OriginalInfo=@OriginalInfo,OrderState=@OrderState,finalFee=@finalFee
                where shopId=@shopid and orderID=@orderID;";

            db.AddInParam("shopId", model.shopID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("OrderState", model.OrderState);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("BillcreateTime", model.createTime);
            db.AddInParam("OriginalInfo", model.OriginalInfo);
            return db.ExecSQL(sqlOriginalOrder);
        }

        /// <summary>
        /// 更新订单内容
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool UpdateContent(IDataBase db, RaldalinNewOrder model)
        {
            // Same as Update but leaves both bill times alone, changing only the payload, state
            // and final fee.
            string sqlOriginalOrder = $@"
                update raldalin_sys_data.RaldalinOriginalOrder 
                set OriginalInfo=@OriginalInfo,OrderState=@OrderState,finalFee=@finalFee
                where shopId=@shopid and orderID=@orderID;";

            db.AddInParam("shopId", model.shopID);
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("OrderState", model.OrderState);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("OriginalInfo", model.OriginalInfo);
            return db.ExecSQL(sqlOriginalOrder);
        }

        /// <summary>
        /// 禁用ERP订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="originId"></param>
        /// <returns></returns>
        public override bool DeleteOriginOrder(IDataBase db, int originId)
        {
            // Matches on the row's ID column, not on orderID, and only sets OrderState to
            // TRADE_CLOSED, so the row remains and later queries on TRADE_CLOSED, such as
            // GetUnSyncErpCancelList, still see it.
            string sql = $@"update raldalin_sys_data.RaldalinOriginalOrder set OrderState=@OrderState where ID=@originId";
            db.AddInParam("OrderState", OrderTradeStatusEnum.TRADE_CLOSED.ToString());
            db.AddInParam("originId", originId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 判断是否存在原始订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderId"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override RaldalinNewOrder Exists(IDataBase db, string orderId, int shopId)
        {
            // Only orderID and OriginalInfo are selected, so on the returned entity all other
            // fields keep their default values.
            string sql = $@"select orderID,OriginalInfo from raldalin_sys_data.RaldalinOriginalOrder where shopId=@shopId and orderID=@orderID";
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderID", orderId);
            return db.GetDataRow(sql).ToEntity<RaldalinNewOrder>();
        }

        /// <summary>
        /// 查询最后更新时间
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override DateTime GetLastUpdateTime(IDataBase db, int shopId)
        {
            // Fixed lower bound returned when the shop has no rows or no non-null BillupdateTime.
            DateTime minTime = DateTime.Parse("2020-04-01 00:00:00");
            // MAX over zero rows still yields one row holding NULL; the outer "is not null" filter
            // drops that row, so GetDataRow finds nothing and the code below returns minTime.
            string sql = $@"select BillupdateTime from (
                            select MAX(BillupdateTime) as BillupdateTime
                        from {RaldalinTableName.RaldalinSysDatabase}RaldalinOriginalOrder where shopId={shopId})a 
                        where BillupdateTime is not null";
            var data = db.GetDataRow(sql);
            if (data == null)
            {
                return minTime;
            }

            // Second guard: a NULL value in the row also falls back to minTime.
            return data["BillupdateTime"].ToDateTimeIfNull(minTime);
        }

        /// <summary>
        /// 查询未同步到ERP的取消订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncErpCancelList(IDataBase db, int shopId)
        {
            // Closed orders whose log entry is not status 1 and that have no row in
            // RaldalinNewOrder; the b.status condition in WHERE means orders without any log row are
            // left out as well.
            string sql = $@"select raldalin.userCode,raldalin.orderID,raldalin.OriginalInfo 
             from {RaldalinTableName.RaldalinSysDatabase}RaldalinOriginalOrder raldalin
             left join {RaldalinTableName.RaldalinSysDatabase}RALDALINOrderLog b on raldalin.shopId=b.shopID and raldalin.orderID=b.OrderId
             left join {RaldalinTableName.RaldalinSysDatabase}RaldalinNewOrder c on raldalin.shopId=c.shopID and raldalin.orderID=c.orderID
            where raldalin.shopId={shopId}  and raldalin.OrderState='TRADE_CLOSED' and b.status!=1 and c.ID is null ";
            // Only userCode, orderID and OriginalInfo are filled on each returned entity.
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 分页查询原始订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetOriginOrderList(IDataBase db, QueryPageParam param)
        {
            int shopId = param.shopId;

            int pageIndex = param.pageIndex;
            // PageSize, ColumnNames, the select source, sort and filters are all state held on db,
            // and GetResultToTable below uses them, so they must be set first.
            db.PageSize = param.pageSize;
            db.ColumnNames = @"a.ID,a.OrderID,b.ErpOrderNo,a.OriginalInfo,a.OrderState,b.isSync";
            // The shopId check in the join condition keeps only the shop's own RaldalinNewOrder
            // row from matching; orders with no such row still appear, with null ErpOrderNo and
            // isSync.
            db.AddSelect(
                $@"{RaldalinTableName.RaldalinSysDatabase}RaldalinOriginalOrder a
                            left join {RaldalinTableName.RaldalinSysDatabase}RaldalinNewOrder b on a.orderID = b.orderId and b.shopId = {shopId}", "a.ID desc");
            db.AddFilter($"a.shopid={shopId}");
            //搜索关键字
            if (!string.IsNullOrWhiteSpace(param.keyword))
            {
                // Applies only when the keyword has non-blank text, filtering OrderID with a Like
                // match.
                db.AddWhereByTextBox("a.OrderID", param.keyword, QueryOperator.Like);
            }
            // Passes pageIndex and gets the total row and page counts back through out parameters,
            // which go into the PageResult together with the requested page size.
            var orderList = db.GetResultToTable(pageIndex, out int rowCount, out int pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>()
            {
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = param.pageSize,
                data = orderList
            };
        }

    }
}
