namespace RALDALIN.Client.Model.Member
{
    /// <summary>
    /// Member list query, paged through BasePageRequest.
    /// </summary>
    public class MemberListPageQuery : BasePageRequest
    {
        /// <summary>
        /// ERP会员卡编号
        /// </summary>
        public string ErpVipCardNo { get; set; }

        /// <summary>
        /// ERP往来户编号
        /// </summary>
        public string ErpBtypeNo { get; set; }

        /// <summary>
        /// ERP往来户名称
        /// </summary>
        public string ErpBtypeName { get; set; }

        /// <summary>
        /// 报告查询类型
        /// </summary>
        public int? SelectType { get; set; }
    }
}
