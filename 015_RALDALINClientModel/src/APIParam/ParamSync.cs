namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// 同步参数
    /// </summary>
    public class ParamSync
    {
        /// <summary>
        /// ERP订单编号
        /// </summary>
        public string ErpOrderNo { get; set; }
        /// <summary>
        /// 是否全量同步
        ///1.单据，0.系统默认
        /// </summary>
        public int IsAll { get; set; }
    }
}
