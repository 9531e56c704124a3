/*
 * Declares enums for order payment type, custom-field placement and trade status. Description
 * attributes give Chinese display text to some members, and several names are aliases that share
 * another member's value.
 */
using System.ComponentModel;

namespace RALDALIN.Client.Model.APIResult
{

    /// <summary>
    /// #### 支付方式
    /// </summary>
    public enum OrderPayTypeEnum
    {
        /// <summary>
        /// Numbering starts at 1, so an unset field of this type holds 0, which no member names.
        /// </summary>
        onLine = 1,
        Less = 2,
        unPay = 3
    }


    /// <summary>
    /// #### 构建电商自定义类
    /// </summary>
    public enum APIOrderCustomFieldType
    {
        /// <summary>
        /// 表头和表体
        /// </summary>
        [Description("表头和表体")]
        HeaderAndBody = 0,

        /// <summary>
        /// 表头
        /// </summary>
        [Description("表头")]
        Header = 1,

        /// <summary>
        /// 表体
        /// </summary>
        [Description("表体")]
        Body = 2,
        Index = 3,
        Child = 4,
        Parent = 5,
        OrderHead = 6,
        /// <summary>
        /// Master and Detail alias Header and Body, so they equal 1 and 2, and ToString may print
        /// either name.
        /// </summary>
        Master = Header,
        Detail = Body,
    }

    /// <summary>
    /// #### 交易状态
    /// </summary>
    public enum OrderTradeStatusEnum
    {
        [Description("待付款")]
        WAIT_BUYER_PAY = 0,

        [Description("待发货")]
        WAIT_SELLER_SEND_GOODS = 1,

        [Description("卖家部分发货")]
        SELLER_PART_SEND_GOODS = 2,

        [Description("待收货（已发货）")]
        WAIT_BUYER_CONFIRM_GOODS = 3,

        [Description("交易完成")]
        TRADE_FINISHED = 4,

        [Description("已作废")]
        TRADE_CLOSED = 5,

        [Description("未知")]
        UNKONW = 6,

        [Description("已删除")]
        DELETED = 7,
        TRADE_NO_CREATE_PAY = 8,
        TRADE_CANCELLED = 9,
        TRADE_BUYER_SIGNED = 10,
        未分配 = 11,
        已发货 = 12,
        已完成 = 13,
        /// <summary>
        /// Unknown, UNKNOWN and FINISHED alias 6 and 4, so values 14, 17 and 20 are left without
        /// any name.
        /// </summary>
        Unknown = UNKONW,
        Cancel = 15,
        Void = 16,
        FINISHED = TRADE_FINISHED,
        TRADE_CANCELED = 18,
        ALL = 19,
        UNKNOWN = UNKONW,
        WP_S = 21,
        RefundFail = 22,
        Refunded = 23,
    }
}
