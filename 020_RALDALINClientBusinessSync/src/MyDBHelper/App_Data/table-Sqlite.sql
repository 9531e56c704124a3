CREATE TABLE IF NOT EXISTS RaldalinAtypeRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateDate datetime null,
    EcShopAId varchar(4000) null,
    EcshopAName varchar(4000) null,
    EcShopANo varchar(4000) null,
    ErpAID varchar(4000) null,
    ErpAName varchar(4000) null,
    ErpANo varchar(4000) null,
    shopId integer null,
    UpdateTime datetime null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinCustomerFail(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime datetime null,
    ErpBtypeID varchar(4000) null,
    message varchar(4000) null,
    ShopID integer null,
    state integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinCustomerRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime varchar(4000) null,
    EcShopStoreID integer null,
    EcShopStoreName varchar(4000) null,
    EcShopStoreNo varchar(4000) null,
    ErpBtypeID varchar(4000) null,
    ErpBtypeName varchar(4000) null,
    ErpBtypeNo varchar(4000) null,
    IsEcDelete integer null,
    shopID integer null,
    YfTotal varchar(4000) null,
    YsTotal varchar(4000) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinEmployeeFail(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime datetime null,
    ErpEtypeID varchar(4000) null,
    message varchar(4000) null,
    ShopID integer null,
    state integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinEmployeeRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime varchar(4000) null,
    EcShopEmployeeID varchar(4000) null,
    EcShopEmployeeName varchar(4000) null,
    EcShopEmployeeNo varchar(4000) null,
    ErpEtypeID integer null,
    ErpEtypeName varchar(4000) null,
    ErpEtypeNo varchar(4000) null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinEmployeeSalesManRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime varchar(4000) null,
    EcShopSalesManID varchar(4000) null,
    EcShopSalesManName varchar(4000) null,
    EcShopSalesManNo varchar(4000) null,
    ErpEtypeID integer null,
    ErpEtypeName varchar(4000) null,
    ErpEtypeNo varchar(4000) null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinPriceRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime datetime null,
    EcshopPriceID integer null,
    EcshopPriceName varchar(4000) null,
    ErpPriceCode varchar(4000) null,
    ErpPriceID integer null,
    ErpPriceNewName varchar(4000) null,
    ErpPriceOldName varchar(4000) null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinMultiCustomerRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime varchar(4000) null,
    dbInfoId integer null,
    dbName varchar(4000) null,
    EcShopStoreID varchar(4000) null,
    EcShopStoreName varchar(4000) null,
    EcShopStoreNo varchar(4000) null,
    ErpBtypeID varchar(4000) null,
    ErpBtypeName varchar(4000) null,
    ErpBtypeNo varchar(4000) null,
    RelationId integer null,
    shopID integer null,
    updateTime varchar(4000) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinMultiProductRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime varchar(4000) null,
    dbInfoId integer null,
    dbName varchar(4000) null,
    EcShopProductID varchar(4000) null,
    EcShopSkuID varchar(4000) null,
    EcShopSkuName varchar(4000) null,
    EcShopSkuNo varchar(4000) null,
    EcShopSpecification varchar(4000) null,
    ErpProductID varchar(4000) null,
    ErpProductName varchar(4000) null,
    ErpProductNo varchar(4000) null,
    OwnerID integer null,
    OwnerName varchar(4000) null,
    OwnerNo varchar(4000) null,
    RelationId integer null,
    shopID integer null,
    UpdateTime varchar(4000) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinPriceTrace(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime bigint null,
    DisCount numeric(18,4) null,
    ErpBtypeId varchar(4000) null,
    ErpBtypeName varchar(4000) null,
    ErpProductID varchar(4000) null,
    ErpProductName varchar(4000) null,
    ErpUnit varchar(4000) null,
    ErpUnitid integer null,
    Price numeric(18,4) null,
    ProductID integer null,
    ShopID integer null,
    SkuId integer null,
    storeId integer null,
    storeName varchar(4000) null,
    StypeId varchar(4000) null,
    SyncQty integer null,
    UpdateTime bigint null
);
GO

CREATE TABLE IF NOT EXISTS raldalinProductBasePrice(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CostPrice numeric(18,4) null,
    EcShopSkuID varchar(4000) null,
    ErpProductID varchar(4000) null,
    MktPrice numeric(18,4) null,
    Price numeric(18,4) null,
    PriceUpdateTime datetime null,
    remark varchar(4000) null,
    shopID integer null,
    state integer null,
    unit varchar(4000) null,
    unitId varchar(4000) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinProductFail(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime varchar(4000) null,
    ErpProductID varchar(4000) null,
    message varchar(4000) null,
    ShopID integer null,
    state varchar(4000) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinProductRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ApprovalNumber varchar(4000) null,
    barCode varchar(4000) null,
    bigUnit1 varchar(4000) null,
    bigUnit2 varchar(4000) null,
    bigUnit3 varchar(4000) null,
    CostPrice numeric(18,4) null,
    CreateTime varchar(4000) null,
    EcShopProductID varchar(4000) null,
    EcShopSkuID varchar(4000) null,
    EcShopSkuName varchar(4000) null,
    EcShopSkuNo varchar(4000) null,
    EcShopSpecification varchar(4000) null,
    ErpColorIds varchar(4000) null,
    ErpKWIds varchar(4000) null,
    ErpProductID varchar(4000) null,
    ErpProductName varchar(4000) null,
    ErpProductNo varchar(4000) null,
    ErpSizeIds varchar(4000) null,
    ExpireMonth integer null,
    Factory varchar(4000) null,
    GeneralName varchar(4000) null,
    GSPAttr varchar(4000) null,
    IsEcDelete integer null,
    IsSpec integer null,
    MedType varchar(4000) null,
    message varchar(4000) null,
    MktPrice numeric(18,4) null,
    OwnerID integer null,
    OwnerName varchar(4000) null,
    OwnerNo varchar(4000) null,
    PackSpec varchar(4000) null,
    Price numeric(18,4) null,
    ProductUpdateTime bigint null,
    shopID integer null,
    SpecJson varchar(4000) null,
    state varchar(4000) null,
    unit varchar(4000) null,
    UnitRate1 numeric(18,4) null,
    UnitRate2 numeric(18,4) null,
    UnitRate3 numeric(18,4) null,
    UpdateTime varchar(4000) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinStock(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime datetime null,
    EcShopSkuID varchar(4000) null,
    ErpColorId varchar(4000) null,
    ErpCostPrice varchar(4000) null,
    ErpKWId varchar(4000) null,
    ErpProductID varchar(4000) null,
    ErpSizeId varchar(4000) null,
    ErpStorageID integer null,
    msg varchar(4000) null,
    Qty numeric(18,4) null,
    RaldalinUpdateTime datetime null,
    ShopID integer null,
    state integer null,
    UpdateTime datetime null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinStorageFail(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime datetime null,
    ErpStorageID varchar(4000) null,
    message varchar(4000) null,
    ShopID integer null,
    state integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinStorageRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime varchar(4000) null,
    EcShopStorageID varchar(4000) null,
    EcShopStorageName varchar(4000) null,
    EcShopStorageNo varchar(4000) null,
    ErpStorageID integer null,
    ErpStorageName varchar(4000) null,
    ErpStorageNo varchar(4000) null,
    IsEcDelete integer null,
    shopID integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinSupplierFail(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime datetime null,
    ErpBtypeID varchar(4000) null,
    message varchar(4000) null,
    ShopID integer null,
    state integer null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinSupplierRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CreateTime varchar(4000) null,
    EcShopSupplierID varchar(4000) null,
    EcShopSupplierName varchar(4000) null,
    EcShopSupplierNo varchar(4000) null,
    ErpBtypeID varchar(4000) null,
    ErpBtypeName varchar(4000) null,
    ErpBtypeNo varchar(4000) null,
    shopID integer null,
    YfTotal varchar(4000) null,
    YsTotal varchar(4000) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinVipCardRelations(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EcShopCustomerId varchar(4000) null,
    EcShopCustomerName varchar(4000) null,
    EcShopDiscountRate varchar(4000) null,
    EcShopLevelName varchar(4000) null,
    EcShopLevelNo varchar(4000) null,
    EcShopRemark varchar(4000) null,
    EcShopVipCardNo varchar(4000) null,
    ErpVipCardId varchar(4000) null,
    ErpVipCardNo varchar(4000) null,
    RaldalinCreateTime datetime null,
    RaldalinUpdateTime datetime null,
    ShopId integer null,
    SyncCount integer null,
    SyncMsg varchar(4000) null,
    SyncState integer null
);
GO
