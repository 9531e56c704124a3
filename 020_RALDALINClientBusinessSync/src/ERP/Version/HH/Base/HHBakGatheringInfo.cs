/*
 * Holds one record that links a voucher code and order number to an e-commerce order number, a
 * customer id and a gathering voucher code; it has properties only and no behaviour.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    public class HHBakGatheringInfo
    {
        public int vchcode { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string Number { get; set; }

        public string ECOrderNo { get; set; }

        public string BtypeId { get; set; }

        public int GatheringVchCode { get; set; }
    }
}
