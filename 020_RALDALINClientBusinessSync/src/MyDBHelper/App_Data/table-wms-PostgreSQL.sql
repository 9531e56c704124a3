CREATE TABLE IF NOT EXISTS RaldalinWmsBillCode(
    ID serial primary key,
    CreateTime timestamp null,
    EcOrderNo text null,
    ErpBillType text null,
    ErpOrderNo text null,
    IsSync integer null,
    Message text null,
    ShopId integer null,
    SignUrl text null,
    SourceShopId integer null,
    SyncCount integer null,
    SyncType integer null,
    TMSBillCode text null,
    TMSName text null,
    UpdateTime timestamp null,
    WmsBillCode text null,
    WmsStatus text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinUpInOrder(
    ID serial primary key,
    BillCreateTime timestamp null,
    BillUpdateTime timestamp null,
    CallBackErpNewOrderNo text null,
    CallBackOrderNo text null,
    CancelCount integer null,
    CreateTime timestamp null,
    DataVersion text null,
    ErpBillOriginalInfo text null,
    ErpOrderId text null,
    ErpOrderNo text null,
    ErpOrderState text null,
    ErpOrderType integer null,
    ErpOrderTypeName text null,
    ErpUserCode text null,
    ErpUserName text null,
    IsSync integer null,
    Message text null,
    OriginalInfo text null,
    ReqParam text null,
    Response text null,
    ShopId integer null,
    ShopOrderNo text null,
    SyncCount integer null,
    ThirdOrderNo text null,
    UpdateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinUpOutOrder(
    ID serial primary key,
    BillCreateTime timestamp null,
    BillUpdateTime timestamp null,
    CallBackErpNewOrderNo text null,
    CallBackOrderNo text null,
    CancelCount integer null,
    CreateTime timestamp null,
    DataVersion text null,
    ErpBillOriginalInfo text null,
    ErpOrderId text null,
    ErpOrderNo text null,
    ErpOrderState text null,
    ErpOrderType integer null,
    ErpOrderTypeName text null,
    ErpUserCode text null,
    ErpUserName text null,
    IsSync integer null,
    Message text null,
    OriginalInfo text null,
    ReqParam text null,
    Response text null,
    ShopId integer null,
    ShopOrderNo text null,
    SyncCount integer null,
    ThirdOrderNo text null,
    UpdateTime timestamp null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinUpOrderItem(
    ID serial primary key,
    AddTime timestamp null,
    AtypeId text null,
    BackQty numeric(18,4) null,
    BatchNumber text null,
    CargoId text null,
    ErpColorId text null,
    ErpDetailId text null,
    ErpOrderId text null,
    ErpOrderNo text null,
    ErpOrderType text null,
    ErpSizeId text null,
    KtypeId text null,
    ManufactureDate text null,
    OriginalInfo text null,
    ProductType text null,
    PtypeId text null,
    Qty numeric(18,4) null,
    SaleQty numeric(18,4) null,
    SaleUnit text null,
    SerialNo text null,
    ShopId integer null,
    Unit text null,
    UnitRate numeric(18,4) null,
    UpdateTime timestamp null,
    ValidityDate text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinUpOrderBillConfig(
    ID serial primary key,
    BeginTime text null,
    "condition" text null,
    CreateTime timestamp null,
    OrderCode text null,
    OrderName text null,
    OrderStatus text null,
    OrderType integer null,
    OrderUsing integer null,
    shopID integer null
);
GO
