using RALDALIN.Client.Infrastructure.Excel;

namespace RALDALIN.Client.Model.Excel
{
    /// <summary>
    /// 与服务器对应的数据类型
    /// </summary>
    public class ExcelForChildorderchildren
    {
        /// <summary>
        /// 采购订单ID
        /// </summary>
        [ImportExcel(0)]
        public string childOrderID { get; set; }

        /// <summary>
        /// 明细标识
        /// </summary>
        [ImportExcel(1)]
        public string childOrderItemId { get; set; }

        /// <summary>
        /// 订单明细标识
        /// </summary>
        [ImportExcel(2)]
        public string orderItemID { get; set; }

        /// <summary>
        /// Sku标识
        /// </summary>
        [ImportExcel(3)]
        public string skuId { get; set; }

        /// <summary>
        /// 所有者ID
        /// </summary>
        [ImportExcel(4)]
        public string skuOwnerID { get; set; }

        /// <summary>
        /// 所有者编码
        /// </summary>
        [ImportExcel(5)]
        public string skuOwnerCode { get; set; }

        /// <summary>
        /// 所有者类型
        /// </summary>
        [ImportExcel(6)]
        public string skuOwnerType { get; set; }

        /// <summary>
        /// Sku编码
        /// </summary>

        [ImportExcel(7)]
        public string skuNo { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [ImportExcel(8)]
        public string skuName { get; set; }

        /// <summary>
        /// Sku单位
        /// </summary>
        [ImportExcel(9)]

        public string skuUnit { get; set; }

        /// <summary>
        /// 商品标识
        /// </summary>
        [ImportExcel(10)]
        public string productID { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        [ImportExcel(11)]
        public string productNo { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [ImportExcel(12)]
        public string productName { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        [ImportExcel(13)]
        public string productType { get; set; }

        /// <summary>
        /// 属性
        /// </summary>
        [ImportExcel(14)]
        public string props { get; set; }

        /// <summary>
        /// 成本价格
        /// </summary>
        [ImportExcel(15)]
        public string cost { get; set; }

        /// <summary>
        /// 手续费
        /// </summary>
        [ImportExcel(16)]
        public string pmtFee { get; set; }

        /// <summary>
        /// 优惠券面值
        /// </summary>
        [ImportExcel(17)]
        public string couponFaceValue { get; set; }

        /// <summary>
        /// 优惠券价格
        /// </summary>
        [ImportExcel(18)]
        public string price { get; set; }

        /// <summary>
        /// 市场价格
        /// </summary>
        [ImportExcel(19)]
        public string mktPrice { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        [ImportExcel(20)]
        public string qty { get; set; }

        /// <summary>
        /// 总价
        /// </summary>
        [ImportExcel(21)]
        public string total { get; set; }

        /// <summary>
        /// Sku最大单位
        /// </summary>
        [ImportExcel(22)]
        public string maxUnit { get; set; }

        /// <summary>
        /// Sku最大单位比率
        /// </summary>
        [ImportExcel(23)]
        public string maxUnitRate { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        [ImportExcel(24)]
        public string unit { get; set; }

        /// <summary>
        /// 最大单位价格
        /// </summary>
        [ImportExcel(25)]
        public string maxPrice { get; set; }

        /// <summary>
        /// 最大单位市场价格
        /// </summary>
        [ImportExcel(26)]
        public string maxMktPrice { get; set; }

        /// <summary>
        /// 最大单位数量
        /// </summary>
        [ImportExcel(27)]
        public string maxQty { get; set; }

        /// <summary>
        /// 仓库ID，订单时候需要指定默认仓库
        /// </summary>
        [ImportExcel(28)]
        public string StorageId { get; set; }

        /// <summary>
        /// 订货备注
        /// </summary>
        [ImportExcel(29)]
        public string buyerMemo { get; set; }

        /// <summary>
        /// 商品成本，存在的情况下以此为标准，不存在则取商品表成本价
        /// </summary>
        [ImportExcel(30)]
        public string costPrice { get; set; }

        /// <summary>
        /// 手续费总金额
        /// </summary>
        [ImportExcel(31)]
        public string feeTotal { get; set; }
    }
}
