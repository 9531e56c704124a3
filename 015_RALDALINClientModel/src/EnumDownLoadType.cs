/*
 * Defines the enums that choose order and return download types, discount calculation, branch
 * selection and ERP customer and product matching. Leading members carry Description text and take
 * implicit values from 0. Later members are numbered explicitly.
 */
using System.ComponentModel;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 下载订单类型枚举
    /// </summary>
    public enum DownLoadOrderTypeEnum
    {
        [Description("销售出库单")]
        SalesWarehousingReceipt = 0,
        [Description("销售订单")]
        SalesSlip = 1,
        [Description("销售订单2")]
        SalesSlip2 = 2,
        [Description("其它单据")]
        SalesSlip3 = 3,
        [Description("其它单据2")]
        SalesSlip4 = 4,
        RepairSaleOutOrder = 5,
        RepairSaleOutOrder2 = 6,
        出库单 = 7,
        /// <summary>
        /// An alias that shares value 1 with SalesSlip, so the two compare equal and a stored 1 may
        /// print as either name.
        /// </summary>
        销售订单 = SalesSlip,
        /// <summary>
        /// Numbering jumps from 7 to 9, so no member has value 8.
        /// </summary>
        SaleDaily = 9,
        SaleOrder = 10,
        标记模式 = 11,
        关联模式 = 12,
        自适应模式 = 13,
        自适应模式2 = 14,
        发货单 = 15,
        Interface1 = 16,
        Interface2 = 17,
        ERPOrderM2 = 18,
        ERPOrderM3 = 19,
        ERPOrderPlus = 20,
        ERPOrderM4 = 21,
        DownLoadOrderTypeGoodsDetail = 22,
        DownLoadOrderTypeMultiOrder = 23,
        DownLoadOrderTypeDefaultM2 = 24,
        M5 = 25,
        M4 = 26,
        M3 = 27,
        M2 = 28,
        Old = 29,
        LowSpeedDownLoad = 30,
        海鼎CRM_商品条码编码电子单据 = 31,
        海鼎CRM_商品条码电子单据 = 32,
        海鼎CRM_商品编码电子单据 = 33,
        标准电子单据 = 34,
        M1 = 35,
        吉客印OMS系统 = 36,
        吉客印WMS系统 = 37,
        吉客印CRM系统 = 38,
        吉客印ERP系统 = 39,
    }


    /// <summary>
    /// 下载订单类型枚举
    /// </summary>
    public enum DownLoadReturnedOrderTypeEnum
    {
        [Description("销售退货单")]
        XSTHD = 0,
        [Description("销售退库单")]
        XSTKD = 1
    }

    /// <summary>
    /// 自动计算折扣
    /// </summary>
    public enum CalculationDiscountType
    {
        [Description("根据线上零售价自动计算折扣")]
        RetailPrice,
        [Description("根据线上优惠自动计算折扣")]
        PreferentialPrice, 
         [Description("根据ERP最近售价自动计算折扣")]
        ERPTraceSalePrice,
        [Description("未开启自动计算")]
        unOpen,
        /// <summary>
        /// Explicit values continue straight after the implicit 0 to 3, so this type covers 0 to 14
        /// with no gaps.
        /// </summary>
        销售 = 4,
        根据优惠金额 = 5,
        FromProdSalePrice = 6,
        Normal = 7,
        None = 8,
        FromMktPrice = 9,
        未知 = 10,
        旧单黑五抹零 = 11,
        CurPreferentialPrice = 12,
        CurRetailPrice = 13,
        Nothing = 14,
    }

    /// <summary>
    /// 选取仓库带出分支机构
    /// </summary>
    public enum AutoSelectStypeByEType
    {
        [Description("根据仓库自动带出分支机构")]
        StockToBranch,
        [Description("根据业务员或往来单位关联职员自动带出分支机构")]
        CusToBranch,
        根据以下配置匹配 = 2,
        Custom = 3,
        NULL = 4,
        关联结算方式 = 5,
        Default = 6,
        EType = 7,
        TagGroup = 8,
    }

    /// <summary>
    /// 自动匹配ERP上的客户
    /// </summary>
    public enum AutoDownLoadCustomerEnum
    {
        [Description("客户下载目录")]
        BTypeParent,
        [Description("手机号匹配")]
        Phone,
        [Description("编号匹配")]
        Number,
        [Description("名称匹配")]
        Name,
        /// <summary>
        /// Values are out of order here: Mobile, UserName and UserCode take 23 to 25, and 4 to 6
        /// are unassigned.
        /// </summary>
        Mobile = 23,
        UserName = 24,
        UserCode = 25,
        /// <summary>
        /// Fullname (7) and FullName (15) are distinct members, and so are Username (8) and
        /// UserName (24). Parsing by name must therefore match case exactly.
        /// </summary>
        Fullname = 7,
        Username = 8,
        autoDownLoadBuyerMobile = 9,
        AutoDownLoadCustomerFullName = 10,
        AutoDownLoadCustomerFullNameCode = 11,
        收货人手机号码 = 12,
        用户全称 = 13,
        用户账号 = 14,
        FullName = 15,
        BTypeNo = 16,
        BTypeMobile = 17,
        BTypeStoreName = 18,
        BTypeStoreCode = 19,
        One = 20,
        Three = 21,
        Two = 22,
        CustomerName = 26,
        Code = 27,
    }

    /// <summary>
    /// 自动匹配ERP上的商品
    /// </summary>
    public enum AutoDownLoadProductEnum
    {
        /// <summary>
        /// Number and Name reuse the customer enum's names and values 2 and 3, but belong to a
        /// separate type that does not convert implicitly.
        /// </summary>
        [Description("商品下载目录")]
        PTypeParent,
        [Description("条码匹配")]
        Barcode,
        [Description("编号匹配")]
        Number,
        [Description("名称匹配")]
        Name
    }
}
