using RALDALIN.SDK.BelvaLix.Enum;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALDALIN.SDK.BelvaLix.Model
{
    /// <summary>
    /// 订单实际发货量返回值
    /// </summary>
    public class OrderActualQuantityResult : IBaseApiResult
    {
        /// <summary>
        /// 子集
        /// </summary>
        public List<OrderActualQuantityDetailResult> Details { get; set; }

        /// <summary>
        /// 接口返回结果
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        public CodeEnum Code { get; set; }

        /// <summary>
        /// 结果说明
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// 订单实际发货量详情
    /// </summary>
    public class OrderActualQuantityDetailResult
    {
        /// <summary>
        /// 公司机构
        /// </summary>
        [DataMember(Name = "公司机构")]
        public string CorporateInstitutions { get; set; }

        /// <summary>
        /// 网上销售单号
        /// </summary>
        [DataMember(Name = "网上销售单号")]
        public string OnlineSalesOrderNumber { get; set; }

        /// <summary>
        /// 网上销售单行号
        /// </summary>
        [DataMember(Name = "网上销售单行号")]
        public int OnlineSalesLineNumber { get; set; }

        /// <summary>
        /// 客商编号
        /// </summary>
        [DataMember(Name = "客商编号")]
        public string BusinessNumber { get; set; }

        /// <summary>
        /// 客商名称
        /// </summary>
        [DataMember(Name = "客商名称")]
        public string MerchantName { get; set; }

        /// <summary>
        /// 收货地址编号
        /// </summary>
        [DataMember(Name = "收货地址编号")]
        public string ReceivingAddressNumber { get; set; }

        /// <summary>
        /// 收货地址名称
        /// </summary>
        [DataMember(Name = "收货地址名称")]
        public string ReceivingAddressName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [DataMember(Name = "备注")]
        public string ReturnRemarks { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        [DataMember(Name = "商品编号")]
        public string GoodNumber { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [DataMember(Name = "商品名称")]
        public string GoodsName { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        [DataMember(Name = "批号")]
        public string BatchNumber { get; set; }

        /// <summary>
        /// 灭菌批号
        /// </summary>
        [DataMember(Name = "灭菌批号")]
        public string SterilizationBatchNumber { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [DataMember(Name = "生产日期")]
        public string ManufactureDate { get; set; }

        /// <summary>
        /// 效期
        /// </summary>
        [DataMember(Name = "效期")]
        public string ValidityDate { get; set; }

        /// <summary>
        /// 销售价
        /// </summary>
        [DataMember(Name = "销售价")]
        public decimal SalesPrice { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [DataMember(Name = "数量")]
        public decimal Number { get; set; }

        /// <summary>
        /// 实际发货数量
        /// </summary>
        [DataMember(Name = "实际发货数量")]
        public decimal ActualShipmentQuantity { get; set; }

        /// <summary>
        /// 差异数量
        /// </summary>
        [DataMember(Name = "差异数量")]
        public decimal DifferencesNumber { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        [DataMember(Name = "金额")]
        public decimal Price { get; set; }
    }
}
