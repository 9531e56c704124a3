/*
 * Keeps the V130 OrderM2 behaviour for version 1.6.0 but replaces the order payment step with one
 * that writes nothing.
 */
using System;
using System.Data.Common;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    /// <summary>
    /// V1.6.0，增加付款账号为0，也在erp上生成付款记录表，为给企友财现金管理提供单据
    /// </summary>
    public class OrderM2 : global::RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V130.OrderM2
    {
        /// <summary>
        /// V1.6.0去掉
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="orderIndexId"></param>
        /// <param name="order"></param>
        public override string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, Int32 orderIndexId, OrderIndexResult order)
        {
            // The database, configs and order are ignored; null is returned, and no payment
            // information is added.
            return null;
        }
    }
}
