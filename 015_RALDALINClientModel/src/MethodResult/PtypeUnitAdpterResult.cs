namespace RALDALIN.Client.Model.MethodResult
{
    /// <summary>
    /// Stock of one product in one unit, with the rate to the largest unit.
    /// </summary>
    public class PtypeUnitAdpterResult
    {
        /// <summary>
        /// 最高单位
        /// </summary>
        public string baseUnitId { get; set; }

        /// <summary>
        /// 当前单位
        /// </summary>
        public string unitId { get; set; }

        /// <summary>
        /// 当前单位
        /// </summary>
        public string unit { get; set; }

        /// <summary>
        /// 当前单位与最大单位比例
        /// </summary>
        public decimal Rate { get; set; }

        /// <summary>
        /// 库存单位数
        /// </summary>
        public decimal qty { get; set; }

        /// <summary>
        /// 最大库存单位数
        /// </summary>
        public decimal maxQty { get { return Rate == 0 ? 0 : qty / Rate; } }

        /// <summary>
        /// 扩展信息1:当前单位库存
        /// </summary>
        public object ext1 { get; set; }

        /// <summary>
        /// 扩展信息2: 下个单位的Id
        /// </summary>
        public object ext2 { get; set; }

        /// <summary>
        /// 扩展信息3:库存最大单位沙克
        /// </summary>
        public object ext3 { get; set; }
        /// <summary>
        /// 扩展信息4:库存最大单位沙克
        /// </summary>
        public object ext4 { get; set; }
        /// <summary>
        /// 最大单位
        /// </summary>
        public string nUnitId { get; set; }
        /// <summary>
        /// 最大单位和下个单位比例
        /// </summary>
        public decimal nUnitRate { get; set; }

        /// <summary>
        /// 最大单位的库存
        /// </summary>
        public decimal nQty { get; set; }
    }
}
