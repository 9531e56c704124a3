namespace RALDALIN.Client.UI.Models.BasicSettingQP
{
    /// <summary>
    /// 页面元素
    /// </summary>
    public class PageElementControl
    {
        /// <summary>
        /// 部门字段true显示
        /// </summary>
        public bool DTypeValue { get; set; }
        /// <summary>
        /// 员工字段true显示
        /// </summary>
        public bool STypeValue { get; set; }
        /// <summary>
        /// 价格类型字段true显示
        /// </summary>
        public bool PriceValue { get; set; }

        /// <summary>
        /// 吊牌价字段true显示
        /// </summary>
        public bool MktPriceValue { get; set; }

        /// <summary>
        /// 成本价字段true显示
        /// </summary>
        public bool CostPriceValue { get; set; }
    }
}
