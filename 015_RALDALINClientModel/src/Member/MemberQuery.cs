namespace RALDALIN.Client.Model.Member
{
    /// <summary>
    /// Looks up a member by relation id or by card id; both may be null.
    /// </summary>
    public class MemberQuery
    {
        /// <summary>
        /// 商详ID
        /// </summary>
        public long? RaldalinVipCardRelationsId { get; set; }

        /// <summary>
        /// ERP会员卡Id
        /// </summary>
        public long? ErpVipCardId { get; set; }
    }
}
