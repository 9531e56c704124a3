using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
namespace RALDALIN.Client.Business.Sync.ERP.Interface
{

    /// <summary>
    /// 用于各个版本进行功能开发
    /// </summary>
    public abstract class IOrderM4
    {
        /// <summary>
        /// Same contract as the M5 base: every version must supply batch import under the given job
        /// batch id.
        /// </summary>
        public abstract ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders);

        /// <summary>
        /// Raised through callEvent once per order with the outcome of its import.
        /// </summary>
        public event writeOrderHandler importOrderEvent;

        public virtual ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            // Null means wave import is not offered by this version, so callers must handle a null
            // result.
            return null;
        }

        public void callEvent(RaldalinConfig cfg, OrderIndexResult order, bool isSuccess)
        {
            // The null check lets the event go unsubscribed without an exception.
            if ((importOrderEvent != null))
            {
                importOrderEvent(cfg, order, isSuccess);
            }
        }

        /// <summary>
        ///  获取未与电商平台 同步的订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public abstract List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId);


        /// <summary>
        ///  删除ERP订单【补偿机制】
        /// </summary>
        /// <param name="order"></param>
        public abstract bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order);

        /// <summary>
        ///  获取已存在的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // An empty list means nothing is treated as already imported unless a version
            // overrides this.
            return new List<RaldalinNewOrder>();
        }

        /// <summary>
        /// 根据电商明细 获取ERP销售单据的明细 用于回写
        /// 
        /// 说明： 订单导入完成后【审批阶段】、整理了五金ERP 实际处理后的订单商品 的明细
        ///        -》后期对于订单中有赠品的 可能在处理阶段就会去掉这个赠商品 ，而回传结果也去掉了该商品
        ///        -》因此  需要根据OrderIndexResult 结合 ERP 订单的实际结果 。结合过滤得到最终给电商平台回传的实际结果。
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public abstract OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder);

        /// <summary>
        /// 根据历史【日志】订单 批量转换成ERP中的销售单
        /// 
        /// 作废日志订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public abstract string ImportOrderByLog(RaldalinConfig cfg, int logId);

        /// <summary>
        /// 查找已经作废的订单信息(通过OrderId查找)
        /// </summary>
        /// <returns></returns>
        public abstract DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg);

        /// <summary>
        /// 获取某一天导入的订单数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public virtual Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Throws for any range unless a version overrides it with its own counting.
            throw new NotImplementedException();
        }


        public virtual List<ParamUpdateEcOrderIndex> GetEcOrderIndexResult(IDataBase db, RaldalinConfig cfg, List<string> erpOrderIds)
        {
            // Unlike the M5 base, versions here also have to implement the cancelled order lookup
            // above; this one may stay unimplemented.
            throw new NotImplementedException();
        }


    }

}
