using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8
{
    /// <summary>
    /// 订单日志状态（日志表 status：1 成功，2 失败，3 异常）
    /// </summary>
    public enum LogMassageStatus
    {
        successed = 1,
        failed = 2,
        exceptioned = 3,
    }

    /// <summary>
    /// WMS回写异常编码（WMSException.DefindedError 的编码）
    /// </summary>
    public static class WMSExceptionCode
    {
        /// <summary>回写失败（接口错误）</summary>
        public const int CALLBACKFAILED = -1;
        /// <summary>单据上载配置为空（参数错误）</summary>
        public const int NULLORDERUPCFG = -2;
    }

    /// <summary>
    /// 回写后单据是否转草稿（UpOrderSetup.BackIsDraft：1 保留草稿，2 回写后过账）
    /// </summary>
    public static class CallBackDraft
    {
        public const int isDraft = 1;
        public const int passWithNoEditData = 2;
    }

    /// <summary>
    /// 回写设置
    /// </summary>
    public static class CallBackSetting
    {
        /// <summary>
        /// UpOrderSetup.BackIsDraft：Yes(1) 回写后保留草稿
        /// </summary>
        public enum CallBackIsDraft
        {
            Yes = CallBackDraft.isDraft,
            No = CallBackDraft.passWithNoEditData,
        }
    }

    /// <summary>
    /// GetSummaryOrComment 返回的键
    /// </summary>
    public enum EnumComment
    {
        Summary,
        Comment,
    }

    /// <summary>
    /// 商城支付方式（PayListItemResult.payMent：1 在线支付）
    /// </summary>
    public enum EnumEcPayMent
    {
        avdance = 1,
    }

    /// <summary>
    /// 接口返回错误类型（WMSException 编码）
    /// </summary>
    public enum EnumResponseNoType
    {
        /// <summary>业务错误（参数错误）</summary>
        Business = -2,
    }

    /// <summary>
    /// 上载单据同步状态（RaldalinUpInOrder.IsSync）
    /// </summary>
    public enum FxBillErpOutOrderIsSync
    {
        /// <summary>添加失败</summary>
        F3_ERRR_OPRATION_ERRP = EnumUpOrderStatus.FailAdd,
        /// <summary>添加成功（无需回写）</summary>
        F4_WHITOUT_UPDATE = EnumUpOrderStatus.Add,
    }
}
