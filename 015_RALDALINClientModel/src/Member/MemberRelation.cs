using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Model.Member
{
    /// <summary>
    /// Mapping from an ERP vip card to a trading party, with its sync progress.
    /// </summary>
    public class MemberRelation
    {
        /// <summary>
        /// 商转详行Id
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// ERP会员卡Id
        /// </summary>
        public long ErpVipCardId { get; set; }

        /// <summary>
        /// ERP会员卡编码
        /// </summary>
        public string ErpVipCardNo { get; set; }

        /// <summary>
        /// ERP会员卡名称
        /// </summary>
        public string ErpVipName { get; set; }

        /// <summary>
        /// ERP往来户Id
        /// </summary>
        public string ErpBId { get; set; }

        /// <summary>
        /// ERP往来户编码
        /// </summary>
        public string ErpBtypeNo { get; set; }

        /// <summary>
        /// ERP往来户名称
        /// </summary>
        public string ErpBtypeName { get; set; }

        /// <summary>
        /// 同步状态
        /// </summary>
        public VipCardSyncState SyncState { get; set; }

        /// <summary>
        /// 同步状态翻译
        /// </summary>
        public string SyncStateStr => EnumHelper.GetMemberDescription<VipCardSyncState>(SyncState);

        /// <summary>
        /// 尝试数
        /// </summary>
        public int SyncCount { get; set; }

        /// <summary>
        /// 同步信息
        /// </summary>
        public string SyncMsg { get; set; }
    }
}
