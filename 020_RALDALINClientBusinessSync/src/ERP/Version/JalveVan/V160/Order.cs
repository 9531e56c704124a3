/*
 * Keeps the V120 order behaviour for version 1.6.0 and changes only the order payment step, which
 * adds nothing here.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.JalveVan;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    /// <summary>
    /// 1.6.0 订单相关
    /// </summary>
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120.Order
    {
        /// <summary>
        /// 不添加付款账号为0的原先付款编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="orderIndexId"></param>
        /// <param name="order"></param>
        public override string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, Int32 orderIndexId, OrderIndexResult order)
        {
            // Returns null without touching the database, so no payment record is written for the
            // order.
            return null;
        }
    }
}
