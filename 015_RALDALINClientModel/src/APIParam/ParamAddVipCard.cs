namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// 添加会员卡
    /// </summary>
    public class ParamAddVipCard
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardNumber { get; set; }
        /// <summary>
        /// 等级编号
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 等级名称
        /// </summary>
        public string levelName { get; set; }
        /// <summary>
        /// 会员卡备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 折扣率
        /// </summary>
        public decimal discountRate { get; set; }
        /// <summary>
        /// 绑定用户ID
        /// </summary>
        public long bindUserId { get; set; }
        /// <summary>
        /// 绑定用户昵称
        /// </summary>
        public string bindUserName { get; set; }

    }
}
