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
