/*
 * Gathers the options of one integration as string properties, each carrying a Description and a
 * Name attribute with its label text. The options cover several areas: automatic download of
 * customers and products, and stock, price and product-name sync choices. They also hold custom
 * fields for carrier code and waybill, generation of purchase bills from sales bills, customer and
 * order sync switches and price tracking. The rest are promotion-price marking, volume and weight
 * upload, virtual-stock deduction on shipment and a data-push switch. The class only stores this
 * text and applies none of it.
 */
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// Every switch, including flags such as isAddBuyBillBySaleBill or IsOpenDataPush, is a string
    /// rather than a bool, so the class fixes no true or false form and an unset property is null.
    /// Where a Description lists choices separated by "||", those are the options offered, though
    /// the property itself accepts any text. StockSyncType offers actual or virtual stock, and
    /// PriceSyncType offers base-plus-auxiliary or base-only unit prices. The rules for automatic
    /// download appear only in the Description text: customers match by equal name, number or
    /// mobile number, and products by equal name, number or barcode.
    /// </summary>
    public class HHExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        /// 自动下载新客户
        /// </summary>
        [System.ComponentModel.Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
        [Name("自动下载新客户")]
        public string autoDownLoadCustomer { set; get; }

        /// <summary>
        /// 同步商品下载类型
        /// </summary>
        [System.ComponentModel.Description("商品名称相同、编号相同、条码相同）自动设置对应关系")]
        [Name("自动下载商品")]
        public string autoDownLoadProduct { set; get; }

        /// <summary>
        /// 同步库存类型
        /// </summary>
        [System.ComponentModel.Description("实际库存||虚拟库存")]
        [Name("同步库存类型")]
        public string StockSyncType { set; get; }


        /// <summary>
        /// 同步商品名称格式
        /// </summary>
        [System.ComponentModel.Description("同步商品名称格式")]
        [Name("同步商品名称格式")]
        public string productNameFormat { set; get; }

        /// <summary>
        /// 同步商品单位价格
        /// </summary>
        [System.ComponentModel.Description("基础和辅助单位价格||基础单位价格")]
        [Name("同步商品单位价格")]
        public string PriceSyncType { set; get; }


        /// <summary>
        /// 自定义字段 物流公司编号
        /// </summary>
        [System.ComponentModel.Description("自定义字段 物流公司编号")]
        [Name("自定义字段 物流公司编号")]
        public string dlyCorp { set; get; }


        /// <summary>
        /// 自定义字段 运单号
        /// </summary>
        [System.ComponentModel.Description("自定义字段 运单号")]
        [Name("自定义字段 运单号")]
        public string waybill { set; get; }

        /// <summary>
        /// 根据销售订单生成采购入库单
        /// </summary>
        [System.ComponentModel.Description("根据销售订单生成采购入库单")]
        [Name("根据销售订单生成采购入库单")]
        public string isAddBuyBillBySaleBill { set; get; }

        /// <summary>
        /// 同步客户类型
        /// </summary>
        [System.ComponentModel.Description("同步客户类型")]
        [Name("同步客户类型")]
        public string SyncCustomerType { set; get; }

        /// <summary>
        /// 是否开启上传客户最后下单时间
        /// </summary>
        [System.ComponentModel.Description("是否开启上传客户最后下单时间")]
        [Name("是否开启上传客户最后下单时间")]
        public string isSyncCustomerOrderLastTime { set; get; }

        /// <summary>
        /// 订单修改自动同步修改
        /// </summary>
        [System.ComponentModel.Description("订单自动修改")]
        [Name("订单自动修改")]
        public string IsSyncOrderModify { get; set; }

        /// <summary>
        /// 价格跟踪同步来源
        /// </summary>
        [System.ComponentModel.Description(" 价格跟踪同步来源")]
        [Name(" 价格跟踪同步来源")]
        public string PriceTrackSyncSource { get; set; }

        /// <summary>
        /// priceTrackSyncType
        /// </summary>
        [System.ComponentModel.Description("价格跟踪价格同步类型")]
        [Name("价格跟踪价格同步类型")]
        public string priceTrackSyncType { get; set; }

        /// <summary>
        /// 订单上传有优惠时自动标记为促销价
        /// </summary>
        [System.ComponentModel.Description("有优惠时自动标记为促销价")]
        [Name("有优惠时自动标记为促销价")]
        public string IsMarkPromoPrice { get; set; }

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
        /// 订单发货时虚拟库存要扣商城库存
        /// </summary>
        [System.ComponentModel.Description("虚拟库存发货时扣减库存")]
        [Name("虚拟库存发货时扣减库存")]
        public string VirtualQtyIsDeductStock { get; set; }

        /// <summary>
        /// 开启ERP推送服务
        /// </summary>
        [System.ComponentModel.Description("开启ERP推送服务")]
        [Name("开启ERP推送服务")]
        public string IsOpenDataPush { set; get; }
    }
}
