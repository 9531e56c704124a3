namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    ///客户信息
    /// </summary>
    public class BTypeWLZCustomQueryParam
    {
        /// <summary>
        /// ECID
        /// </summary>
        public string cusId { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string cusNo { get; set; }

        /// <summary>
        /// erp往来户Id
        /// </summary>
        public string erpCusId { get; set; }

        /// <summary>
        /// Erp 往来户编码
        /// </summary>
        public string erpCusNo { get; set; }

        /// <summary>
        /// 往来账起始时间
        /// </summary>
        public string startDate { get; set; }

        /// <summary>
        /// 往来账结束时间
        /// </summary>
        public string endDate { get; set; }
    }
}
