namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 根据用户查询往来账
    /// </summary>
    public class BTypeWLZByUserQueryParam : BaseQueryParam
    {
        /// <summary>
        /// ECId
        /// </summary>
        public string sid { get; set; }

        /// <summary>
        /// 往来户类别
        /// </summary>
        public string stypeId { get; set; }

        /// <summary>
        /// ErpId
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        /// ErpCode
        /// </summary>
        public string userNo { get; set; }

        /// <summary>
        /// Erp往来户名称
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 是否显示EC单据号
        /// 来自TRaldalinCfgCustom当前店里关键字为IsShowEcBillCodeWLZ的配置
        /// 0 否
        /// 1 是
        /// </summary>
        public int isShowEcBillCode { get; set; }
    }
}
