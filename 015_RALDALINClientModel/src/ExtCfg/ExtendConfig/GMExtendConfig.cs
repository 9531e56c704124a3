namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// 对接扩展配置
    /// </summary>
    public class GMExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// (客户名称相同、编号相同、手机号相同）自动设置对应关系
        /// </summary>
        [System.ComponentModel.Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
        [Name("自动下载新客户")]
        public string autoDownLoadCustomer { get; set; }

        /// <summary>
        /// 价格跟踪价格同步类型
        /// </summary>
        [System.ComponentModel.Description("价格跟踪价格同步类型")]
        [Name("价格跟踪价格同步类型")]
        public string priceTrackSyncType { get; set; }

        /// <summary>
        /// 同步商品名称格式
        /// </summary>
        [System.ComponentModel.Description("同步商品名称格式")]
        [Name("同步商品名称格式")]
        public string productNameFormat { get; set; }

        /// <summary>
        /// 根据销售订单生成采购入库单
        /// </summary>
        [System.ComponentModel.Description("根据销售订单生成采购入库单")]
        [Name("根据销售订单生成采购入库单")]
        public string isAddBuyBillBySaleBill { get; set; }

        /// <summary>
        /// 价格跟踪同步来源
        /// </summary>
        [System.ComponentModel.Description(" 价格跟踪同步来源")]
        [Name(" 价格跟踪同步来源")]
        public string PriceTrackSyncSource { get; set; }

        /// <summary>
        /// 自定义字段 物流公司编号
        /// </summary>
        [System.ComponentModel.Description("自定义字段 物流公司编号")]
        [Name("自定义字段 物流公司编号")]
        public string dlyCorp { get; set; }

        /// <summary>
        /// 自定义字段 运单号
        /// </summary>
        [System.ComponentModel.Description("自定义字段 运单号")]
        [Name("自定义字段 运单号")]
        public string waybill { get; set; }

        /// <summary>
        /// 实际库存||虚拟库存
        /// </summary>
        [System.ComponentModel.Description("实际库存||虚拟库存")]
        [Name("同步库存类型")]
        public string StockSyncType { get; set; }

        /// <summary>
        /// 基础和辅助单位价格||基础单位价格
        /// </summary>
        [System.ComponentModel.Description("基础和辅助单位价格||基础单位价格")]
        [Name("同步商品单位价格")]
        public string PriceSyncType { get; set; }

        /// <summary>
        /// 是否开启上传客户最后下单时间
        /// </summary>
        [System.ComponentModel.Description("是否开启上传客户最后下单时间")]
        [Name("是否开启上传客户最后下单时间")]
        public string isSyncCustomerOrderLastTime { get; set; }

        /// <summary>
        /// 订单自动修改
        /// </summary>
        [System.ComponentModel.Description("订单自动修改")]
        [Name("订单自动修改")]
        public string IsSyncOrderModify { get; set; }

        /// <summary>
        /// 多账套单据拆分规则
        /// </summary>
        [System.ComponentModel.Description("多账套单据拆分规则")]
        [Name("多账套单据拆分规则")]
        public string MultiBillSplitType { get; set; }

        /// <summary>
        /// 开启上传商品默认仓库
        /// </summary>
        [System.ComponentModel.Description("开启上传商品默认仓库")]
        [Name("开启上传商品默认仓库")]
        public string IsOpenUpdateProductDefStorage { get; set; }

        /// <summary>
        /// 上载商品体积字段
        /// </summary>
        [System.ComponentModel.Description("上载商品体积字段")]
        [Name("上载商品体积字段")]
        public string UpVolume { get; set; }

        /// <summary>
        /// 上载商品重量字段
        /// </summary>
        [System.ComponentModel.Description("上载商品重量字段")]
        [Name("上载商品体积字段")]
        public string UpWeight { get; set; }

        /// <summary>
        /// 虚拟库存发货时扣减库存
        /// </summary>
        [System.ComponentModel.Description("虚拟库存发货时扣减库存")]
        [Name("虚拟库存发货时扣减库存")]
        public string VirtualQtyIsDeductStock { get; set; }
    }
}
