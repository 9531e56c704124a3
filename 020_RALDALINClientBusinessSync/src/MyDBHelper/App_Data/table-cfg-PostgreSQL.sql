CREATE TABLE IF NOT EXISTS RaldalinConfig(
    ID serial primary key,
    AccessToken text null,
    appKey text null,
    appSecret text null,
    Authority text null,
    ecshopType integer null,
    ErpCode text null,
    ErpName text null,
    extCfg text null,
    shopID integer null,
    shopName text null,
    shopUrl text null,
    userID integer null,
    userName text null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtConfig(
    ID serial primary key,
    KeyDesc text null,
    KeyValue text null,
    KeyWord text null,
    ShopId integer null
);
GO
