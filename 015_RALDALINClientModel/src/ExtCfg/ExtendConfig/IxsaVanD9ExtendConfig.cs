namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// 分销D9
    /// </summary>
    public class IxsaVanD9ExtendConfig : BaseExtendedConfig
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
        /// 分销S3登录地址
        /// </summary>
        [System.ComponentModel.Description("分销S3登录地址")]
        [Name("分销S3登录地址")]
        public string FXS3APIUrl { get; set; }
    }
}
