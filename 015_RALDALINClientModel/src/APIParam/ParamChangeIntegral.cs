namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// 调整积分
    /// </summary>
    public class ParamChangeIntegral
    {
        /// <summary>
        /// 会员卡号(cardNo和userId至少提供一个)
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 客户ID(cardNo和userId至少提供一个)
        /// </summary>
        public int userId { get; set; }
        /// <summary>
        /// 经办人编号（新增时必传）
        /// </summary>  
        public string userNo { get; set; }
        /// <summary>
        /// 经办人名称（新增时必传）
        /// </summary>  
        public string userName { get; set; }
        /// <summary>
        /// 交易号（本次会员积分交易的唯一编码，回传到erp）
        /// </summary> 
        public string serialNumber { get; set; }
        /// <summary>
        /// 积分(正为增加,负为扣除)
        /// </summary> 
        public int integral { get; set; }
        /// <summary>
        /// 备注
        /// </summary> 
        public string remark { get; set; }
    }
}
