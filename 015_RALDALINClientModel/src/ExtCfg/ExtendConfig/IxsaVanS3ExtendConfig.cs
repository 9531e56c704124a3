namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// Settings for the 分销S3 link, each kept as a string with a Name label and a Description.
    /// DownLoadOrderType and StockSyncType list their choices in the Description, split by "||".
    /// FXS3APIUrl holds the 分销S3 login address, which IxsaVanD9ExtendConfig also carries. Any new
    /// option needs the same Name and Description pair as the rest, so it shows up like the others
    /// wherever these attributes are read.
    /// </summary>
    public class IxsaVanS3ExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// (客户名称相同、编号相同、手机号相同）自动设置对应关系
        /// </summary>
        [System.ComponentModel.Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
        [Name("自动下载新客户")]
        public string autoDownLoadCustomer { get; set; }

        /// <summary>
        /// 销售订单||销售出库单
        /// </summary>
        [System.ComponentModel.Description("销售订单||销售出库单")]
        [Name("同步订单类型")]
        public string DownLoadOrderType { get; set; }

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

        /// <summary>
        /// 同步商品名称格式
        /// </summary>
        [System.ComponentModel.Description("同步商品名称格式")]
        [Name("同步商品名称格式")]
        public string productNameFormat { get; set; }

        /// <summary>
        /// 是否开启上传客户最后下单时间
        /// </summary>
        [System.ComponentModel.Description("是否开启上传客户最后下单时间")]
        [Name("是否开启上传客户最后下单时间")]
        public string isSyncCustomerOrderLastTime { get; set; }

        /// <summary>
        /// 同步客户类型
        /// </summary>
        [System.ComponentModel.Description("同步客户类型")]
        [Name("同步客户类型")]
        public string SyncCustomerType { get; set; }

        /// <summary>
        /// 开启客户类型修改
        /// </summary>
        [System.ComponentModel.Description("开启客户类型修改")]
        [Name("开启客户类型修改")]
        public string IsOpenModifyEcShopStoreType { get; set; }
        /// <summary>
        /// 多账套单据拆分规则
        /// </summary>
        [System.ComponentModel.Description("多账套单据拆分规则")]
        [Name("多账套单据拆分规则")]
        public string MultiBillSplitType { get; set; }

        /// <summary>
        /// 虚拟库存发货时扣减库存
        /// </summary>
        [System.ComponentModel.Description("虚拟库存发货时扣减库存")]
        [Name("虚拟库存发货时扣减库存")]
        public string VirtualQtyIsDeductStock { get; set; }
    }
}
