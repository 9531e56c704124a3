/*
 * Holds four string settings for this link, each labelled by a Name and a Description attribute.
 */
namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// Its members, names and attribute texts match FZExtendConfig one for one. Its
    /// AutoSelectStypeByEType describes taking the branch from the order's warehouse, not from the
    /// salesperson as in A8ExtendConfig.
    /// </summary>
    public class FZDRPExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// (客户名称相同、编号相同、手机号相同）自动设置对应关系
        /// </summary>
        [System.ComponentModel.Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
        [Name("自动下载新客户")]
        public string autoDownLoadCustomer { get; set; }

        /// <summary>
        /// 实际库存||虚拟库存
        /// </summary>
        [System.ComponentModel.Description("实际库存||虚拟库存")]
        [Name("同步库存类型")]
        public string StockSyncType { get; set; }

        /// <summary>
        /// 同步客户类型
        /// </summary>
        [System.ComponentModel.Description("同步客户类型")]
        [Name("同步客户类型")]
        public string SyncCustomerType { get; set; }

        /// <summary>
        /// 根据订单中仓库自动带出分支机构信息
        /// </summary>
        [System.ComponentModel.Description("根据订单中仓库自动带出分支机构信息")]
        [Name("自动带出分支机构")]
        public string AutoSelectStypeByEType { get; set; }
    }
}
