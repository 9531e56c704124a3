using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Header fields shared by every uploaded ERP stock document, in and out.
    /// </summary>
    public class RaldalinUpOrderBase
    {
        public int Id { get; set; }
        /// <summary>
        /// 金蝶的组织
        /// </summary>
        public string RaldalinOFullName { get; set; }
        /// <summary>
        /// 原始数据
        /// </summary>
        public string OriginalInfo { get; set; }
        /// <summary>
        /// 数据版本
        /// </summary>
        public string DataVersion { get; set; }

        /// <summary>
        /// 同步状态 0：未同步 1：成功
        /// </summary>
        public int IsSync { get; set; }
        /// <summary>
        /// 同步次数
        /// </summary>
        public int SyncCount { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 请求参数
        /// </summary>
        public string ReqParam { get; set; }
        /// <summary>
        /// 接口响应结果
        /// </summary>
        public string Response { get; set; }
        /// <summary>
        /// 店铺Id
        /// </summary>
        public int ShopId { get; set; }
        /// <summary>
        /// ERP单据id
        /// </summary>
        public string ErpOrderId { get; set; }
        /// <summary>
        /// ERP单据编号
        /// </summary>
        public string ErpOrderNo { get; set; }
        /// <summary>
        /// ERP订单状态
        /// </summary>
        public string ErpOrderState { get; set; }
        /// <summary>
        /// ERP草稿状态
        /// </summary>
        public string Draft { get; set; }
        /// <summary>
        /// ERP创建人编号
        /// </summary>
        public string ErpUserCode { get; set; }
        /// <summary>
        /// ERP创建人名称
        /// </summary>
        public string ErpUserName { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        public string ErpOrderType { get; set; }
        /// <summary>
        /// 单据名称
        /// </summary>
        public string ErpOrderTypeName { get; set; }
        /// <summary>
        /// 出库单生成时间
        /// </summary>
        public DateTime BillCreateTime { get; set; }
        /// <summary>
        /// 出库单更新时间
        /// </summary>
        public DateTime BillUpdateTime { get; set; }

        /// <summary>
        /// 变更后的新单号
        /// 如果为空则取ERPOrderId
        /// </summary>
        public string RaldalinErpOrderNo { get; set; }
        /// <summary>
        /// 来源店铺ID
        /// </summary>
        public int SourceShopId { get; set; }
        /// <summary>
        /// 来源店铺订单编号
        /// </summary>
        public string ShopOrderNo { get; set; }
        /// <summary>
        /// 源头单号
        /// </summary>
        public string ThirdOrderNo { get; set; }
        /// <summary>
        /// 回写订单号
        /// </summary>
        public string CallBackOrderNo { get; set; }
        /// <summary>
        /// 回写单据编号
        /// </summary>
        public string CallBackErpNewOrderNo { get; set; }
        /// <summary>
        /// 上传的ERP单据原始数据
        /// </summary>
        public string ErpBillOriginalInfo { get; set; }
    }
    /// <summary>
    /// Line fields shared by stock-in and stock-out details. The money fields follow the rules in
    /// their own comments, e.g. Price 12.50 × Qty 4 gives Money 50.00.
    /// </summary>
    public class RaldalinUploadStockDetailBase
    {
        public string ErpDetailId { get; set; }
        /// <summary>
        /// 金蝶的组织
        /// </summary>
        public string RaldalinOFullName { get; set; }
        /// <summary>
        /// ERP单据id
        /// </summary>
        public string ErpOrderId { get; set; }
        /// <summary>
        /// ERP单据类型
        /// </summary>
        public string ErpOrderType { get; set; }
        /// <summary>
        /// ERP单据编号
        /// </summary>
        public string ErpOrderNo { get; set; }

        /// <summary>
        /// ERP商品ID
        /// </summary>
        public string ErpProductId { get; set; }
        /// <summary>
        /// ERP商家编码
        /// </summary>
        public string ErpProductNo { get; set; }
        /// <summary>
        /// ERP商品名称
        /// </summary>
        public string ErpProductName { get; set; }
        /// <summary>
        /// ERP商品型号（品牌）
        /// </summary>
        public string ErpProductBrandName { get; set; }
        /// <summary>
        /// ERP单位ID
        /// </summary>
        public string UnitId { get; set; }
        /// <summary>
        /// ERP单位名称
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// ERP单位条码
        /// </summary>
        public string UnitBarCode { get; set; }
        /// <summary>
        /// ERP交易单位ID
        /// 如果没有单位ID，则传交易单位，
        /// </summary>
        public string SaleUnitId { get; set; }
        /// <summary>
        /// ERP交易单位名称
        /// </summary>
        public string SaleUnitName { get; set; }
        /// <summary>
        /// ERP交易单位条码
        /// </summary>
        public string SaleUnitBarCode { get; set; }

        /// <summary>
        /// ERP下单数量
        /// </summary>
        public decimal Qty { get; set; }
        /// <summary>
        /// ERP交易单位数量
        /// </summary>
        public decimal SaleQty { get; set; }
        /// <summary>
        /// ERP单位系数
        /// </summary>
        public decimal UnitRate { get; set; }
        /// <summary>
        /// OMS商品ID
        /// </summary>
        public string Product_Id { get; set; }
        /// <summary>
        /// OMS SkuId
        /// </summary>
        public string ProductSku_Id { get; set; }
        /// <summary>
        /// OMS外部编号
        /// </summary>
        public string Product_No { get; set; }
        /// <summary>
        /// OMS商品名称
        /// </summary>
        public string Product_Name { get; set; }

        /// <summary>
        /// 单价 本位币含税单价）
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 金额（本位币含税金额） = Price * Qty
        /// </summary>
        public decimal Money { get; set; }
        /// <summary>
        /// 交易单价（原币含税单价）
        /// </summary>
        public decimal MPrice { get; set; }
        /// <summary>
        /// 折扣率
        /// </summary>
        public decimal Discount { get; set; }
        /// <summary>
        /// 折后单价
        /// </summary>
        public decimal DisPrice { get; set; }
        /// <summary>
        /// 折后交易单价
        /// </summary>
        public decimal MDisPrice { get; set; }
        /// <summary>
        /// 折后金额（本位币）= DisPrice * Qty
        /// </summary>
        public decimal DisMoney { get; set; }
        /// <summary>
        /// 折后含税单价 (本位币)
        /// </summary>
        public decimal TaxedPrice { get; set; }
        /// <summary>
        /// 折后含税交易单价（原币）
        /// </summary>
        public decimal MTaxedPrice { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal TaxTotal { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal TaxMoney { get; set; }
        /// <summary>
        /// 折后含税金额
        /// </summary>
        public decimal Tax { get; set; }

        /// <summary>
        /// OMS仓库ID/OMS仓库库区编号(如果为米多)
        /// </summary>
        public string WarehouseId { get; set; }
        /// <summary>
        /// OMS仓库编号/OMS仓库库区编号
        /// </summary>
        public string WarehouseNo { get; set; }
        /// <summary>
        /// OMS仓库名称/OMS仓库库区名称
        /// </summary>
        public string WarehouseName { get; set; }
        /// <summary>
        /// OMS仓库ID(区域)
        /// </summary>
        public string Warehouse_Id { get; set; }
        /// <summary>
        /// OMS仓库编号(区域)
        /// </summary>
        public string Warehouse_No { get; set; }
        /// <summary>
        /// OMS仓库名称(区域)
        /// </summary>
        public string Warehouse_Name { get; set; }

        /// <summary>
        /// 商品类型 (0普通、1组合、2加工、3拆分、4福袋、5赠品)
        /// </summary>
        public string ProductType { get; set; }
        /// <summary>
        /// 赠品类型
        /// </summary>
        public string GiftType { get; set; }
        /// <summary>
        /// 货号规格
        /// </summary>
        public string Standard { get; set; }
        /// <summary>
        /// ERP型号规格
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// 批次
        /// </summary>
        public string BatchNumber { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string ValidityDate { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        public string ManufactureDate { get; set; }

        /// <summary>
        /// 变更后的新序列号(序列号)
        /// </summary>
        public string SerialNo { get; set; } = "";

        /// <summary>
        /// Free-text marker and remark carried with the line as-is.
        /// </summary>
        public string RedWord { get; set; }
        public string Remark { get; set; }
    }


    /// <summary>
    /// One ERP document line in base units. SaleQty is Qty divided by UnitRate, so Qty 24 with
    /// UnitRate 12 gives SaleQty 2; a UnitRate of 0 would throw on decimal division.
    /// </summary>
    public class RaldalinUpOrderItem
    {
        /// <summary>
        /// Id and ShopId are strings here, while other models use int for the same fields.
        /// </summary>
        public string Id { get; set; }
        public string ShopId { get; set; }
        /// <summary>
        /// ERP单据类型
        /// </summary>
        public string ErpOrderType { get; set; }
        /// <summary>
        /// ERP订单Id
        /// </summary>
        public string ErpOrderId { get; set; }
        /// <summary>
        /// ERP订单编号
        /// </summary>
        public string ErpOrderNo { get; set; }
        /// <summary>
        /// ERP订单明细ID
        /// </summary>
        public string ErpDetailId { get; set; }

        /// <summary>
        /// 货主ID
        /// </summary>
        public string AtypeId { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string KtypeId { get; set; }
        /// <summary>
        /// 货位ID
        /// </summary>
        public string CargoId { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public string PtypeId { get; set; }
        /// <summary>
        /// 商品数量（单位：基本单位）
        /// </summary>
        public decimal Qty { get; set; }
        /// <summary>
        /// 数量（单位：交易单位） = Qty / UnitRate
        /// </summary>
        public decimal SaleQty { get; set; }
        /// <summary>
        /// 退换货数量
        /// </summary>
        public decimal BackQty { get; set; }
        /// <summary>
        /// 计量单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 交易单位
        /// </summary>
        public string SaleUnit { get; set; }
        /// <summary>
        /// 单位系数
        /// </summary>
        public decimal UnitRate { get; set; }
        /// <summary>
        /// 商品类型（0普通、1组合、2加工、3拆分、4福袋、5赠品）
        /// </summary>
        public string ProductType { get; set; } = "0";
        /// <summary>
        /// 批次
        /// </summary>
        public string BatchNumber { get; set; } = "";
        /// <summary>
        /// 生产日期
        /// </summary>
        public string ManufactureDate { get; set; } = "";
        /// <summary>
        /// 有效期
        /// </summary>
        public string ValidityDate { get; set; } = "";
        /// <summary>
        /// 序列号
        /// </summary>
        public string SerialNo { get; set; } = "";
        /// <summary>
        /// 颜色ID
        /// </summary>
        public string ErpColorId { get; set; } = "";
        /// <summary>
        /// 尺寸ID
        /// </summary>
        public string ErpSizeId { get; set; } = "";
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; } = DateTime.Now;
        /// <summary>
        /// 更新日期
        /// </summary>
        public DateTime UpdateTime { get; set; } = DateTime.Now;
        /// <summary>
        /// 原始单据明细
        /// </summary>
        public string OriginalInfo { get; set; }

    }

    /// <summary>
    /// 出库单（其它出库、自定义出库，包含盘点单）
    /// </summary>
    public class RaldalinUpOutOrder : RaldalinUpOrderBase
    {
        /// <summary>
        /// Counts cancel attempts for this stock-out document.
        /// </summary>
        public int CancelCount { get; set; }

        /// <summary>
        /// DateTime.Now is read when the object is built, so a deserialized value replaces it only
        /// when the JSON has the field.
        /// </summary>
        public DateTime UpdateTime { get; set; } = DateTime.Now;

        public DateTime CreateTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// 出库单-基础信息
    /// </summary>
    public class UploadOutStock : RaldalinUpOrderBase
    {

        /// <summary>
        /// Header totals of the stock-out document, in the same currency sense as UploadInStock's
        /// commented totals.
        /// </summary>
        public decimal OrderTradeTotal { get; set; }

        public decimal OrderTotal { get; set; }

        public decimal OrderPreferentialTotal { get; set; }


        public decimal PaymentMoney { get; set; }

        public decimal OrderFreight { get; set; }

        public decimal OrderTaxTotal { get; set; }

        /// <summary>
        /// Decimal, though it carries a line count.
        /// </summary>
        public decimal OrderItems { get; set; }

        /// <summary>
        /// ERP customer contact details printed on the document.
        /// </summary>
        public string ErpUserId { get; set; }

        public string ErpUserContacts { get; set; }

        public string ErpUserTel { get; set; }

        public string ErpUserAddress { get; set; }

        /// <summary>
        /// OMS用户ID
        /// </summary>
        public string User_Id { get; set; }
        /// <summary>
        /// OMS用户编号
        /// </summary>
        public string User_No { get; set; }
        /// <summary>
        /// OMS用户名称
        /// </summary>
        public string User_Name { get; set; }

        /// <summary>
        /// OMS仓库ID/OMS仓库库区编号(如果为米多)
        /// </summary>
        public string WarehouseId { get; set; }
        /// <summary>
        /// OMS仓库编号/OMS仓库库区编号
        /// </summary>
        public string WarehouseNo { get; set; }
        /// <summary>
        /// OMS仓库名称/OMS仓库库区名称
        /// </summary>
        public string WarehouseName { get; set; }
        /// <summary>
        /// OMS仓库ID(区域)
        /// </summary>
        public string Warehouse_Id { get; set; }
        /// <summary>
        /// OMS仓库编号(区域)
        /// </summary>
        public string Warehouse_No { get; set; }
        /// <summary>
        /// OMS仓库名称(区域)
        /// </summary>
        public string Warehouse_Name { get; set; }

        /// <summary>
        /// 配送单号
        /// </summary>
        public string ExpressNo { get; set; }
        /// <summary>
        /// 配送方式
        /// </summary>
        public string MoveMode { get; set; }
        /// <summary>
        /// 代收款
        /// </summary>
        public string CollectionMoney { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string PayName { get; set; }
        /// <summary>
        /// 单据来源
        /// </summary>
        public string BillSource { get; set; }
        /// <summary>
        /// 预出时间
        /// </summary>
        public string PreOutDate { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        public string BillDate { get; set; }

        /// <summary>
        /// 自定义字段
        /// </summary>
        public Dictionary<string, string> WMSCustomFields { get; set; }

        /// <summary>
        /// 详情
        /// </summary>
        public List<RaldalinUploadStockOutDetail> Detail { get; set; }

        //---扩展字段--
        /// <summary>
        /// 备注结算收取（“,”隔开）
        /// </summary>
        public string Remark { get; set; } = "";
        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get; set; } = "";

        /// <summary>
        /// 业务员编码
        /// </summary>
        public string SalesManCode { get; set; } = "";
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string SalesManName { get; set; } = "";
        /// <summary>
        /// Receiver and extra fields default to "" so they serialize as empty strings rather than
        /// null.
        /// </summary>
        public string SalesTel { get; set; } = "";
        public string ReceiverName { get; set; } = "";
        public string ReceiverTel { get; set; } = "";
        public string ReceiverMobile { get; set; } = "";
        public string ReceiverVirtualMobile { get; set; } = "";
        public string ReceiverCountryName { get; set; } = "";
        public string ReceiverProvinceName { get; set; } = "";
        public string ReceiverCityName { get; set; } = "";
        public string ReceiverDistrictName { get; set; } = "";
        public string ReceiverTownName { get; set; } = "";
        public string ReceiverDetailAddr { get; set; } = "";
        public string Longitude { get; set; } = "";
        public string Latitude { get; set; } = "";
        /// <summary>
        /// Destination warehouse for transfer-style stock-outs; it is also repeated on each detail
        /// line.
        /// </summary>
        public string InWarehouse_No { get; set; } = "";
        public string InWarehouse_Name { get; set; } = "";
    }

    /// <summary>
    /// Stock-out line, which adds the destination warehouse to the shared line fields.
    /// </summary>
    public class RaldalinUploadStockOutDetail : RaldalinUploadStockDetailBase
    {
        public string InWarehouse_No { get; set; } = "";
        public string InWarehouse_Name { get; set; } = "";
    }

    /// <summary>
    /// 入库单（出口退货入库单、其它入库单、调拨订单、验收入库、自定义入库）
    /// </summary>
    public class RaldalinUpInOrder : RaldalinUpOrderBase
    {
        /// <summary>
        /// Mirrors RaldalinUpOutOrder for stock-in documents.
        /// </summary>
        public int CancelCount { get; set; }

        public DateTime UpdateTime { get; set; } = DateTime.Now;

        public DateTime CreateTime { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// 入库单-基础信息
    /// </summary>
    public class UploadInStock : RaldalinUpOrderBase
    {
        /// <summary>
        /// 交易总金额
        /// </summary>
        public decimal OrderTradeTotal { get; set; }
        /// <summary>
        /// 本位币订单总金额（价格）
        /// </summary>
        public decimal OrderTotal { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal OrderPreferentialTotal { get; set; }
        /// <summary>
        /// 配送费用
        /// </summary>
        public decimal OrderFreight { get; set; }
        /// <summary>
        /// 订单总税额
        /// </summary>
        public decimal OrderTaxTotal { get; set; }

        /// <summary>
        /// Decimal, though it carries a line count.
        /// </summary>
        public decimal OrderItems { get; set; }

        /// <summary>
        /// ERP supplier or customer contact details on the stock-in.
        /// </summary>
        public string ErpUserId { get; set; }

        public string ErpUserContacts { get; set; }

        public string ErpUserTel { get; set; }

        public string ErpUserAddress { get; set; }

        /// <summary>
        /// OMS用户ID
        /// </summary>
        public string User_Id { get; set; }
        /// <summary>
        /// OMS用户编号
        /// </summary>
        public string User_No { get; set; }
        /// <summary>
        /// OMS用户名称
        /// </summary>
        public string User_Name { get; set; }

        /// <summary>
        /// OMS仓库ID/OMS仓库库区编号(如果为米多)
        /// </summary>
        public string WarehouseId { get; set; }
        /// <summary>
        /// OMS仓库编号/OMS仓库库区编号
        /// </summary>
        public string WarehouseNo { get; set; }
        /// <summary>
        /// OMS仓库名称/OMS仓库库区名称
        /// </summary>
        public string WarehouseName { get; set; }
        /// <summary>
        /// OMS仓库ID(区域)
        /// </summary>
        public string Warehouse_Id { get; set; }
        /// <summary>
        /// OMS仓库编号(区域)
        /// </summary>
        public string Warehouse_No { get; set; }
        /// <summary>
        /// OMS仓库名称(区域)
        /// </summary>
        public string Warehouse_Name { get; set; }

        /// <summary>
        /// 配送单号
        /// </summary>
        public string ExpressNo { get; set; }
        /// <summary>
        /// 配送方式
        /// </summary>
        public string MoveMode { get; set; }
        /// <summary>
        /// 代收款
        /// </summary>
        public string CollectionMoney { get; set; }

        /// <summary>
        /// 单据来源
        /// </summary>
        public string BillSource { get; set; }
        /// <summary>
        /// 预出时间
        /// </summary>
        public string PreOutDate { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        public string BillDate { get; set; }

        /// <summary>
        /// 自定义字段
        /// </summary>
        public Dictionary<string, string> WMSCustomFields { get; set; }

        /// <summary>
        /// 详情
        /// </summary>
        public List<RaldalinUploadStockInDetail> Detail { get; set; }


        //---扩展字段--
        /// <summary>
        /// 备注结算收取（“,”隔开）
        /// </summary>
        public string Remark { get; set; } = "";
        /// <summary>
        /// 备注
        /// </summary>
        public string Comment { get; set; } = "";


        /// <summary>
        /// 发货人
        /// </summary>
        public string SenderName { get; set; } = "";
        /// <summary>
        /// 发货人电话
        /// </summary>
        public string SenderTel { get; set; } = "";
        /// <summary>
        /// 发货人手机
        /// </summary>
        public string SenderMobile { get; set; } = "";
        /// <summary>
        /// 发货人隐私号
        /// </summary>
        public string SenderVirtualMobile { get; set; } = "";
        /// <summary>
        /// 发货人国家
        /// </summary>
        public string SenderCountryName { get; set; } = "";
        /// <summary>
        /// 发货人省份
        /// </summary>
        public string SenderProvinceName { get; set; } = "";
        /// <summary>
        /// 发货人城市
        /// </summary>
        public string SenderCityName { get; set; } = "";
        /// <summary>
        /// 发货人地区
        /// </summary>
        public string SenderDistrictName { get; set; } = "";
        /// <summary>
        /// 发货人街道
        /// </summary>
        public string SenderTownName { get; set; } = "";
        /// <summary>
        /// 发货人地址
        /// </summary>
        public string SenderDetailAddr { get; set; } = "";

        /// <summary>
        /// 业务员编码
        /// </summary>
        public string SalesManCode { get; set; } = "";
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string SalesManName { get; set; } = "";
        /// <summary>
        /// Defaults to "" like the other extension fields.
        /// </summary>
        public string SalesTel { get; set; } = "";

        /// <summary>
        /// Source warehouse number of a transfer order; it pairs with OutWarehouse_Name below.
        /// </summary>
        public string OutWarehouse_No { get; set; } = "";
        /// <summary>
        /// 调拨订单  出库仓库名称
        /// </summary>
        public string OutWarehouse_Name { get; set; } = "";
    }

    /// <summary>
    /// Stock-in line, which adds the source warehouse to the shared line fields.
    /// </summary>
    public class RaldalinUploadStockInDetail : RaldalinUploadStockDetailBase
    {
        public string OutWarehouse_No { get; set; } = "";
        public string OutWarehouse_Name { get; set; } = "";
    }
}
