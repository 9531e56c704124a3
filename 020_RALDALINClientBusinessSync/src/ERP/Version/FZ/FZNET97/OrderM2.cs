/*
 * Fills the order-sync slot for this ERP version without doing any order work. Each of the five
 * overrides throws NotImplementedException with the same message before touching its arguments. A
 * caller that routes order import, log import, unsynced listing, order detail or ERP order
 * deletion to this class gets that exception instead of a result.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    /// <summary>
    /// 单据
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// 批量导入订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // No database, API or list access happens before the throw, so a batch import through
            // here leaves nothing half written.
            throw new NotImplementedException("FZNET10实现");
        }

        /// <summary>
        /// 根据订单日志导入订单【过账（出库）日志的时候】
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            throw new NotImplementedException("FZNET10实现");
        }

        /// <summary>
        /// 获取未同步的订单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Throws even for a valid db and shopId; an empty list is not returned in its place.
            throw new NotImplementedException("FZNET10实现");
        }

        /// <summary>
        /// 获取宜定平台商品详情
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            throw new NotImplementedException("FZNET10实现");
        }

        /// <summary>
        /// 删除erp未出库单据信息接口
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Throws rather than returning false, so callers cannot read the outcome as a failed
            // deletion.
            throw new NotImplementedException("FZNET10实现");
        }
    }
}
