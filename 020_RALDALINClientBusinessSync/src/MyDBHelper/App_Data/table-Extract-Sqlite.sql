CREATE TABLE IF NOT EXISTS RaldalinExtractOrder(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    BillCreateTime datetime null,
    BillDate varchar(4000) null,
    BillUpdateTime datetime null,
    CreateTime datetime null,
    DetailQty numeric(18,4) null,
    DetailRowCount integer null,
    DetailSkuCount integer null,
    DetailTotal numeric(18,4) null,
    EcOrderNo varchar(4000) null,
    EcUserCode varchar(4000) null,
    EcUserName varchar(4000) null,
    ErpOrderId varchar(4000) null,
    ErpOrderNo varchar(4000) null,
    ErpUserCode varchar(4000) null,
    ErpUserName varchar(4000) null,
    IsSync integer null,
    Message varchar(4000) null,
    OrderState varchar(4000) null,
    OrderType varchar(4000) null,
    OriginalInfo varchar(4000) null,
    ReqParam varchar(4000) null,
    Response varchar(4000) null,
    SharedDetailQty numeric(18,4) null,
    SharedDetailRowCount integer null,
    SharedDetailTotal numeric(18,4) null,
    SharedSkuCount integer null,
    SharedUnBrandQty numeric(18,4) null,
    SharedUnBrandRowCount integer null,
    SharedUnBrandSkuCount integer null,
    SharedUnBrandTotal numeric(18,4) null,
    ShareStatus integer null,
    ShopId integer null,
    SyncCount integer null,
    UnShareBrandQty numeric(18,4) null,
    UnShareBrandRowCount integer null,
    UnShareBrandSkuCount integer null,
    UnShareBrandTotal numeric(18,4) null,
    UpdateTime datetime null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractOrderJobbatch(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    BeginTime datetime null,
    DataCount integer null,
    EndTime datetime null,
    FailCount integer null,
    ShopId integer null,
    SuccessCount integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractProductSelect(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ErpProductId varchar(4000) null,
    ErpProductName varchar(4000) null,
    ErpProductNo varchar(4000) null,
    IsIncludeReverse varchar(4000) null,
    OperateTime datetime null,
    OperateType integer null,
    Remark varchar(4000) null,
    ShopId integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractProductShareWarning(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime datetime null,
    ErpProductId varchar(4000) null,
    ErpProductName varchar(4000) null,
    ErpProductNo varchar(4000) null,
    IsIgnore integer null,
    IsNoticeAgent integer null,
    IsNoticeBrand integer null,
    ShareRemark varchar(4000) null,
    ShareRuleType integer null,
    ShopId integer null,
    UpdateTime datetime null,
    WarningRemark varchar(4000) null,
    WarningType integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractStock(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime datetime null,
    ErpProductId varchar(4000) null,
    ErpProductName varchar(4000) null,
    ErpProductNo varchar(4000) null,
    IsSync integer null,
    JobNumber varchar(4000) null,
    Message varchar(4000) null,
    OriginalInfo varchar(4000) null,
    OutFactoryDate datetime null,
    Price numeric(18,4) null,
    Qty numeric(18,4) null,
    ShareStatus integer null,
    ShopId integer null,
    SyncCount integer null,
    UnitId varchar(4000) null,
    UnitName varchar(4000) null,
    UpdateTime datetime null,
    UsefulEndDate datetime null,
    WarehouseId varchar(4000) null,
    WarehouseName varchar(4000) null,
    WarehouseNo varchar(4000) null,
    WarningType integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractOrderOriginal(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ErpOrderId varchar(4000) null,
    ErpOrderNo varchar(4000) null,
    OrderTypeCode integer null,
    OrderType varchar(4000) null,
    ErpUserId varchar(4000) null,
    ErpUserCode varchar(4000) null,
    ErpUserName varchar(4000) null,
    BillDate varchar(4000) null,
    BillCreateTime datetime null,
    BillUpdateTime datetime null,
    RedWord varchar(4000) null,
    OrderTradeTotal numeric(18,4) null,
    OrderTotal numeric(18,4) null,
    OrderTaxTotal numeric(18,4) null,
    WarehouseId varchar(4000) null,
    WarehouseNo varchar(4000) null,
    WarehouseName varchar(4000) null,
    AddTime datetime null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractOrderItemsOriginal(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ErpOrderId varchar(4000) null,
    ErpOrderNo varchar(4000) null,
    ErpProductId varchar(4000) null,
    ErpProductNo varchar(4000) null,
    ErpProductName varchar(4000) null,
    ErpProductBrandName varchar(4000) null,
    UnitId varchar(4000) null,
    UnitName varchar(4000) null,
    UnitBarCode varchar(4000) null,
    SaleUnitId varchar(4000) null,
    SaleUnitName varchar(4000) null,
    SaleUnitBarCode varchar(4000) null,
    Qty numeric(18,4) null,
    SaleQty numeric(18,4) null,
    UnitRate numeric(18,4) null,
    Price numeric(18,4) null,
    Money numeric(18,4) null,
    Discount numeric(18,4) null,
    DisPrice numeric(18,4) null,
    DisMoney numeric(18,4) null,
    TaxRate numeric(18,4) null,
    Tax numeric(18,4) null,
    TaxedPrice numeric(18,4) null,
    TaxMoney numeric(18,4) null,
    WarehouseId varchar(4000) null,
    WarehouseNo varchar(4000) null,
    WarehouseName varchar(4000) null,
    ProductType integer null,
    RedWord varchar(4000) null,
    Standard varchar(4000) null,
    Model varchar(4000) null,
    JobNumber varchar(4000) null,
    OutFactoryDate varchar(4000) null,
    UsefulEndDate varchar(4000) null,
    UsedType integer null,
    AddTime datetime null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractStockOriginal(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    WarehouseId varchar(4000) null,
    WarehouseNo varchar(4000) null,
    WarehouseName varchar(4000) null,
    ErpProductId varchar(4000) null,
    ErpProductNo varchar(4000) null,
    ErpProductName varchar(4000) null,
    ErpProductBrandName varchar(4000) null,
    qty numeric(18,4) null,
    Price numeric(18,4) null,
    UnitId varchar(4000) null,
    UnitName varchar(4000) null,
    UnitBarCode varchar(4000) null,
    JobNumber varchar(4000) null,
    OutFactoryDate varchar(4000) null,
    UsefulEndDate varchar(4000) null,
    EcProductId varchar(4000) null,
    EcProductNo varchar(4000) null,
    EcProductName varchar(4000) null,
    AddTime datetime null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractOrderShareLog(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ShopId integer null,
    IndexId integer null,
    OrderType varchar(4000) null,
    ErpOrderId varchar(4000) null,
    ErpOrderNo varchar(4000) null,
    ShareStatus integer null,
    OriginalInfo varchar(4000) null,
    DataVersion varchar(4000) null,
    CreateTime datetime null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractOrderItemShareLog(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ShopId integer null,
    IndexId integer null,
    ErpProductId varchar(4000) null,
    ErpProductNo varchar(4000) null,
    ErpProductName varchar(4000) null,
    UnitName varchar(4000) null,
    Qty numeric(18,4) null,
    ShareStatus integer null,
    ShareRuleType integer null,
    ShareRemark varchar(4000) null,
    WarningRemark varchar(4000) null,
    CreateTime datetime null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractStockShareLog(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ShopId integer null,
    WarehouseId varchar(4000) null,
    WarehouseNo varchar(4000) null,
    WarehouseName varchar(4000) null,
    ErpProductId varchar(4000) null,
    ErpProductNo varchar(4000) null,
    ErpProductName varchar(4000) null,
    UnitName varchar(4000) null,
    Qty numeric(18,4) null,
    ShareStatus integer null,
    ShareRuleType integer null,
    ShareRemark varchar(4000) null,
    WarningRemark varchar(4000) null,
    OriginalInfo varchar(4000) null,
    DataVersion varchar(4000) null,
    CreateTime datetime null
);
GO

CREATE TABLE IF NOT EXISTS QCTEXTRACTSTOCKShareLog(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CREATETIME datetime null
);
GO
