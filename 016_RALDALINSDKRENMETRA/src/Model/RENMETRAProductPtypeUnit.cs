namespace RALDALIN.SDK.RENMETRA.Model
{
    /// <summary>
    /// 表名   product_ptypeunit
    /// 表描述 系统管理-商品资料-商品计量单位
    /// </summary>
    public class RENMETRAProductPtypeUnit
    {
        /// <summary>
        /// 当前商品内码
        /// </summary>
        public string PtypeID { get; set; }
        /// <summary>
        /// 配置内码 将最终存入表字段configunitid, 如果Source2为空则直接存入
        /// </summary>
        public string Source1 { get; set; }
        /// <summary>
        /// 记录内码 将最终存入表字段uptypeid
        /// </summary>
        public string Source2 { get; set; }
        /// <summary>
        /// 计量单位名称
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// 单位折算率
        /// </summary>
        public int UnitRate { get; set; }
        /// <summary>
        /// 商品单位类别
        /// </summary>
        public int nUnit { get; set; }


    }
}
