namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// 致远A8扩展配置项
    /// </summary>
    public class A8ExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// 根据业务员或往来单位关联职员自动带出分支机构
        /// </summary>
        [System.ComponentModel.Description("根据业务员或往来单位关联职员自动带出分支机构")]
        [Name("自动带出分支机构")]
        public string AutoSelectStypeByEType { get; set; }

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
        /// 同步多分支机构价格跟踪
        /// </summary>
        [System.ComponentModel.Description("同步多分支机构价格跟踪")]
        [Name("同步多分支机构价格跟踪")]
        public string syncAllStylePriceTrack { get; set; }

        /// <summary>
        /// 同步商品名称格式
        /// </summary>
        [System.ComponentModel.Description("同步商品名称格式")]
        [Name("同步商品名称格式")]
        public string productNameFormat { get; set; }

        /// <summary>
        /// 价格来源(分支机构|物价)
        /// </summary>
        [System.ComponentModel.Description("价格来源(分支机构|物价)")]
        [Name("价格来源(分支机构|物价)")]
        public string PriceSourse { get; set; }

        /// <summary>
        /// 根据销售订单生成采购入库单
        /// </summary>
        [System.ComponentModel.Description("根据销售订单生成采购入库单")]
        [Name("根据销售订单生成采购入库单")]
        public string isAddBuyBillBySaleBill { get; set; }

        /// <summary>
        /// 同步客户类型
        /// </summary>
        [System.ComponentModel.Description("同步客户类型")]
        [Name("同步客户类型")]
        public string SyncCustomerType { get; set; }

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
        /// 同步发货状态时将序列号回传到订单明细备注中
        /// </summary>
        [System.ComponentModel.Description("同步发货状态时将序列号回传到订单明细备注中")]
        [Name("回传序列号")]
        public string SyncOrderDetailSerial { get; set; }       


        /// <summary>
        /// 采购单根据业务员或往来单位关联职员自动带出分支机构
        /// </summary>
        [System.ComponentModel.Description("采购单根据业务员或往来单位关联职员自动带出分支机构")]
        [Name("采购单自动带出分支机构")]
        public string PurchaseStypeByEType { get; set; }

        /// <summary>
        /// 设置例外仓库不同步订单
        /// </summary>
        [System.ComponentModel.Description("设置例外仓库不同步订单")]
        [Name("设置例外仓库不同步订单")]
        public string ExceptWarehouse { get; set; }

        /// <summary>
        /// 多账套单据拆分规则
        /// </summary>
        [System.ComponentModel.Description("多账套单据拆分规则")]
        [Name("多账套单据拆分规则")]
        public string MultiBillSplitType { get; set; }

        /// <summary>
        /// ERP修改单据自动上传
        /// </summary>
        [System.ComponentModel.Description("ERP修改单据自动上传")]
        [Name("ERP修改单据自动上传")]
        public string isSyncUpdateEcOrder { get; set; }

        /// <summary>
        /// 开启客户类型修改
        /// </summary>
        [System.ComponentModel.Description("开启客户类型修改")]
        [Name("开启客户类型修改")]
        public string IsOpenModifyEcShopStoreType { get; set; }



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
