using System.ComponentModel;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 下载订单类型枚举
    /// </summary>
    public enum DownLoadOrderTypeEnum
    {
        /// <summary>
        /// Explicit values from 0 to 4, so changing them would change what any stored number means.
        /// </summary>
        [Description("销售出库单")]
        SalesWarehousingReceipt = 0,
        [Description("销售订单")]
        SalesSlip = 1,
        [Description("销售订单2")]
        SalesSlip2 = 2,
        [Description("其它单据")]
        SalesSlip3 = 3,
        [Description("其它单据2")]
        SalesSlip4 = 4
    }


    /// <summary>
    /// 下载订单类型枚举
    /// </summary>
    public enum DownLoadReturnedOrderTypeEnum
    {
        /// <summary>
        /// Explicit values: return bill is 0, return-to-stock bill is 1.
        /// </summary>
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
        /// <summary>
        /// Values are implicit from 0 to 3, with unOpen last, so unOpen is not the default 0 and
        /// reordering the members would shift the stored numbers.
        /// </summary>
        [Description("根据线上零售价自动计算折扣")]
        RetailPrice,
        [Description("根据线上优惠自动计算折扣")]
        PreferentialPrice, 
         [Description("根据ERP最近售价自动计算折扣")]
        ERPTraceSalePrice,
        [Description("未开启自动计算")]
        unOpen,
    }

    /// <summary>
    /// 选取仓库带出分支机构
    /// </summary>
    public enum AutoSelectStypeByEType
    {
        /// <summary>
        /// Implicit values: 0 takes the branch from the warehouse, 1 takes it from the salesman or
        /// the contact's staff member.
        /// </summary>
        [Description("根据仓库自动带出分支机构")]
        StockToBranch,
        [Description("根据业务员或往来单位关联职员自动带出分支机构")]
        CusToBranch
    }

    /// <summary>
    /// 自动匹配ERP上的客户
    /// </summary>
    public enum AutoDownLoadCustomerEnum
    {
        /// <summary>
        /// Implicit values in declaration order, so adding or reordering members shifts the stored
        /// numbers.
        /// </summary>
        [Description("客户下载目录")]
        BTypeParent,
        [Description("手机号匹配")]
        Phone,
        [Description("编号匹配")]
        Number,
        [Description("名称匹配")]
        Name
    }

    /// <summary>
    /// 自动匹配ERP上的商品
    /// </summary>
    public enum AutoDownLoadProductEnum
    {
        /// <summary>
        /// Implicit values in declaration order, with the download directory as 0.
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
