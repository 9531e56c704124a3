/*
 * Holds a terminal-shop customer's ID, number and name together with its raw info string and its
 * creation and update times, on top of RaldalinTableBase.
 */
using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 终端店铺客户原始信息
    /// </summary>
    public class RaldalinEcShopOriginalCustomer: RaldalinTableBase
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public string EcShopCustomerId { get; set; }
        /// <summary>
        /// 客户编号
        /// </summary>
        public string EcShopCustomerNo { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string EcShopCustomerName { get; set; }
        
        public string OriginalInfo { get; set; }

        /// <summary>
        /// Both timestamps are non-nullable, so unset values read as DateTime.MinValue.
        /// </summary>
        public DateTime UpdateTime { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
