/*
 * Stores orders pulled for multi-database sync in RaldalinMultiNewOrder, keyed by shopID and
 * orderID, and tracks each order's sync state in issync. Add calls exists first. For an order
 * already stored, it either refreshes the row through UpdateState or rewrites it through Update,
 * so repeated pulls update in place rather than adding rows. The integer that Add returns tells
 * which path ran. GetList pages stored orders, and GetRepairList joins them with the original
 * orders to find those that still need syncing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// RaldalinNewOrder数据访问类:RaldalinNewOrder
    /// </summary>
    public class RaldalinMultiNewOrderDal
    {
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public virtual int Add(IDataBase db, RaldalinMultiNewOrder model)
        {

            // Looks up the stored row with the same shopID and orderID; only a missing row leads
            // to an insert.
            var result=exists(db, model);
            if (result!=null)
            {
                // Return codes: a positive id after an insert, 0 when a write fails, -1000 when
                // the stored dataVersion equals the incoming one, and -2000 when a different
                // version was rewritten.
                var code = -2000;//已经存在订单,上次拉取成功
                // Same version: only SplitRule, originalInfo, issync, remark, syncCount and
                // updateTime are refreshed. Example: stored version 3 and incoming 3 give -1000,
                // while incoming 4 goes to Update and gives -2000.
                if (result.dataVersion == model.dataVersion)
                {
                    //当前版本一样，已存在有效订单(意味着上次拉成功)
                    if (!UpdateState(db, model))
                    {
                        return 0;
                    }
                    return -1000;//订单已经存在有效订单，处理失败
                }
                // Different version: every business column is overwritten and syncCount goes up by
                // one.
                if (!Update(db,model))
                {
                    return 0;
                }
                return code;//成功
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into RaldalinMultiNewOrder(");
            strSql.Append(@"orderID,userCode,userName,
                itemsQty,finalFee,dlyFee,issync,createTime,
                updateTime,shopID,billType,billTypeName,
                remark,dataVersion,
                SplitRule,originalInfo)");
            strSql.Append(" values (");
            strSql.Append(@"@orderID,@userCode,@userName,
                    @itemsQty,@finalFee,@dlyFee,@issync,@createTime,
                    @updateTime,@shopID,@billType,@billTypeName,
                    @remark,@dataVersion,
                    @SplitRule,@originalInfo)");
            // @@IDENTITY returns the last identity value made in the session, which
            // ExecSQLReturnObj hands back as the new row id.
            strSql.Append(";select @@IDENTITY");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            db.AddInParam("issync", model.issync);
            db.AddInParam("createTime", model.createTime);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("message", model.message);
            db.AddInParam("billType", model.BillType);
            db.AddInParam("billTypeName", model.BillTypeName);
            db.AddInParam("remark", model.remark);
            db.AddInParam("dataVersion", model.dataVersion);

            db.AddInParam("SplitRule", model.SplitRule);
            db.AddInParam("originalInfo", model.OriginalInfo);

            // A null scalar maps to 0, the same value the update paths return on failure;
            // otherwise the numeric identity is converted to an int.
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
        /// 更新一条数据
        /// </summary>
        public virtual bool Update(IDataBase db,RaldalinMultiNewOrder model)
        {
            StringBuilder strSql = new StringBuilder();
            // syncCount is raised in SQL rather than taken from the model, so each rewrite adds
            // one to the stored count; createTime is never changed by this statement.
            strSql.Append(@"update RaldalinMultiNewOrder set 
                                        SplitRule=@SplitRule,
                                        originalInfo=@originalInfo,
                                userCode=@userCode,
                                userName=@userName,
                                itemsQty=@itemsQty,
                                finalFee=@finalFee,
                                dlyFee=@dlyFee,
                                billType=@billType,
                                billTypeName=@billTypeName,
                                issync=@issync,
                                remark=@remark,
                                dataVersion=@dataVersion,
                                syncCount=syncCount+1,
                                updateTime=@updateTime 
                            where shopId=@shopId and  orderID=@orderID");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            db.AddInParam("issync", model.issync);
            db.AddInParam("billType", model.BillType);
            db.AddInParam("billTypeName", model.BillTypeName);
            db.AddInParam("remark", model.remark);
            db.AddInParam("dataVersion", model.dataVersion);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("SplitRule", model.SplitRule);
            db.AddInParam("originalInfo", model.OriginalInfo);
            return db.ExecSQL(strSql.ToString());
        }

        /// <summary>
        /// 更新订单状态
        /// </summary>
        public virtual bool UpdateState(IDataBase db, string orderID,int shopId, EnumMultiBillSysncState state)
        {
            var strSql = new StringBuilder();
            strSql.Append(@"update RaldalinMultiNewOrder set 
                issync=@issync,
                updateTime=@updateTime 
                where shopId=@shopId and  orderID=@orderID");
            db.AddInParam("orderID", orderID);
            db.AddInParam("issync", (int)state);
            db.AddInParam("updateTime", DateTime.Now);
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(strSql.ToString());
        }
        /// <summary>
        /// 更新一条数据
        /// </summary>
        public virtual bool UpdateState(IDataBase db, RaldalinMultiNewOrder model)
        {
            // Unlike Update, this leaves userCode, userName, quantities, fees and bill type as
            // they are stored.
            string strSql = string.Format(@"update RaldalinMultiNewOrder set 
                                        SplitRule=@SplitRule,
                                        originalInfo=@originalInfo,
                dataVersion=@dataVersion,
                issync=@issync,
                remark=@remark,
                syncCount=syncCount+1,
                updateTime=@updateTime 
                where shopId=@shopId and  orderID=@orderID");
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("userCode", model.userCode);
            db.AddInParam("userName", model.userName);
            db.AddInParam("itemsQty", model.itemsQty);
            db.AddInParam("finalFee", model.finalFee);
            db.AddInParam("dlyFee", model.dlyFee);
            db.AddInParam("issync", model.issync);
            db.AddInParam("createTime", model.createTime);
            db.AddInParam("updateTime", model.updateTime);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("message", model.message);
            db.AddInParam("billType", model.BillType);
            db.AddInParam("billTypeName", model.BillTypeName);
            db.AddInParam("remark", model.remark);
            db.AddInParam("dataVersion", model.dataVersion);
            db.AddInParam("SplitRule", model.SplitRule);
            db.AddInParam("originalInfo", model.OriginalInfo);
            return db.ExecSQL(strSql);

        }
        /// <summary>
        /// 是否存在该记录(如果存在则返回记录)
        /// </summary>
        public virtual RaldalinMultiNewOrder exists(IDataBase db,RaldalinMultiNewOrder model)
        {
            StringBuilder strSql = new StringBuilder();
            db.AddInParam("orderID", model.orderID);
            db.AddInParam("shopID", model.shopID);
            strSql.Append(" select * from  RaldalinMultiNewOrder where shopID=@shopID and orderID=@orderID");

            var result= db.GetEntity<RaldalinMultiNewOrder>(strSql.ToString());
            if (result == null)
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinMultiNewOrder>> GetList(IDataBase db,QueryOrderParam param)
        {
            // AddSelect names the aliased table and its key column; filters, the shop condition,
            // page size and sort order then build up on db until GetResultToTable runs the paged
            // query for param.PageIndex and reports total rows and pages.
            db.AddSelect(@"
               RaldalinMultiNewOrder a ", "a.ID");
            db.ColumnNames = "*";
            if (!(String.IsNullOrEmpty(param.OrderId)))
            {
                db.AddInParam("orderno", param.OrderId);

                // The order id filter is a substring match, so "123" matches "A1234".
                db.AddFilter("a.OrderId like '%'+@orderno+'%'");
            }
            #region 处理同步状态
            // A null or empty state list applies no state filter; otherwise the states are joined
            // into an IN list.
            if (param.state!=null&&param.state.Count>0)
            {
                db.AddFilter("a.issync in ("+param.state.ToJoinSqlString()+")");
            }
            #endregion
            db.AddInWhere("a.shopId", param.ShopId.ToString()); db.PageSize = param.PageSize;
            // Newest rows come first, ordered by identity id.
            db.SortColumnNames = "a.Id desc";
            int recordCount, pageCount;
            var list = db.GetResultToTable(param.PageIndex, out recordCount, out pageCount).ToEntitiyList<RaldalinMultiNewOrder>();

            return new PageResult<List<RaldalinMultiNewOrder>>
            {
                data = list,
                pageCount = pageCount,
                pageSize = param.PageSize,
                rowCount = recordCount
            };
        }

        /// <summary>
        /// 获取刷单列表（未同步或需要重新同步的订单）
        /// </summary>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The first part returns original orders in the current import state that were never
            // written to RaldalinMultiNewOrder. The second part returns stored orders in that state
            // or buyer-signed whose sync state is customer success, current-audit failure or not
            // synced.
            string currentState = ERP.Version.OrderImportUtil.GetImportOrderState(db, shopId);//当前导入单据状态
            string signedState = OrderTradeStatusEnum.TRADE_BUYER_SIGNED.ToString();
            List<int> syncStateList = new List<int> { (int)EnumMultiBillSysncState.SuccessCustomer, (int)EnumMultiBillSysncState.NotAuditSysncCurrentFail, (int)EnumMultiBillSysncState.NotSync };
            // The two parts of the union all cannot return the same order, because the first needs
            // the order to be absent from RaldalinMultiNewOrder and the second joins to an
            // existing row there.
            string sql = $@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId=@shopId  and raldalin.OrderState=@orderState
             and raldalin.orderID not in(
              select orderID from RaldalinMultiNewOrder where shopID=@shopId 
             )
             union all
             select raldalin.userCode,raldalin.orderID,raldalin.OriginalInfo 
             from RaldalinMultiNewOrder a
		     inner join raldalinOriginalOrder raldalin  on a.orderID=raldalin.orderID and raldalin.shopID=@shopId and a.shopID=@shopId
             where
             raldalin.shopId=@shopId and raldalin.OrderState in (@orderState,@signedState)
             and a.issync in ({syncStateList.ToJoinSqlString()})";
            // shopId is bound once and reused in every part of the statement.
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", currentState);
            db.AddInParam("signedState", signedState);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
    }

}
