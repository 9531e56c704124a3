namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// An outbound goods line. qty is in base units and maxQty is in sale units, related by
    /// MaxUnitRate: with a rate of 6, a maxQty of 2 matches a qty of 12. productType defaults to 0.
    /// </summary>
    public class ParamOrderOutStorageGoods
    {
        /// <summary>
        /// 项目ID
        /// </summary>
        public string itemID { get; set; }
        /// <summary>
        /// 基本单位数量
        /// </summary>
        public decimal qty { get; set; }
        /// <summary>
        /// 销售单位数量
        /// </summary>
        public decimal maxQty { get; set; }
        /// <summary>
        /// 销售单位与基本单位的换算关系
        /// </summary>
        public decimal MaxUnitRate { get; set; }
        /// <summary>
        /// 基本单位
        /// </summary>
        public string unit { get; set; } 
        /// <summary>
        /// 销售单位
        /// </summary>
        public string maxUnit { get; set; }

        /// <summary>
        /// 商品单价
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 折扣单价
        /// </summary>
        public string disPrice { get; set; }

        /// <summary>
        /// 含税单价
        /// </summary>
        public string taxedPrice { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        public int productType { get; set; } = 0;

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }


    }
}
