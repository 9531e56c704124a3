using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// An ERP order header. FinalFee and DlyFee are decimals, while the quantities in the detail
    /// lines are strings. UserCoce is the JSON key as spelled and must stay that way.
    /// </summary>
    public class ParamErpOrderInfo
    {
        /// <summary>
        /// 营运ID
        /// </summary> 
        public string OrderId { get; set; }
        /// <summary>
        /// 营运NO
        /// </summary> 
        public string OrderNo { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary> 
        public string UserId { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary> 
        public string UserCoce { get; set; }
        /// <summary>
        /// 客户名
        /// </summary> 
        public string UserName { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary> 
        public string OrderState {  get; set; }

        /// <summary>
        /// 订单金额
        /// </summary> 
        public decimal FinalFee { get; set; }
        /// <summary>
        /// 运费
        /// </summary> 
        public decimal DlyFee { get; set; }
        /// <summary>
        /// 开单时间
        /// </summary> 
        public string BillCreateTime { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary> 
        public string BillUpdateTime { get; set; }
        /// <summary>
        /// 仓库号
        /// </summary> 
        public string StorageID { get; set; }
        /// <summary>
        /// 营运明细
        /// </summary> 
        public List<ParamErpOrderDetail> OrderDetail { get; set; }
  
    }
    /// <summary>
    /// An ERP order line. Qty equals MaxQty times MaxUnitRate; for example, 3 boxes at a rate of 10
    /// give a Qty of 30. Price is per base unit, MaxPrice is per sale unit, and Total is the amount
    /// after discount.
    /// </summary>
    public class ParamErpOrderDetail
    {
        /// <summary>
        /// 营运明细ID
        /// </summary> 
        public string ItemID { get; set; }
        /// <summary>
        /// 库存ID
        /// </summary> 
        public string StorageID { get; set; }
        /// <summary>
        /// 产品ID
        /// </summary> 
        public string ProductID { get; set; }
        /// <summary>
        /// 产品编码
        /// </summary> 
        public string ProductNo { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary> 
        public string ProductName { get; set; }
        /// <summary>
        /// SKU ID
        /// </summary> 
        public string SkuID { get; set; }
        /// <summary>
        /// SKU编码
        /// </summary> 
        public string SkuNo { get; set; }
        /// <summary>
        /// SKU名称
        /// </summary> 
        public string SkuName { get; set; }
        /// <summary>
        /// 基本计量单位
        /// </summary> 
        public string Unit { get; set; }
        /// <summary>
        /// 销售计量单位
        /// </summary> 
        public string MaxUnit { get; set; }
        /// <summary>
        /// 销售计量单位与基本计量单位的换算率
        /// </summary> 
        public decimal MaxUnitRate { get; set; }
        /// <summary>
        /// 买家购买基本数量
        /// </summary> 
        public string Qty { get; set; }
        /// <summary>
        /// 买家购买销售单位数量
        /// </summary> 
        public string MaxQty { get; set; }
        /// <summary>
        /// 基本计量单位价格
        /// </summary> 
        public decimal Price { get; set; }
        /// <summary>
        /// 买家购买销售单位价格
        /// </summary> 
        public decimal MaxPrice { get; set; }

        /// <summary>
        /// 折扣后总价
        /// </summary> 
        public decimal Total { get; set; }
    }
}
