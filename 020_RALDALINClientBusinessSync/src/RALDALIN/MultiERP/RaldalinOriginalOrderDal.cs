/*
 * Pages a shop's original orders for the multi-ledger view, pairing each with the sync flag from
 * its multi-ledger header and a list of its split ERP order numbers. GetOriginOrderList sets page
 * size, columns, source and filters on the shared db builder. It then runs one page and wraps the
 * rows and counts in a PageResult.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    public class RaldalinOriginalOrderDal : InterFace.RaldalinOriginalOrderDal
    {
        /// <summary>
        /// 多账套
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetOriginOrderList(IDataBase db, QueryPageParam param)
        {
            int shopId = param.shopId;
            db.PageSize = param.pageSize;
            // The subquery joins every split of the order into one string through FOR XML
            // PATH(''). Splits in ledgers A and B give 【A】X1,【B】X2, with a trailing comma, and an
            // order with no splits gives NULL.
            db.ColumnNames = @" a.ID,
                                a.OrderID,
                                 (
                                          select '【'+dbName+'】'+erpOrderNo+',' 
                                          from   RaldalinMultiNewOrderSplit
                                          where  orderID=a.orderID and shopId=A.shopId
                                          FOR
                                            XML PATH('')
                                 )as ERPOrderNO,
                                a.OriginalInfo,
                                a.OrderState,
                                b.isSync";
            // The left join keeps original orders that have no header row, and their isSync is
            // then NULL.
            db.AddSelect(string.Format(@"RaldalinOriginalOrder a
                            left join RaldalinMultiNewOrder b on a.orderID = b.orderId and b.shopId = {0}", shopId), "a.ID desc");

            db.AddFilter(string.Format(@"a.shopid={0}", shopId));
            // A blank or whitespace keyword adds no order id condition.
            if (!string.IsNullOrWhiteSpace(param.keyword))
            {
                db.AddWhereByTextBox("a.OrderID", param.keyword);
            }
            int pageCount;
            int rowCount;
            var resList = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount).ToEntitiyList<Model.RaldalinNewOrder>();
            // The result repeats the requested page size next to the counts filled in by the
            // query.
            return new PageResult<List<RaldalinNewOrder>>()
            {
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = param.pageSize,
                data = resList
            };
        }
    }
}
