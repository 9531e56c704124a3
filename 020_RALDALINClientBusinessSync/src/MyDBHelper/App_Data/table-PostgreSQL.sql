CREATE TABLE IF NOT EXISTS QCTABillLog(
    ID serial primary key,
    content text null,
    createTime timestamp null,
    "desc" text null,
    ErpPayNO text null,
    JobbatchId integer null,
    payNo text null,
    shopID integer null,
    status integer null,
    syncCount integer null,
    updateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinABillJobbatch(
    ID serial primary key,
    BeginTime timestamp null,
    DataCount integer null,
    EndTime timestamp null,
    ExistCount integer null,
    FailCount integer null,
    shopID integer null,
    SuccessCount integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinAtypeRelations(
    ID serial primary key,
    CreateDate timestamp null,
    EcShopAId text null,
    EcshopAName text null,
    EcShopANo text null,
    ErpAID text null,
    ErpAName text null,
    ErpANo text null,
    shopId integer null,
    UpdateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinBuyJobbatch(
    ID serial primary key,
    BeginTime timestamp null,
    DataCount integer null,
    EndTime timestamp null,
    ExistCount integer null,
    FailCount integer null,
    shopID integer null,
    SuccessCount integer null
);
GO

CREATE TABLE IF NOT EXISTS RALDALINBuyLog(
    ID serial primary key,
    content text null,
    createTime timestamp null,
    "desc" text null,
    ErpOrderId text null,
    JobbatchId integer null,
    OrderId text null,
    shopID integer null,
    status integer null,
    syncCount integer null,
    updateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinCustomerFail(
    ID serial primary key,
    CreateTime timestamp null,
    ErpBtypeID text null,
    message text null,
    ShopID integer null,
    state integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinCustomerPriceTrackSelect(
    ID serial primary key,
    erpCustomerId text null,
    ErpCustomerName text null,
    erpCustomerNo text null,
    shopId integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinCustomerRelations(
    ID serial primary key,
    CreateTime text null,
    EcShopStoreID integer null,
    EcShopStoreName text null,
    EcShopStoreNo text null,
    ErpBtypeID text null,
    ErpBtypeName text null,
    ErpBtypeNo text null,
    IsEcDelete integer null,
    shopID integer null,
    YfTotal numeric(18,4) null,
    YsTotal numeric(18,4) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinCustomerSalesManRelationUploadLog(
    ID serial primary key,
    CreateDate text null,
    EcShopEmployeeID text null,
    EcShopEmployeeName text null,
    EcShopEmployeeNo text null,
    EcShopStoreID text null,
    EcShopStoreName text null,
    EcShopStoreNo text null,
    ErpBtypeId text null,
    ErpBtypeName text null,
    ErpBtypeNo text null,
    ErpEtypeId text null,
    ErpEtypeName text null,
    ErpEtypeNO text null,
    Message text null,
    ShopId integer null,
    State text null,
    UpdateTime text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinCustomerScopeLog(
    ID serial primary key,
    CreateTime timestamp null,
    ErpCustomerId text null,
    ErpCustomerName text null,
    ErpCustomerNo text null,
    ErrorMsg text null,
    ScopeInfo text null,
    ShopId integer null,
    SyncState integer null,
    UpdateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinCustomerSelect(
    ID serial primary key,
    erpCustomerId text null,
    ErpCustomerName text null,
    erpCustomerNo text null,
    shopId integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinEmployeeFail(
    ID serial primary key,
    CreateTime timestamp null,
    ErpEtypeID integer null,
    message text null,
    ShopID integer null,
    state integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinEmployeeRelations(
    ID serial primary key,
    CreateTime text null,
    EcShopEmployeeID text null,
    EcShopEmployeeName text null,
    EcShopEmployeeNo text null,
    ErpEtypeID integer null,
    ErpEtypeName text null,
    ErpEtypeNo text null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinEmployeeSalesManRelations(
    ID serial primary key,
    CreateTime text null,
    EcShopSalesManID text null,
    EcShopSalesManName text null,
    EcShopSalesManNo text null,
    ErpEtypeID integer null,
    ErpEtypeName text null,
    ErpEtypeNo text null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractOrder(
    ID serial primary key,
    BillCreateTime timestamp null,
    BillDate text null,
    BillUpdateTime timestamp null,
    CreateTime timestamp null,
    DetailQty numeric(18,4) null,
    DetailRowCount integer null,
    DetailSkuCount integer null,
    DetailTotal numeric(18,4) null,
    EcOrderNo text null,
    EcUserCode text null,
    EcUserName text null,
    ErpOrderId text null,
    ErpOrderNo text null,
    ErpUserCode text null,
    ErpUserName text null,
    IsSync integer null,
    Message text null,
    OrderState text null,
    OrderType text null,
    OriginalInfo text null,
    ReqParam text null,
    Response text null,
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
    UpdateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractOrderItemShareLog(
    ID serial primary key,
    ShopId integer null,
    IndexId integer null,
    ErpProductId text null,
    ErpProductNo text null,
    ErpProductName text null,
    UnitName text null,
    Qty numeric(18,4) null,
    ShareStatus integer null,
    ShareRuleType integer null,
    ShareRemark text null,
    WarningRemark text null,
    CreateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractOrderJobbatch(
    ID serial primary key,
    BeginTime timestamp null,
    DataCount integer null,
    EndTime timestamp null,
    FailCount integer null,
    ShopId integer null,
    SuccessCount integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractStock(
    ID serial primary key,
    CreateTime timestamp null,
    ErpProductId text null,
    ErpProductName text null,
    ErpProductNo text null,
    IsSync integer null,
    JobNumber text null,
    Message text null,
    OriginalInfo text null,
    OutFactoryDate text null,
    Price numeric(18,4) null,
    Qty numeric(18,4) null,
    ShareStatus integer null,
    ShopId integer null,
    SyncCount integer null,
    UnitId text null,
    UnitName text null,
    UpdateTime timestamp null,
    UsefulEndDate text null,
    WarehouseId text null,
    WarehouseName text null,
    WarehouseNo text null,
    WarningType integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtractStockShareLog(
    ID serial primary key,
    ShopId integer null,
    WarehouseId text null,
    WarehouseNo text null,
    WarehouseName text null,
    ErpProductId text null,
    ErpProductNo text null,
    ErpProductName text null,
    UnitName text null,
    Qty numeric(18,4) null,
    ShareStatus integer null,
    ShareRuleType integer null,
    ShareRemark text null,
    WarningRemark text null,
    OriginalInfo text null,
    DataVersion text null,
    CreateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinMultiCustomerRelations(
    ID serial primary key,
    CreateTime text null,
    dbInfoId integer null,
    dbName text null,
    EcShopStoreID text null,
    EcShopStoreName text null,
    EcShopStoreNo text null,
    ErpBtypeID text null,
    ErpBtypeName text null,
    ErpBtypeNo text null,
    RelationId integer null,
    shopID integer null,
    updateTime text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinMultiProductRelations(
    ID serial primary key,
    CreateTime text null,
    dbInfoId integer null,
    dbName text null,
    EcShopProductID text null,
    EcShopSkuID text null,
    EcShopSkuName text null,
    EcShopSkuNo text null,
    EcShopSpecification text null,
    ErpProductID text null,
    ErpProductName text null,
    ErpProductNo text null,
    OwnerID integer null,
    OwnerName text null,
    OwnerNo text null,
    RelationId integer null,
    shopID integer null,
    UpdateTime text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinNewABill(
    ID serial primary key,
    bizBillNo text null,
    bizTypeName text null,
    createTime timestamp null,
    erpPayBillType integer null,
    erpPayNo text null,
    json text null,
    message text null,
    money numeric(18,4) null,
    payCallbackNumber text null,
    payID text null,
    payMent text null,
    payNO text null,
    shopID integer null,
    userCode text null,
    userName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinNewBuy(
    ID serial primary key,
    createTime timestamp null,
    dlyFee numeric(18,4) null,
    erpOrderNo text null,
    finalFee numeric(18,4) null,
    isCancel integer null default 0,
    issync integer null,
    itemsQty integer null,
    message text null,
    orderID text null,
    parentID text null,
    shopID integer null,
    storageID text null,
    updateTime timestamp null,
    userCode text null,
    userName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinNewBuyItems(
    ID serial primary key,
    erpQty integer null default 0,
    goodsID text null,
    goodsOwnerID integer null,
    goodsType integer null,
    itemID text null,
    orderID text null,
    price numeric(18,4) null,
    productName text null,
    productNo text null,
    qty integer null,
    shopID integer null,
    total numeric(18,4) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinNewOrder(
    ID serial primary key,
    AssignId text null,
    billType integer null,
    billTypeName text null,
    createTime timestamp null,
    dataVersion text null,
    dlyFee numeric(18,4) null,
    ErpBuyBillNo text null,
    erpOrderNo text null,
    faileCount integer null default 0,
    finalFee numeric(18,4) null,
    IsAddBuyBill integer null,
    isCancel integer null default 0,
    issync integer null,
    itemsQty integer null,
    message text null,
    NextSyncTime timestamp null default now(),
    orderID text null,
    parentID text null,
    parentOrderId text null,
    shopID integer null,
    storageID text null,
    SyncOrderStopOutStorage integer null default 0,
    SyncPayState integer null,
    updateTime timestamp null,
    userCode text null,
    userName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinNewOrderItems(
    ID serial primary key,
    erpQty numeric(18,4) null default 0,
    goodsID text null,
    goodsOwnerID integer null,
    goodsType integer null,
    itemID text null,
    orderID text null,
    price numeric(18,4) null,
    productName text null,
    productNo text null,
    qty numeric(18,4) null,
    shopID integer null,
    total numeric(18,4) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinNewPayment(
    ID serial primary key,
    bizTypeName text null,
    createTime timestamp null,
    erpPayNo text null,
    json text null,
    money numeric(18,4) null,
    payCallbackNumber text null,
    payID text null,
    payMent text null,
    payNO text null,
    shopID integer null,
    userCode text null,
    userName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinNewReturnedOrder(
    ID serial primary key,
    createTime timestamp null,
    description text null,
    erpReturnedOrderID text null,
    issync integer null,
    orderID text null,
    returnedFee numeric(18,4) null,
    returnedOrderID text null,
    shopID integer null,
    updateTime timestamp null,
    userCode text null,
    userName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinNewReturnedOrderItems(
    ID serial primary key,
    alreadyReturnedQty text null,
    buyQty text null,
    returnedItemID text null,
    returnedOrderID text null,
    returnedPrice numeric(18,4) null,
    returnedQty text null,
    returnedTotal numeric(18,4) null,
    shopID integer null,
    skuID integer null,
    skuName text null,
    skuNo text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinOperationlog(
    ID serial primary key,
    createTime timestamp null,
    IP text null,
    keyword text null,
    module text null,
    OperationInfo text null,
    rawUrl text null,
    reqbody text null,
    shopId integer null,
    webPath text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinOrderFullJobbatch(
    ID serial primary key,
    BeginTime timestamp null,
    DataCount integer null,
    EndTime timestamp null,
    FailCount integer null,
    ShopId integer null,
    SuccessCount integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinOrderJobbatch(
    ID serial primary key,
    BeginTime timestamp null,
    DataCount integer null,
    EndTime timestamp null,
    ExistCount integer null,
    FailCount integer null,
    shopID integer null,
    SuccessCount integer null
);
GO

CREATE TABLE IF NOT EXISTS RALDALINOrderLog(
    ID serial primary key,
    content text null,
    createTime timestamp null,
    "desc" text null,
    ErpOrderId text null,
    JobbatchId integer null,
    OrderId text null,
    parentOrderId text null,
    shopID integer null,
    status integer null,
    syncCount integer null,
    updateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinOrderM2CallBack(
    ID serial primary key,
    ErpOrderNo text null,
    OrderId text null,
    shopId integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinOriginalOrder(
    ID serial primary key,
    BillcreateTime timestamp null,
    BillupdateTime timestamp null,
    createTime timestamp null,
    dataVersion text null,
    dlyFee numeric(18,4) null,
    erpOrderNo text null,
    finalFee numeric(18,4) null,
    orderID text null,
    OrderState text null,
    OriginalInfo text null,
    parentID text null,
    shopId integer null,
    storageID text null,
    userCode text null,
    userName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinOtherBill(
    ID serial primary key,
    BillFinalFee numeric(18,4) null,
    BillNo text null,
    BillStatus text null,
    BillType text null,
    CreateTime timestamp null,
    DataVersion text null,
    "desc" text null,
    ErpBillNo text null,
    Json text null,
    PayStatus text null,
    ShopId integer null,
    SyncCount integer null,
    SyncMsg text null,
    SyncStatus integer null,
    UpdateTime timestamp null,
    UserCode text null,
    UserName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinOtherBillJobbatch(
    ID serial primary key,
    BeginTime timestamp null,
    BillType text null,
    DataCount integer null,
    EndTime timestamp null,
    ExistCount integer null,
    FailCount integer null,
    ShopId integer null,
    SuccessCount integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinOtherBillOrigin(
    ID serial primary key,
    BillCreateTime timestamp null,
    BillFinalFee text null,
    BillNo text null,
    BillStatus text null,
    BillType text null,
    BillUpdateTime timestamp null,
    CreateTime timestamp null,
    dataversion text null,
    "desc" text null,
    json text null,
    PayStatus text null,
    ShopId integer null,
    UpdateTime timestamp null,
    UserCode text null,
    UserName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinPaymentJobbatch(
    ID serial primary key,
    BeginTime timestamp null,
    DataCount integer null,
    EndTime timestamp null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RALDALINPaymentLog(
    ID serial primary key,
    content text null,
    createTime timestamp null,
    "desc" text null,
    ErpPayNO text null,
    JobbatchId integer null,
    payNo text null,
    shopID integer null,
    status integer null,
    syncCount integer null,
    updateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinPriceRelations(
    ID serial primary key,
    CreateTime timestamp null,
    EcshopPriceID integer null,
    EcshopPriceName text null,
    ErpPriceCode text null,
    ErpPriceID integer null,
    ErpPriceNewName text null,
    ErpPriceOldName text null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinPriceTrace(
    ID serial primary key,
    CreateTime bigint null,
    DisCount numeric(18,4) null,
    ErpBtypeId text null,
    ErpBtypeName text null,
    ErpProductID text null,
    ErpProductName text null,
    ErpUnit text null,
    ErpUnitid integer null,
    Price numeric(18,4) null,
    ProductID integer null,
    ShopID integer null,
    SkuId integer null,
    storeId integer null,
    storeName text null,
    StypeId text null,
    SyncQty integer null,
    UpdateTime bigint null
);
GO

CREATE TABLE IF NOT EXISTS raldalinProductBasePrice(
    ID serial primary key,
    CostPrice numeric(18,4) null,
    EcShopSkuID integer null,
    ErpProductID text null,
    MktPrice numeric(18,4) null,
    Price numeric(18,4) null,
    PriceUpdateTime bigint null,
    remark text null,
    shopID integer null,
    state integer null,
    unit text null,
    unitId integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinProductCustomFieldLog(
    ID serial primary key,
    CreateTime timestamp null,
    CustomFields text null,
    ErpProductId text null,
    ErpProductName text null,
    ErpProductNo text null,
    ErrorMsg text null,
    ShopId integer null,
    SyncState integer null,
    UpdateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinProductFail(
    ID serial primary key,
    CreateTime text null,
    ErpProductID text null,
    message text null,
    ShopID integer null,
    state text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinProductRelations(
    ID serial primary key,
    ApprovalNumber text null,
    ApprovalNumberExpire text null,
    barCode text null,
    bigUnit1 text null,
    bigUnit2 text null,
    bigUnit3 text null,
    CostPrice numeric(18,4) null,
    CreateTime text null,
    EcShopProductID text null,
    EcShopSkuID text null,
    EcShopSkuName text null,
    EcShopSkuNo text null,
    EcShopSpecification text null,
    ErpColorIds text null,
    ErpKWIds text null,
    ErpProductID text null,
    ErpProductName text null,
    ErpProductNo text null,
    ErpSizeIds text null,
    ExpireMonth integer null,
    Factory text null,
    GeneralName text null,
    GSPAttr text null,
    IsEcDelete integer null,
    IsSpec integer null,
    IsStop integer null,
    MedType text null,
    message text null,
    MktPrice numeric(18,4) null,
    OwnerID integer null,
    OwnerName text null,
    OwnerNo text null,
    PackSpec text null,
    Price numeric(18,4) null,
    ProductUpdateTime bigint null,
    shopID integer null,
    SpecJson text null,
    state text null,
    unit text null,
    UnitRate1 numeric(18,4) null,
    UnitRate2 numeric(18,4) null,
    UnitRate3 numeric(18,4) null,
    UpdateTime text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinProductRelationsDetail(
    ID serial primary key,
    CreateTime timestamp null,
    EcShopProductID text null,
    EcShopSkuID text null,
    EcShopSkuName text null,
    EcShopSkuNo text null,
    ErpColorCode text null,
    ErpColorId integer null,
    ErpColorName text null,
    ErpKWCode text null,
    ErpKWId text null,
    ErpKWName text null,
    ErpProductID text null,
    ErpProductName text null,
    ErpProductNo text null,
    ErpSizeCode text null,
    ErpSizeId integer null,
    ErpSizeName text null,
    OwnerID integer null,
    OwnerName text null,
    OwnerNo text null,
    shopId integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinProductSelect(
    ID serial primary key,
    erpProductId text null,
    ErpProductName text null,
    erpProductNo text null,
    shopId integer null
);
GO

CREATE TABLE IF NOT EXISTS RALDALINProductSpec(
    ID serial primary key,
    SpecName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinProductSpecAIResult(
    ID serial primary key,
    createTime timestamp null,
    ErpGroupPtypeID integer null,
    ErpGroupPtypeName text null,
    ErpGroupPtypeNo text null,
    ErpPtypeID integer null,
    ErpPtypeName text null,
    ErpPtypeNo text null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RALDALINProductSpecValue(
    ID serial primary key,
    SpecId integer null,
    SpecValue text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinRefundBill(
    ID serial primary key,
    CreateTime timestamp null,
    ErpRefundNo text null,
    Json text null,
    Message text null,
    RefundFee numeric(18,4) null,
    RefundNo text null,
    RefundOrderStatus text null,
    ShopId integer null,
    UpdateTime timestamp null,
    UserCode text null,
    UserName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinRefundBillJobbatch(
    ID serial primary key,
    BeginTime timestamp null,
    DataCount integer null,
    EndTime timestamp null,
    existCount integer null,
    failCount integer null,
    ShopId integer null,
    successCount integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinRefundBillLog(
    ID serial primary key,
    Content text null,
    CreateTime timestamp null,
    "desc" text null,
    ErpRefundNo text null,
    JobbatchId integer null,
    RefundNo text null,
    ShopId integer null,
    Status integer null,
    SyncCount integer null,
    UpdateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinReturnedOrderJobbatch(
    ID serial primary key,
    BeginTime timestamp null,
    DataCount integer null,
    EndTime timestamp null,
    failCount integer null,
    shopID integer null,
    successCount integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinReturnedOrderLog(
    ID serial primary key,
    content text null,
    createTime timestamp null,
    "desc" text null,
    ErpReturnedOrderId text null,
    JobbatchId integer null,
    ReturnedOrderId text null,
    shopID integer null,
    status integer null,
    SyncCount integer null,
    updateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinStock(
    ID serial primary key,
    CreateTime timestamp null,
    EcShopSkuID text null,
    ErpColorId text null,
    ErpCostPrice text null,
    ErpKWId text null,
    ErpProductID text null,
    ErpSizeId text null,
    ErpStorageID integer null,
    msg text null,
    Qty numeric(18,4) null,
    RaldalinUpdateTime bigint null,
    ShopID integer null,
    state integer null,
    UpdateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinStorageFail(
    ID serial primary key,
    CreateTime timestamp null,
    ErpStorageID integer null,
    message text null,
    ShopID integer null,
    state integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinStorageRelations(
    ID serial primary key,
    CreateTime text null,
    EcShopStorageID text null,
    EcShopStorageName text null,
    EcShopStorageNo text null,
    ErpStorageID integer null,
    ErpStorageName text null,
    ErpStorageNo text null,
    IsEcDelete integer null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinSupplierFail(
    ID serial primary key,
    CreateTime timestamp null,
    ErpBtypeID text null,
    message text null,
    ShopID integer null,
    state integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinSupplierRelations(
    ID serial primary key,
    CreateTime text null,
    EcShopSupplierID text null,
    EcShopSupplierName text null,
    EcShopSupplierNo text null,
    ErpBtypeID text null,
    ErpBtypeName text null,
    ErpBtypeNo text null,
    shopID integer null,
    YfTotal numeric(18,4) null,
    YsTotal numeric(18,4) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinUploadBill(
    ID serial primary key,
    BillCreateTime timestamp null,
    BillDetail text null,
    BillType integer null,
    City text null,
    CreateTime timestamp null,
    DetailAddress text null,
    DiscountTotal numeric(18,4) null,
    District text null,
    ErpOrderId text null,
    IsSync integer null,
    Message text null,
    OrderNo text null,
    Province text null,
    ReqParam text null,
    Result text null,
    SaleTotal numeric(18,4) null,
    ShopId integer null,
    SyncCount integer null,
    Tel text null,
    ThirdOrderNo text null,
    UpdateTime timestamp null,
    UserCode text null,
    UserName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinVipCardRelations(
    ID serial primary key,
    EcShopCustomerId text null,
    EcShopCustomerName text null,
    EcShopDiscountRate text null,
    EcShopLevelName text null,
    EcShopLevelNo text null,
    EcShopRemark text null,
    EcShopVipCardNo text null,
    ErpVipCardId text null,
    ErpVipCardNo text null,
    RaldalinCreateTime timestamp null,
    RaldalinUpdateTime timestamp null,
    ShopId integer null,
    SyncCount integer null,
    SyncMsg text null,
    SyncState integer null
);
GO
