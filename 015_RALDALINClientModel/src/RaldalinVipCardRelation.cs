using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Links an ERP member card to an online-shop member for one shop. SyncState, SyncCount and
    /// SyncMsg record the outcome of each sync attempt.
    /// </summary>
    public class RaldalinVipCardRelation
    {
        /// <summary>
        /// Nullable so that a relation not yet stored can be told apart from a saved row.
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// 店铺ID
        /// </summary>
        public long ShopId { get; set; }

        /// <summary>
        /// ERP系统中的会员ID(关联MEMBER表)
        /// </summary>
        public string ErpVipCardId { get; set; }

        /// <summary>
        /// ERP系统中的会员卡号(关联MEMBER表)
        /// </summary>
        public string ErpVipCardNo { get; set; }

        /// <summary>
        /// 电商系统的店铺会员卡号
        /// </summary>
        public string EcShopVipCardNo { get; set; }

        /// <summary>
        /// 电商系统的店铺会员等级编号
        /// </summary>
        public string EcShopLevelNo { get; set; }

        /// <summary>
        /// 电商系统的店铺会员等级名称
        /// </summary>
        public string EcShopLevelName { get; set; }

        /// <summary>
        /// 电商系统的店铺会员折扣率
        /// </summary>
        public decimal EcShopDiscountRate { get; set; }

        /// <summary>
        /// 电商系统的店铺会员ID
        /// </summary>
        public long EcShopCustomerId { get; set; }

        /// <summary>
        /// 电商系统的店铺会员姓名
        /// </summary>
        public string EcShopCustomerName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string EcShopRemark { get; set; }

        /// <summary>
        /// 同步状态
        /// </summary>
        public VipCardSyncState SyncState { get; set; }

        /// <summary>
        /// 同步次数
        /// </summary>
        public int SyncCount { get; set; }

        /// <summary>
        /// 软件返回结果
        /// </summary>
        public string SyncMsg { get; set; }

        /// <summary>
        /// Local bookkeeping timestamps, kept apart from the ERP's own times.
        /// </summary>
        public DateTime RaldalinUpdateTime { get; set; }

        /// <summary>
        /// Set when this local relation row was first stored.
        /// </summary>
        public DateTime RaldalinCreateTime { get; set; }
    }
}
