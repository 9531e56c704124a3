/*
 * Reads and writes per-shop sync settings in two Oracle tables: RaldalinConfig holds a shop's
 * connection and sync settings, and RaldalinExtConfig holds keyword/value rows for each shop. Each
 * method takes an IDataBase from the caller. It adds named parameters with AddInParam just before
 * the statement that names them, then runs the query or command through GetString, GetInt32,
 * GetDataTable or ExecSQL. The SQL uses Oracle bind syntax (:name) and ROWNUM to limit rows.
 * addConfig and SaveExtConfig first look for an existing row and then choose UPDATE or INSERT, and
 * only SaveExtConfig wraps this in a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Oracle
{
    /// <summary>
    /// Oracle implementation of the InterFace.RaldalinDal base. It has no fields, so all state
    /// lives in the database handle each caller passes in. SaveExtConfig is the only method that
    /// begins and ends a transaction on that handle.
    /// </summary>
    public class RaldalinDal : InterFace.RaldalinDal
    {
        /// <summary>
        /// Returns the keyvalue for a shop and keyword as a string, or an empty string when the
        /// table is absent. With ROWNUM=1 and no ORDER BY, if several rows share the shop and
        /// keyword, Oracle returns whichever row it reads first.
        /// </summary>
        public override string TryGetRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            string strSql = "select keyvalue from RaldalinExtConfig where shopId=:shopId and keyword=:KeyWord and  ROWNUM=1";
            // This checks that RaldalinExtConfig exists in the current user's schema, so an
            // installation without the table gets an empty string instead of an Oracle error. The
            // check returns one row with 1 when the table exists and nothing otherwise.
            string check = "SELECT 1  FROM USER_ALL_TABLES  WHERE TABLE_NAME = 'RALDALINEXTCONFIG' and  ROWNUM=1";
            if (String.IsNullOrEmpty(db.GetString(check)))
            {
                return "";
            }
            // The parameters are added only after the table check. The check therefore runs with
            // no binds, and these two binds go with the keyvalue query.
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            return db.GetString(strSql);
        }

        /// <summary>
        /// Loads a shop's RaldalinConfig row and maps its columns onto the entity through
        /// ColumnToOjbect. Only db is checked for null. shopID is bound as given, as a string.
        /// </summary>
        public override RaldalinConfig GetRaldalinConfig(IDataBase db, string shopID)
        {
            if (db == null) throw new ArgumentNullException("db");
            db.AddInParam("shopID", shopID);

            string strSql = "select * from RaldalinConfig where shopID=:shopID";

            return db.GetDataTable(strSql).ToEntity<RaldalinConfig>(ColumnToOjbect);
        }


        /// <summary>
        /// Returns every RaldalinExtConfig row of a shop as a list. When nothing comes back it
        /// returns null rather than an empty list, so callers need a null check before iterating.
        /// </summary>
        public override List<RaldalinExtConfig> GetRaldalinExtConfigList(IDataBase db, int shopId)
        {
            string strSql = "SELECT * from RaldalinExtConfig WHERE ShopId=:shopId";
            db.AddInParam("shopId", shopId);
            DataTable dt = db.GetDataTable(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinExtConfig>();
            }
            return null;
        }

        /// <summary>
        /// Inserts or updates one keyword row for model.ShopId inside its own transaction and
        /// returns ExecSQL's result. A null model, or a null or empty KeyWord, returns false before
        /// the database is touched. Any exception inside the try rolls back and returns false
        /// instead of propagating.
        /// </summary>
        public override bool SaveExtConfig(IDataBase db, RaldalinExtConfig model)
        {
            if (model == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(model.KeyWord))
            {
                return false;
            }
            // A null KeyValue is stored as an empty string, so both the INSERT and the UPDATE bind
            // a non-null value for it.
            model.KeyValue = model.KeyValue == null ? "" : model.KeyValue;
            try
            {
                db.BeginTransaction();
                string strSql = string.Empty;
                string condtionSql = " SELECT * FROM RaldalinExtConfig WHERE ShopId=:shopId AND keyWord=:keyWord ";
                db.AddInParam("shopId", model.ShopId);
                db.AddInParam("keyWord", model.KeyWord);
                // The lookup runs after BeginTransaction, so the existence check and the write
                // that follows belong to the same transaction.
                DataTable countDt = db.GetDataTable(condtionSql);
                if (countDt.Rows.Count == 0)
                {
                    //插入
                    model.GetType().GetProperties().ToList().ForEach(x =>
                    {
                        // Each property except ext1 and Id is bound under its own property name.
                        // The INSERT placeholders (:KeyWord, :KeyValue, :KeyDesc, :ShopId)
                        // therefore depend on the model having properties with exactly those
                        // names. Id is skipped because the INSERT supplies no Id column.
                        if (x.Name != "ext1" && x.Name != "Id")
                        {
                            db.AddInParam(x.Name, x.GetValue(model, null));
                        }
                    });
                    strSql = " INSERT INTO RaldalinExtConfig(KEYWORD, KEYVALUE, KEYDESC, SHOPID) VALUES(:KeyWord,:KeyValue,:KeyDesc,:ShopId)";
                }
                else
                {
                    // The first column of the SELECT * row is taken as the Id, so this relies on
                    // Id being the first column of RaldalinExtConfig. The UPDATE below matches on
                    // that Id together with the shop.
                    model.Id = countDt.Rows[0][0].ToInt32IfNull();
                    // Here Id is bound too, taken from the existing row, because the UPDATE's
                    // WHERE clause uses :Id. Example: shop 5 with keyword X stored at Id 12 leads
                    // to an UPDATE of row 12 with the model's current values.
                    model.GetType().GetProperties().ToList().ForEach(x =>
                    {
                        if (x.Name != "ext1")
                        {
                            db.AddInParam(x.Name, x.GetValue(model, null));
                        }
                    });
                    //更新
                    strSql = " UPDATE RaldalinExtConfig SET KeyWord=:KeyWord,KeyValue=:KeyValue,KeyDesc=:KeyDesc,ShopId=:ShopId WHERE ShopId=:shopId AND id=:Id";
                }
                bool result = db.ExecSQL(strSql);
                // The commit runs once ExecSQL returns without throwing, so a false result is
                // committed and then returned as false.
                db.CommitTransaction();
                return result;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }


        }

        /// <summary>
        /// Writes a shop's full settings, matched by shopID. These are the five rec columns, every
        /// sync flag, InitProduct, InitStock, IsUpgrade, Authority, the three price types,
        /// orderState and extCfg. Connection fields such as appKey, appSecret and AccessToken are
        /// written by addConfig instead. A null raldalinConfig throws as soon as its first property
        /// is read.
        /// </summary>
        public override bool UpdateConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            string strSql = @"UPDATE RaldalinConfig  set Erec = :Erec,Brec = :Brec,Krec = :Krec,Drec = :Drec,Srec = :Srec,
                              isSyncOrder=:isSyncOrder,isSyncOrderCallBack=:isSyncOrderCallBack,isSyncStock=:isSyncStock,extCfg=:extCfg,
                              isSyncProduct=:isSyncProduct,InitProduct=:InitProduct,InitStock=:InitStock,isSyncStorage=:isSyncStorage,
                              isSyncCustomer=:isSyncCustomer,IsUpgrade=:IsUpgrade,Authority=:Authority,isSyncUpdateProduct=:isSyncUpdateProduct,
                              isSyncDeleteProduct=:isSyncDeleteProduct,isSyncProductStatus=:isSyncProductStatus,isSyncUpdateStorage=:isSyncUpdateStorage,isSyncDeleteStorage=:isSyncDeleteStorage,
                              isSyncUpdateCustomer=:isSyncUpdateCustomer,isSyncDeleteCustomer=:isSyncDeleteCustomer,isSyncWaveOrder=:isSyncWaveOrder,isSyncBuy=:isSyncBuy,
                              isSyncSupplier=:isSyncSupplier,isSyncUpdateSupplier=:isSyncUpdateSupplier,isSyncDeleteSupplier=:isSyncDeleteSupplier,
                              isSyncEmployee=:isSyncEmployee,isSyncDeleteEmployee=:isSyncDeleteEmployee,isSyncUpdateEmployee=:isSyncUpdateEmployee,
                              PriceType=:PriceType,MktPriceType=:MktPriceType,CostPriceType=:CostPriceType,isSyncProductPrice=:isSyncProductPrice,
                              isSyncProductBasePrice=:isSyncProductBasePrice,orderState=:orderState
                           WHERE shopID = :shopID ";
            db.AddInParam("Erec", raldalinConfig.Erec);
            db.AddInParam("Brec", raldalinConfig.Brec);
            db.AddInParam("Krec", raldalinConfig.Krec);
            db.AddInParam("Drec", raldalinConfig.Drec);
            db.AddInParam("Srec", raldalinConfig.Srec);
            db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("shopID", raldalinConfig.shopID);
            // extCfg is stored as the value returned by GetJsonByObj, not as the object itself;
            // addConfig and updateSyncConfig store it the same way.
            db.AddInParam("extCfg", raldalinConfig.extCfg.GetJsonByObj());
            db.AddInParam("isSyncProduct", raldalinConfig.isSyncProduct);
            db.AddInParam("InitProduct", raldalinConfig.InitProduct);
            db.AddInParam("InitStock", raldalinConfig.InitStock);
            db.AddInParam("isSyncStorage", raldalinConfig.isSyncStorage);
            db.AddInParam("isSyncCustomer", raldalinConfig.isSyncCustomer);
            db.AddInParam("IsUpgrade", raldalinConfig.IsUpgrade);
            db.AddInParam("Authority", raldalinConfig.Authority);
            db.AddInParam("isSyncUpdateProduct", raldalinConfig.isSyncUpdateProduct);
            db.AddInParam("isSyncDeleteProduct", raldalinConfig.isSyncDeleteProduct);
            db.AddInParam("isSyncProductStatus", raldalinConfig.isSyncProductStatus);
            db.AddInParam("isSyncUpdateStorage", raldalinConfig.isSyncUpdateStorage);
            db.AddInParam("isSyncDeleteStorage", raldalinConfig.isSyncDeleteStorage);
            db.AddInParam("isSyncUpdateCustomer", raldalinConfig.isSyncUpdateCustomer);
            db.AddInParam("isSyncDeleteCustomer", raldalinConfig.isSyncDeleteCustomer);
            db.AddInParam("isSyncWaveOrder", raldalinConfig.isSyncWaveOrder);

            db.AddInParam("PriceType", raldalinConfig.PriceType);
            db.AddInParam("MktPriceType", raldalinConfig.MktPriceType);
            db.AddInParam("CostPriceType", raldalinConfig.CostPriceType);

            db.AddInParam("isSyncBuy", raldalinConfig.isSyncBuy);
            db.AddInParam("isSyncSupplier", raldalinConfig.isSyncSupplier);
            db.AddInParam("isSyncDeleteSupplier", raldalinConfig.isSyncDeleteSupplier);
            db.AddInParam("isSyncUpdateSupplier", raldalinConfig.isSyncUpdateSupplier);
            db.AddInParam("isSyncDeleteEmployee", raldalinConfig.isSyncDeleteEmployee);
            db.AddInParam("isSyncUpdateEmployee", raldalinConfig.isSyncUpdateEmployee);
            db.AddInParam("isSyncEmployee", raldalinConfig.isSyncEmployee);
            db.AddInParam("isSyncProductPrice", raldalinConfig.isSyncProductPrice);
            db.AddInParam("isSyncProductBasePrice", raldalinConfig.isSyncProductBasePrice);

            db.AddInParam("orderState", raldalinConfig.orderState);


            // Returns ExecSQL's result; a shop with no row is not handled separately here.
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Upserts a shop's connection fields, using a count of rows for the shop to choose between
        /// UPDATE and INSERT. Example: existsCount 0 inserts a row with all thirteen bound columns,
        /// including extCfg. existsCount 1 or more updates every row with that shopID but leaves
        /// shopID and extCfg as they were, so extCfg is written only by the insert branch.
        /// </summary>
        public override bool addConfig(IDataBase db, RaldalinConfig model)
        {
            // This single bind goes with the count query, which runs at once, before the binds for
            // the write are added.
            db.AddInParam("shopId", model.shopID);
            var existsCount = db.GetInt32("select count(0) from RaldalinConfig where shopId=:shopId");
            // These binds are shared by both branches, so they are added before the SQL text is
            // chosen.
            db.AddInParam("userID", model.userID);
            db.AddInParam("userName", model.userName);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("shopName", model.shopName);
            db.AddInParam("ecshopType", model.ecshopType);
            db.AddInParam("shopUrl", model.shopUrl);
            db.AddInParam("appKey", model.appKey);
            db.AddInParam("appSecret", model.appSecret);
            db.AddInParam("AccessToken", model.AccessToken);
            db.AddInParam("ErpCode", model.ErpCode);
            db.AddInParam("ErpName", model.ErpName);
            db.AddInParam("extCfg", model.extCfg.GetJsonByObj());
            db.AddInParam("Authority", model.Authority);
            string strSql;
            if (existsCount > 0)
            {
                strSql = @"update RaldalinConfig set 
                        userID=:userID,userName=:userName,shopName=:shopName,ecshopType=:ecshopType,shopUrl=:shopUrl,
                        appKey=:appKey,appSecret=:appSecret,AccessToken=:AccessToken,ErpCode=:ErpCode,ErpName=:ErpName,Authority=:Authority                     
                        where shopID=:shopID";
            }
            else
            {
                strSql = @"insert into RaldalinConfig (
                    userID,userName,shopID,shopName,ecshopType,shopUrl,appKey,appSecret,AccessToken,ErpCode,ErpName,extCfg,Authority
                    ) values(
                    :userID,:userName,:shopID,:shopName,:ecshopType,:shopUrl,:appKey,:appSecret,:AccessToken,:ErpCode,:ErpName,:extCfg,:Authority)";
            }
            return db.ExecSQL(strSql);
        }


        /// <summary>
        /// Writes only the sync flags and extCfg of a shop. The rec columns, InitProduct,
        /// InitStock, IsUpgrade, Authority, the price types and orderState stay unchanged, unlike
        /// in UpdateConfig, which writes all of them.
        /// </summary>
        public override bool updateSyncConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            string strSql = @"UPDATE RaldalinConfig  set
                              isSyncOrder=:isSyncOrder,
                              isSyncOrderCallBack=:isSyncOrderCallBack,isSyncStock=:isSyncStock,extCfg=:extCfg,
                              isSyncProduct=:isSyncProduct,isSyncStorage=:isSyncStorage,
                              isSyncCustomer=:isSyncCustomer,isSyncUpdateProduct=:isSyncUpdateProduct,
                              isSyncDeleteProduct=:isSyncDeleteProduct,isSyncProductStatus=:isSyncProductStatus,isSyncUpdateStorage=:isSyncUpdateStorage,isSyncDeleteStorage=:isSyncDeleteStorage,
                              isSyncUpdateCustomer=:isSyncUpdateCustomer,isSyncDeleteCustomer=:isSyncDeleteCustomer,isSyncWaveOrder=:isSyncWaveOrder,isSyncBuy=:isSyncBuy,
                              isSyncSupplier=:isSyncSupplier,isSyncUpdateSupplier=:isSyncUpdateSupplier,isSyncDeleteSupplier=:isSyncDeleteSupplier,
                              isSyncEmployee=:isSyncEmployee,isSyncDeleteEmployee=:isSyncDeleteEmployee,isSyncUpdateEmployee=:isSyncUpdateEmployee,
                              isSyncProductPrice=:isSyncProductPrice,
                              isSyncProductBasePrice=:isSyncProductBasePrice
                           WHERE shopID = :shopID ";
            db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("shopID", raldalinConfig.shopID);
            db.AddInParam("extCfg", raldalinConfig.extCfg.GetJsonByObj());
            db.AddInParam("isSyncProduct", raldalinConfig.isSyncProduct);
            db.AddInParam("isSyncStorage", raldalinConfig.isSyncStorage);
            db.AddInParam("isSyncCustomer", raldalinConfig.isSyncCustomer);
            db.AddInParam("isSyncUpdateProduct", raldalinConfig.isSyncUpdateProduct);
            db.AddInParam("isSyncDeleteProduct", raldalinConfig.isSyncDeleteProduct);
            db.AddInParam("isSyncProductStatus", raldalinConfig.isSyncProductStatus);
            db.AddInParam("isSyncUpdateStorage", raldalinConfig.isSyncUpdateStorage);
            db.AddInParam("isSyncDeleteStorage", raldalinConfig.isSyncDeleteStorage);
            db.AddInParam("isSyncUpdateCustomer", raldalinConfig.isSyncUpdateCustomer);
            db.AddInParam("isSyncDeleteCustomer", raldalinConfig.isSyncDeleteCustomer);
            db.AddInParam("isSyncWaveOrder", raldalinConfig.isSyncWaveOrder);

            db.AddInParam("isSyncBuy", raldalinConfig.isSyncBuy);
            db.AddInParam("isSyncSupplier", raldalinConfig.isSyncSupplier);
            db.AddInParam("isSyncDeleteSupplier", raldalinConfig.isSyncDeleteSupplier);
            db.AddInParam("isSyncUpdateSupplier", raldalinConfig.isSyncUpdateSupplier);
            db.AddInParam("isSyncDeleteEmployee", raldalinConfig.isSyncDeleteEmployee);
            db.AddInParam("isSyncUpdateEmployee", raldalinConfig.isSyncUpdateEmployee);
            db.AddInParam("isSyncEmployee", raldalinConfig.isSyncEmployee);
            db.AddInParam("isSyncProductPrice", raldalinConfig.isSyncProductPrice);
            db.AddInParam("isSyncProductBasePrice", raldalinConfig.isSyncProductBasePrice);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Returns a shop's row for one keyword as an entity, or null when no row matches. Unlike
        /// TryGetRaldalinExtConfigValue, it does not first check that the table exists.
        /// </summary>
        public override RaldalinExtConfig GetRaldalinExtConfig(IDataBase db, int shopId, string key)
        {
            string strSql = "SELECT * from RaldalinExtConfig WHERE ShopId=:shopId and KeyWord=:KeyWord";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            DataTable dt = db.GetDataTable(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntity<RaldalinExtConfig>();
            }
            return null;
        }

        /// <summary>
        /// Changes only the Authority column for the shop and returns ExecSQL's result. The int
        /// shop id is bound under the name shopID, matching the placeholder.
        /// </summary>
        public override bool UpdateConfigAuthority(IDataBase db, int shopId, string authority)
        {
            string strSql = @"update RaldalinConfig set Authority=:Authority 
                        where shopID=:shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("Authority", authority);
            return db.ExecSQL(strSql);
        }
    }
}
