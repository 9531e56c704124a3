namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// A paged member query filtered by card number and a date range, with paging taken from
    /// BasePageRequest.
    /// </summary>
    public class ParamMemberPageQuery:BasePageRequest
    {
        /// <summary>
        /// 会员卡号
        /// </summary> 
        public string cardNo { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string BeginDate { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndDate { get; set; }
    }

    /// <summary>
    /// Adds a member card. userId is an int, so it defaults to 0 when it is not set.
    /// </summary>
    public class ParamMemberAddCard
    {
        /// <summary>
        /// 会员卡号，251009101501~251009101510，具体数量以实际分配为准
        /// </summary> 
        public string cardNo { get; set; }
        /// <summary>
        /// 会员级别编号
        /// </summary> 
        public string cardLevel { get; set; }
        /// <summary>
        /// 会员名称，题型姓名为测试数据
        /// </summary> 
        public string cardUserName { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary> 
        public int userId { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary> 
        public string userNo { get; set; }
        /// <summary>
        /// 客户名
        /// </summary> 
        public string userName { get; set; }
        /// <summary>
        /// 电话
        /// </summary>  
        public string userTel { get; set; }

    }
}
