using System;

namespace RALDALIN.SDK.BelvaLix.Enum
{
    /// <summary>
    /// Enum EsShopOrderState
    /// </summary>
    [Serializable]
    public enum EsShopOrderState
    {
        /// <summary> 等待买家付款. </summary>
        WAIT_BUYER_PAY = 0,

        /// <summary> 买家已经付款,等待卖家发货. </summary>
        WAIT_SELLER_SEND_GOODS = 1,

        /// <summary> 卖家已经发货,等待买家确认. </summary>
        WAIT_BUYER_CONFIRM_GOODS = 2,

        /// <summary> 订单成功，未付款. </summary>
        TRADE_FINISHED = 3,

        /// <summary> 订单取消. </summary>
        TRADE_CLOSED = 4
    }
}
