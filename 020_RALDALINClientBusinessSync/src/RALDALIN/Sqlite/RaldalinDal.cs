/*
 * Reads and writes a shop's connection settings in the RaldalinConfig table and its keyword/value
 * options in RaldalinExtConfig, all through an IDataBase handed in by the caller. Each method
 * first stages its named parameters on db with AddInParam and then runs one query or statement
 * that uses them, so the parameters must be bound before the call that runs the SQL. addConfig and
 * SaveExtConfig both look for an existing row first and then choose between INSERT and UPDATE.
 * SaveExtConfig is the only method that opens, commits and rolls back its own transaction; the
 * others run in whatever state db is already in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Reflection.Emit;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Log;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Sqlite
{
    /// <summary>
    /// SQLite data access for the shop link settings in RaldalinConfig and the per-shop key/value
    /// options in RaldalinExtConfig. Each method binds its parameters through db.AddInParam by name,
    /// so every name must match a placeholder in that method's SQL.
    /// </summary>
    public class RaldalinDal : global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinDal
    {
        /// <summary>
        /// Returns one option value for a shop and keyword. It first asks sqlite_master whether the
        /// RaldalinExtConfig table exists and returns "" if it does not, so a database without that
        /// table gets an empty value instead of a failing query.
        /// </summary>
        public override string TryGetRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            var sql = "select keyvalue from RaldalinExtConfig  where shopid=@shopId and keyword=@KeyWord limit 1";
            // COLLATE NOCASE makes the name test ignore case, so a table created as
            // raldalinextconfig still passes the check.
            var sqlCheck = "SELECT name FROM sqlite_master WHERE type='table' AND name COLLATE NOCASE ='RaldalinExtConfig' limit 1";
            if (string.IsNullOrEmpty(db.GetString(sqlCheck)))
            {
                return "";
            }
            // The shop and keyword are bound only after the existence check has run, just before
            // the SELECT that needs them.
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            return db.GetString(sql);
        }

        /// <summary>
        /// Loads the settings row for one shop. Unlike the other methods, it takes the shop id as a
        /// string and rejects a null db with ArgumentNullException. The DataTable is turned into a
        /// single RaldalinConfig by ToEntity, using the inherited ColumnToOjbect mapping.
        /// </summary>
        public override global::RALDALIN.Client.Model.RaldalinConfig GetRaldalinConfig(IDataBase @db, string shopID)
        {
            if (db == null) { throw new ArgumentNullException("db"); }           
            db.AddInParam("shopID", shopID);
            var sql = "select * from RaldalinConfig where shopID=@shopID";
            return db.GetDataTable(sql).ToEntity<RaldalinConfig>(ColumnToOjbect);
        }

        /// <summary>
        /// Returns all options stored for a shop.
        /// </summary>
        public override List<RaldalinExtConfig> GetRaldalinExtConfigList(IDataBase db, int shopId)
        {
            var sql = @"SELECT * from RaldalinExtConfig WHERE ShopId=@shopId";
            db.AddInParam("shopId", shopId);
            DataTable table = db.GetDataTable(sql);
            // When GetDataTable returns null or no rows, the method returns null rather than an
            // empty list, so callers must check for null before they loop.
            if (table != null&&table.Rows.Count>0)
            {
               return table.ToEntitiyList<RaldalinExtConfig>();
            }
            return null;
        }



        /// <summary>
        /// Creates or updates the one option identified by ShopId and KeyWord. A null model or an
        /// empty KeyWord returns false before db is used at all. The lookup and the write run in
        /// one transaction, and any exception rolls it back and returns false.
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

            // A null KeyValue is stored as "", so a value saved through this method is never null.
            model.KeyValue = model.KeyValue == null ? "" : model.KeyValue;

            try
            {
                db.BeginTransaction();
                string sql = " SELECT * FROM RaldalinExtConfig WHERE ShopId=@shopId AND keyWord=@keyWord ";
                db.AddInParam("shopId", model.ShopId);
                db.AddInParam("keyWord", model.KeyWord);

                DataTable dt = db.GetDataTable(sql);
                string sqlExec = "";
                // If no row exists for this shop and keyword, a new one is inserted. Otherwise the
                // first matching row is updated.
                if (dt.Rows.Count == 0)
                {
                    // Binds every public property of the model by its own name. Id is skipped
                    // because the table assigns it on insert. A property added to RaldalinExtConfig
                    // becomes an extra, unused parameter here, while renaming one breaks the
                    // matching @ placeholder.
                    model.GetType().GetProperties().ToList().ForEach(x => {
                        // Properties named ext1 are also left out, along with Id.
                        if (x.Name != "ext1" && x.Name != "Id")
                        {
                            db.AddInParam(x.Name, x.GetValue(model, null));
                        }
                    });
                    sqlExec = @" INSERT INTO RaldalinExtConfig(KEYWORD, KEYVALUE, KEYDESC, SHOPID) VALUES(@KeyWord,@KeyValue,@KeyDesc,@ShopId)";
                }
                else
                {
                    // The first column of the first matching row is taken as the row id, which
                    // relies on Id being the first column of RaldalinExtConfig. ToInt32IfNull
                    // turns a null there into 0. If several rows share the same shop and keyword,
                    // only this first one is updated.
                    model.Id = dt.Rows[0][0].ToInt32IfNull(0);
                    // Unlike the insert branch, Id is bound here because the UPDATE's WHERE clause
                    // needs @Id to pick the row.
                    model.GetType().GetProperties().ToList().ForEach(x =>
                    {
                        if (x.Name != "ext1")
                        {
                            db.AddInParam(x.Name, x.GetValue(model, null));
                        }
                    });
                    sqlExec = @" UPDATE RaldalinExtConfig SET KeyWord=@KeyWord,KeyValue=@KeyValue,KeyDesc=@KeyDesc,ShopId=@ShopId WHERE ShopId=@ShopId AND id=@Id";
                    
                }
                // The commit runs whenever ExecSQL does not throw, so a false result from it is
                // still committed and then returned.
                bool bl = db.ExecSQL(sqlExec);
                db.CommitTransaction();
                return bl;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Overwrites the import-related settings of the shop's row: the record fields Erec to
        /// Srec, every isSync switch, the Init flags, IsUpgrade, Authority, the three price types,
        /// orderState and extCfg. The identity and credential columns written by addConfig are left
        /// unchanged.
        /// </summary>
        public override bool UpdateConfig(IDataBase @db, RaldalinConfig raldalinConfig)
        {
            var sql = @"UPDATE RaldalinConfig  set Erec = @Erec,Brec = @Brec,Krec = @Krec,Drec = @Drec,Srec = @Srec,
                              isSyncOrder= @isSyncOrder,isSyncOrderCallBack= @isSyncOrderCallBack,isSyncStock= @isSyncStock,extCfg= @extCfg,
                              isSyncProduct= @isSyncProduct,InitProduct= @InitProduct,InitStock= @InitStock,isSyncStorage= @isSyncStorage,
                              isSyncCustomer= @isSyncCustomer,IsUpgrade= @IsUpgrade,Authority= @Authority,isSyncUpdateProduct= @isSyncUpdateProduct,
                              isSyncDeleteProduct= @isSyncDeleteProduct,isSyncProductStatus= @isSyncProductStatus,isSyncUpdateStorage= @isSyncUpdateStorage,isSyncDeleteStorage= @isSyncDeleteStorage,
                              isSyncUpdateCustomer= @isSyncUpdateCustomer,isSyncDeleteCustomer= @isSyncDeleteCustomer,isSyncWaveOrder= @isSyncWaveOrder,isSyncBuy= @isSyncBuy,
                              isSyncSupplier= @isSyncSupplier,isSyncUpdateSupplier= @isSyncUpdateSupplier,isSyncDeleteSupplier= @isSyncDeleteSupplier,
                              isSyncEmployee= @isSyncEmployee,isSyncDeleteEmployee= @isSyncDeleteEmployee,isSyncUpdateEmployee= @isSyncUpdateEmployee,
                              PriceType= @PriceType,MktPriceType= @MktPriceType,CostPriceType= @CostPriceType,isSyncProductPrice= @isSyncProductPrice,
                              isSyncProductBasePrice= @isSyncProductBasePrice,orderState= @orderState
                           WHERE shopID = @shopID ";

            @db.AddInParam("Erec", raldalinConfig.Erec);
            @db.AddInParam("Brec", raldalinConfig.Brec);
            @db.AddInParam("Krec", raldalinConfig.Krec);
            @db.AddInParam("Drec", raldalinConfig.Drec);
            @db.AddInParam("Srec", raldalinConfig.Srec);
            @db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            @db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            @db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            // shopID is used only in the WHERE clause to find the row; its own value is not
            // changed.
            @db.AddInParam("shopID", raldalinConfig.shopID);
            // extCfg is not bound as an object. It is bound as the string that GetJsonByObj
            // produces, which is the form addConfig and updateSyncConfig also store.
            @db.AddInParam("extCfg", raldalinConfig.extCfg.GetJsonByObj());
            @db.AddInParam("isSyncProduct", raldalinConfig.isSyncProduct);
            @db.AddInParam("InitProduct", raldalinConfig.InitProduct);
            @db.AddInParam("InitStock", raldalinConfig.InitStock);
            @db.AddInParam("isSyncStorage", raldalinConfig.isSyncStorage);
            @db.AddInParam("isSyncCustomer", raldalinConfig.isSyncCustomer);
            @db.AddInParam("IsUpgrade", raldalinConfig.IsUpgrade);
            @db.AddInParam("Authority", raldalinConfig.Authority);
            @db.AddInParam("isSyncUpdateProduct", raldalinConfig.isSyncUpdateProduct);
            @db.AddInParam("isSyncDeleteProduct", raldalinConfig.isSyncDeleteProduct);
            @db.AddInParam("isSyncProductStatus", raldalinConfig.isSyncProductStatus);
            @db.AddInParam("isSyncUpdateStorage", raldalinConfig.isSyncUpdateStorage);
            @db.AddInParam("isSyncDeleteStorage", raldalinConfig.isSyncDeleteStorage);
            @db.AddInParam("isSyncUpdateCustomer", raldalinConfig.isSyncUpdateCustomer);
            @db.AddInParam("isSyncDeleteCustomer", raldalinConfig.isSyncDeleteCustomer);
            @db.AddInParam("isSyncWaveOrder", raldalinConfig.isSyncWaveOrder);
            @db.AddInParam("PriceType", raldalinConfig.PriceType);
            @db.AddInParam("MktPriceType", raldalinConfig.MktPriceType);
            @db.AddInParam("CostPriceType", raldalinConfig.CostPriceType);
            @db.AddInParam("isSyncBuy", raldalinConfig.isSyncBuy);
            @db.AddInParam("isSyncSupplier", raldalinConfig.isSyncSupplier);
            @db.AddInParam("isSyncDeleteSupplier", raldalinConfig.isSyncDeleteSupplier);
            @db.AddInParam("isSyncUpdateSupplier", raldalinConfig.isSyncUpdateSupplier);
            @db.AddInParam("isSyncDeleteEmployee", raldalinConfig.isSyncDeleteEmployee);
            @db.AddInParam("isSyncUpdateEmployee", raldalinConfig.isSyncUpdateEmployee);
            @db.AddInParam("isSyncEmployee", raldalinConfig.isSyncEmployee);
            @db.AddInParam("isSyncProductPrice", raldalinConfig.isSyncProductPrice);
            @db.AddInParam("isSyncProductBasePrice", raldalinConfig.isSyncProductBasePrice);
            @db.AddInParam("orderState", raldalinConfig.orderState);
           return  @db.ExecSQL(sql);

        }
    
        /// <summary>
        /// Creates or updates the identity and credential row for model.shopID. It counts the
        /// existing rows for that shop and then picks UPDATE or INSERT.
        /// </summary>
        public override bool addConfig(IDataBase @db, RaldalinConfig model)
        {
            // shopID has to be bound before GetInt32, because the count query already uses
            // @shopID.
            @db.AddInParam("shopID", model.shopID);
            int count = db.GetInt32("select count(0) from RaldalinConfig where shopId=@shopID");
            @db.AddInParam("userID", model.userID);
            @db.AddInParam("userName", model.userName);
            @db.AddInParam("shopID", model.shopID);
            @db.AddInParam("shopName", model.shopName);
            @db.AddInParam("ecshopType", model.ecshopType);
            @db.AddInParam("shopUrl", model.shopUrl);
            @db.AddInParam("appKey", model.appKey);
            @db.AddInParam("appSecret", model.appSecret);
            @db.AddInParam("AccessToken", model.AccessToken);
            @db.AddInParam("ErpCode", model.ErpCode);
            @db.AddInParam("ErpName", model.ErpName);
            @db.AddInParam("extCfg", model.extCfg.GetJsonByObj());
            @db.AddInParam("Authority", model.Authority);
            
            string insertSql = "";

            // Example: a shop that already has a row gives count 1, which leads to an UPDATE of
            // eleven identity and credential columns, while extCfg keeps its stored value. A new
            // shop gives 0, which leads to an INSERT of all thirteen columns, including extCfg and
            // Authority.
            if (count > 0)
            {
                insertSql = @"update RaldalinConfig set 
                        userID= @userID,userName= @userName,shopName= @shopName,ecshopType= @ecshopType,shopUrl= @shopUrl,
                        appKey= @appKey,appSecret= @appSecret,AccessToken= @AccessToken,ErpCode= @ErpCode,ErpName= @ErpName,Authority= @Authority                     
                        where shopID= @shopID";
            }
            else
            {
                // The sync switches, price types and orderState are not listed in this INSERT, so
                // a new row gets the table's default values for them until UpdateConfig or
                // updateSyncConfig sets them.
                insertSql = @"insert into RaldalinConfig (
                    userID,userName,shopID,shopName,ecshopType,shopUrl,appKey,appSecret,AccessToken,ErpCode,ErpName,extCfg,Authority
                    ) values(
                    @userID,@userName,@shopID,@shopName,@ecshopType,@shopUrl,@appKey,@appSecret,@AccessToken,@ErpCode,@ErpName,@extCfg,@Authority)";
            }

            return db.ExecSQL(insertSql);
        }

        /// <summary>
        /// Writes only the isSync switches and extCfg for the shop. The record fields, Init flags,
        /// IsUpgrade, Authority, price types and orderState are left as they are, which makes this
        /// the narrower form of UpdateConfig. The square brackets around the table and column names
        /// are identifier quoting that SQLite accepts.
        /// </summary>
        public override bool updateSyncConfig(IDataBase @db, RaldalinConfig raldalinConfig)
        {
            var sql = @"UPDATE [RaldalinConfig]  set
                              isSyncOrder= @isSyncOrder,
                              isSyncOrderCallBack= @isSyncOrderCallBack,isSyncStock= @isSyncStock,extCfg= @extCfg,
                              isSyncProduct= @isSyncProduct,isSyncStorage= @isSyncStorage,
                              isSyncCustomer= @isSyncCustomer,isSyncUpdateProduct= @isSyncUpdateProduct,
                              isSyncDeleteProduct= @isSyncDeleteProduct,isSyncProductStatus= @isSyncProductStatus,isSyncUpdateStorage= @isSyncUpdateStorage,isSyncDeleteStorage= @isSyncDeleteStorage,
                              isSyncUpdateCustomer= @isSyncUpdateCustomer,isSyncDeleteCustomer= @isSyncDeleteCustomer,isSyncWaveOrder= @isSyncWaveOrder,isSyncBuy= @isSyncBuy,
                              isSyncSupplier= @isSyncSupplier,isSyncUpdateSupplier= @isSyncUpdateSupplier,isSyncDeleteSupplier= @isSyncDeleteSupplier,
                              isSyncEmployee= @isSyncEmployee,isSyncDeleteEmployee= @isSyncDeleteEmployee,isSyncUpdateEmployee= @isSyncUpdateEmployee,
                              isSyncProductPrice= @isSyncProductPrice,
                              isSyncProductBasePrice= @isSyncProductBasePrice
                           WHERE([shopID] = @shopID);";

            @db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            @db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            @db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            @db.AddInParam("shopID", raldalinConfig.shopID);
            @db.AddInParam("extCfg", raldalinConfig.extCfg.GetJsonByObj());
            @db.AddInParam("isSyncProduct", raldalinConfig.isSyncProduct);
            @db.AddInParam("isSyncStorage", raldalinConfig.isSyncStorage);
            @db.AddInParam("isSyncCustomer", raldalinConfig.isSyncCustomer);
            @db.AddInParam("isSyncUpdateProduct", raldalinConfig.isSyncUpdateProduct);
            @db.AddInParam("isSyncDeleteProduct", raldalinConfig.isSyncDeleteProduct);
            @db.AddInParam("isSyncProductStatus", raldalinConfig.isSyncProductStatus);
            @db.AddInParam("isSyncUpdateStorage", raldalinConfig.isSyncUpdateStorage);
            @db.AddInParam("isSyncDeleteStorage", raldalinConfig.isSyncDeleteStorage);
            @db.AddInParam("isSyncUpdateCustomer", raldalinConfig.isSyncUpdateCustomer);
            @db.AddInParam("isSyncDeleteCustomer", raldalinConfig.isSyncDeleteCustomer);
            @db.AddInParam("isSyncWaveOrder", raldalinConfig.isSyncWaveOrder);
            @db.AddInParam("isSyncBuy", raldalinConfig.isSyncBuy);
            @db.AddInParam("isSyncSupplier", raldalinConfig.isSyncSupplier);
            @db.AddInParam("isSyncDeleteSupplier", raldalinConfig.isSyncDeleteSupplier);
            @db.AddInParam("isSyncUpdateSupplier", raldalinConfig.isSyncUpdateSupplier);
            @db.AddInParam("isSyncDeleteEmployee", raldalinConfig.isSyncDeleteEmployee);
            @db.AddInParam("isSyncUpdateEmployee", raldalinConfig.isSyncUpdateEmployee);
            @db.AddInParam("isSyncEmployee", raldalinConfig.isSyncEmployee);
            @db.AddInParam("isSyncProductPrice", raldalinConfig.isSyncProductPrice);
            @db.AddInParam("isSyncProductBasePrice", raldalinConfig.isSyncProductBasePrice);
            return @db.ExecSQL(sql);

        }

        /// <summary>
        /// Returns the whole option row for a shop and keyword, or null when no row matches. Unlike
        /// TryGetRaldalinExtConfigValue, it does not check first that the table exists.
        /// </summary>
        public override RaldalinExtConfig GetRaldalinExtConfig(IDataBase db, int shopId, string key)
        {
            var sql = @"SELECT * from RaldalinExtConfig WHERE ShopId= @shopId and KeyWord= @KeyWord";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);

            DataTable table = db.GetDataTable(sql);
            if (table != null && table.Rows.Count > 0)
            {
                return table.ToEntity<RaldalinExtConfig>();
            }
            return null;
        }
    }
}
