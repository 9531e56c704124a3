CREATE TABLE IF NOT EXISTS RaldalinConfig(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    AccessToken varchar(4000) null,
    appKey varchar(4000) null,
    appSecret varchar(4000) null,
    Authority varchar(4000) null,
    ecshopType integer null,
    ErpCode varchar(4000) null,
    ErpName varchar(4000) null,
    extCfg varchar(4000) null,
    shopID integer null,
    shopName varchar(4000) null,
    shopUrl varchar(4000) null,
    userID integer null,
    userName varchar(4000) null
);
GO

CREATE TABLE IF NOT EXISTS RaldalinExtConfig(
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    KEYDESC varchar(4000) null,
    KEYVALUE varchar(4000) null,
    KEYWORD varchar(4000) null,
    SHOPID integer null
);
GO
