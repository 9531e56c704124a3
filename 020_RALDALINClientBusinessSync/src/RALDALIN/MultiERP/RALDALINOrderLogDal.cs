/*
 * Pages through a shop's order log rows with status 1, joins each to its multi-ledger order
 * header, and then attaches the order's split rows. GetSuccessList builds the query on the shared
 * IDataBase builder and runs it for one page. It then passes that page's order ids to
 * getchildList, which reads the split table through the same db in a single query. The split rows
 * are matched back to their parents by OrderId.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using System;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    public class RALDALINOrderLogDal : InterFace.RALDALINOrderLogDal
    {
        /// <summary>
        /// 获取成功订单和更新订单状态
        /// 多账套
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="param"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RALDALINOrderLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // The inner join needs order id, ERP order number and shop id to all match, so log
            // rows with no matching header row are left out of the page.
            db.AddSelect(@"
               RaldalinMultiNewOrder a 
               inner join RALDALINOrderLog p on  a.orderID=p.orderID and a.erpOrderNo=p.ErpOrderId and a.shopId=p.shopId ", "p.ID");
            // ErpOrderId comes from the header's erpOrderNo and syncStatus from its issync, so the
            // sync fields describe the header table rather than the log.
            db.ColumnNames = @" p.Id,p.OrderId,a.erpOrderNo as ErpOrderId,p.status,p.content,p.[desc],p.createTime,a.updateTime,p.JobbatchId,
                           a.issync as syncStatus,a.[message],a.parentOrderId AS ParentOrderId,a.IsAddBuyBill,SyncPayState,a.SyncOrderStopOutStorage
                           ";
            db.AddInWhere("p.status", "1");
            // The order number filter is a substring match bound through a parameter; a missing or
            // empty key adds no filter.
            if (param.ContainsKey("orderno") && !string.IsNullOrEmpty(param["orderno"]))
            {
                db.AddInParam("orderno", param["orderno"]);
                db.AddFilter("p.OrderId like '%'+@orderno+'%'");
            }
            // syncStatus is converted with ToInt32IfNullOrEmpty and compared exactly; a
            // whitespace-only value adds no filter.
            if (param.ContainsKey("syncStatus") && !string.IsNullOrWhiteSpace(param["syncStatus"]))
            {
                db.AddInParam("syncStatus", param["syncStatus"].ToInt32IfNullOrEmpty());
                db.AddFilter("a.issync=@syncStatus");
            }
            db.AddInWhere("a.shopId", shopId.ToString());
            // Headers with isCancel 1 are excluded; in SQL a NULL isCancel also fails the != test,
            // so those rows drop out too.
            db.AddFilter("a.isCancel!=1");
            db.PageSize = pageSize;
            db.SortColumnNames = "a.Id desc";
            // Page size and sort order, newest header id first, are set before GetResultToTable,
            // which fills rowCount and pageCount for the caller.
            List<Model.RALDALINOrderLog> list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RALDALINOrderLog>();
            // A null or empty page is returned as is, and the split query is skipped.
            if (list == null || list.Count < 1)
            {
                return list;
            }
            //获取订单号列表
            List<string> orderIds = list.Select(s => s.OrderId).ToList();
            //子订单
            List<RALDALINOrderLog> childItem = getchildList(db, shopId, orderIds);
            // An order with no splits gets an empty childItem list, because FindAll returns an
            // empty list rather than null.
            foreach (var item in list)
            {
                item.childItem = childItem.FindAll(x => x.OrderId == item.OrderId);
            }
            return list;
        }

        /// <summary>
        /// 获取子账套订单微处理列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        private List<Model.RALDALINOrderLog> getchildList(IDataBase db, int shopId, List<string> orderIds)
        {
            // With no ids, a new empty list is returned and no IN clause is built.
            if (orderIds == null || orderIds.Count < 1)
            {
                return new List<Model.RALDALINOrderLog>();
            }
            // The ids go into the IN list text through ToJoinSqlString, and shopId is written into
            // the SQL as a quoted literal.
            string orderIdStr = orderIds.ToJoinSqlString();
            string sql = string.Format(@"SELECT  
                                    a.Id,a.orderID,a.shopId,a.erpOrderNo,a.dbName,a.isSync
                                FROM 
                                    RaldalinMultiNewOrderSplit a
                                WHERE a.orderId in({0})
                                AND a.shopID ='{1}';
                                ", orderIdStr, shopId);
            // Split rows are mapped onto the same RALDALINOrderLog type as the parents, and only
            // the selected columns are filled.
            DataTable dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<Model.RALDALINOrderLog>();
        }
    }
}
