/*
 * Builds ERP bill numbers by putting a fixed two-letter prefix in front of an order id.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS
{
    /// <summary>
    /// 获取最新单据编号
    /// </summary>
    public class BillNumberHelper
    {
        #region 获取单据编号
        public static string GetErpNumber(string orderId)
        {
            return "EC" + orderId;
        }

        public static string GetTH_ErpNumber(string orderId)
        {
            // Replace removes every occurrence of XSTHD, not only a leading one, so "XSTHD123"
            // becomes "ET123".
            orderId = orderId.Replace("XSTHD", "");
            return "ET" + orderId;
        }
        public static string GetErpABillNumber(string orderId)
        {
            return "EK" + orderId;
        }
        #endregion
    }
}
