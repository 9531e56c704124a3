namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Stop request; billNoType chooses which numbering billNo uses.
    /// </summary>
    public class StopBillParam
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string billNo { get; set; }

        /// <summary>
        /// 1 erp单号 2 ec单号
        /// </summary>
        public string billNoType { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string billType { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// QCT配置
        /// </summary>
        public RaldalinConfig cfg { get; set; }
    }
}
