namespace RALDALIN.SDK.RENMETRA
{
    /// <summary>
    /// 单据类型(vchtype)：提交与查询单据时按单据表区分
    /// </summary>
    public enum ExpandBillAdd
    {
        /// <summary>
        /// 收款单
        /// </summary>
        DlyGathering = 4,
        /// <summary>
        /// 进货退货单
        /// </summary>
        DlyReturnBuy = 6,
        /// <summary>
        /// 报损单
        /// </summary>
        DlyReported = 9,
        /// <summary>
        /// 销售出库单
        /// </summary>
        DlySale = 11,
        /// <summary>
        /// 报溢单
        /// </summary>
        DlyOverflow = 14,
        /// <summary>
        /// 拆并单
        /// </summary>
        DlyCombine = 16,
        /// <summary>
        /// 调拨单
        /// </summary>
        DlyAlloca = 21,
        /// <summary>
        /// 进货单
        /// </summary>
        DlyBuy = 34,
        /// <summary>
        /// 销售退货单
        /// </summary>
        DlyReturn = 45,
        /// <summary>
        /// 库存发货单
        /// </summary>
        DlyHold = 47,
        /// <summary>
        /// 其他入库单
        /// </summary>
        DlyQT = 140,
        /// <summary>
        /// 其他出库单
        /// </summary>
        DlyQTOut = 141,
        /// <summary>
        /// 销售订单
        /// </summary>
        DlyOrder = 151,
    }
}
