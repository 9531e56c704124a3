/*
 * Stores the sync bookkeeping for each shop in a MySQL system schema. This covers shop
 * configuration rows, extension key/value settings, and mapping tables that pair store-side
 * records with ERP records: customers, storages, suppliers, employees, salesmen, price groups, and
 * products with their colour/size variants. It also keeps failure logs, cached stock and price
 * rows, and upload-order settings. Each method takes an IDataBase, binds values with AddInParam or
 * writes integer ids straight into the text, then runs one SQL text through ExecSQL, GetDataTable,
 * GetDataRow, GetString or GetInt32. Many "Set" and "Add" methods replace a mapping by deleting
 * clashing rows and inserting a fresh one in the same batch. Methods that write several dependent
 * rows open a transaction on the passed IDataBase and end it before returning.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Model.ShopProduct;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    /// <summary>
    /// Implements the abstract InterFace.RaldalinDal for the independent MySQL store. Every public
    /// method overrides a base member, so signatures and default argument values come from the base
    /// class. The class keeps no instance state: the connection, any open transaction and the bound
    /// parameters all live in the IDataBase passed to each call.
    /// </summary>
    public class RaldalinDal : InterFace.RaldalinDal
    {
        /// <summary>
        /// MySQL 独立系统库的表名前缀
        /// </summary>
        private static string sys_data => RaldalinTableName.RaldalinSysDatabase;

        /// <summary>
        /// Returns one row with seven per-shop counts: price trace, customer, product, storage,
        /// supplier, employee and stock rows. Each count is a scalar subquery inside a single
        /// SELECT with no FROM, so one round trip yields all of them. The integer shop id is
        /// formatted into the text and no parameter is bound. Callers read the values by the column
        /// aliases, so renaming an alias changes the column names of the returned row.
        /// </summary>
        public override DataRow GetSyncCount(IDataBase db, int shopId)
        {
            string sql = $@"
                    select 
                    (select COUNT(0) from {sys_data}RaldalinPriceTrace where ShopID={shopId}) as PriceCount,
                    (select COUNT(0) from {sys_data}RaldalinCustomerRelations where shopID={shopId}) as CutomerCount,
                    (select COUNT(0) from {sys_data}RaldalinProductRelations where shopID={shopId}) as productCount,
                    (select COUNT(0) from {sys_data}RaldalinStorageRelations where shopID={shopId}) as StorageCount,
                    (select COUNT(0) from {sys_data}RaldalinSupplierRelations where shopID={shopId}) as SupplierCount,
                    (select COUNT(0) from {sys_data}RaldalinEmployeeRelations where shopID={shopId}) as EmployeeCount,
                    (select COUNT(0) from {sys_data}RaldalinStock where ShopID={shopId}) as StockCount";
            return db.GetDataRow(sql);
        }
        /// <summary>
        /// Removes every customer mapping and every customer failure row of the shop in one
        /// two-statement batch. The bool is what ExecSQL reports for the whole batch, not for each
        /// delete.
        /// </summary>
        public override bool DeleteRaldalinCustomer(IDataBase db, int shopId)
        {
            string sql = $@"
                delete from {sys_data}RaldalinCustomerRelations where shopID={shopId};
                delete from {sys_data}RaldalinCustomerFail where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears the employee side of a shop in one batch, in this order: failures, ERP employee
        /// mappings, salesman mappings, and the customer-salesman upload log. The shop id is
        /// inlined as an integer, so nothing is bound.
        /// </summary>
        public override bool DeleteRaldalinEmployee(IDataBase db, int shopId)
        {
            string sql = $@"
                delete from {sys_data}RaldalinEmployeeFail where shopID={shopId};
                delete from {sys_data}RaldalinEmployeeRelations where ShopID={shopId};
                delete from {sys_data}RaldalinEmployeeSalesManRelations where ShopID={shopId};
                delete from {sys_data}RaldalinCustomerSalesManRelationUploadLog where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Removes the shop's supplier failures and supplier mappings in one batch.
        /// </summary>
        public override bool DeleteRaldalinSupplier(IDataBase db, int shopId)
        {
            string sql = $@"
                delete from {sys_data}RaldalinSupplierFail where shopID={shopId};
                delete from {sys_data}RaldalinSupplierRelations where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Removes the shop's storage failures and storage mappings in one batch. Cached stock rows
        /// in RaldalinStock are left alone; DeleteRaldalinStock or deleteAllStock clear those.
        /// </summary>
        public override bool DeleteRaldalinStorage(IDataBase db, int shopId)
        {
            string sql = $@"
                delete from {sys_data}RaldalinStorageFail where shopID={shopId};
                delete from {sys_data}RaldalinStorageRelations where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Reads the shop's configuration row, binding shopID as a string parameter. A null db is
        /// rejected first, because the parameter is added to it before the query runs. The table
        /// becomes a RaldalinConfig through ToEntity with the ColumnToOjbect mapper, so the result
        /// for a missing shop is whatever that conversion gives for an empty table.
        /// </summary>
        public override RaldalinConfig GetRaldalinConfig(IDataBase db, string shopID)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }
            db.AddInParam("shopID", shopID);
            string sql = "select * from raldalin_sys_data.RaldalinConfig where shopID=@shopID";
            DataTable dt = db.GetDataTable(sql);
            return dt.ToEntity<RaldalinConfig>(ColumnToOjbect);
        }
        /// <summary>
        /// Saves the paging position of the price-trace download, changing only
        /// PriceTraceIndexPage. The shop's configuration row must already exist, because an UPDATE
        /// that matches no shop writes nothing.
        /// </summary>
        public override bool updatePriceTraceIndexPage(IDataBase db, int shopId, int indexPage)
        {
            string sql = $@"update raldalin_sys_data.RaldalinConfig set PriceTraceIndexPage=@PriceTraceIndexPage where shopID=@shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("PriceTraceIndexPage", indexPage);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Saves the price-trace watermark in PriceTraceTime. Resetting the watermark and
        /// discarding the traced prices happen in the same batch, so the next trace download starts
        /// with an empty RaldalinPriceTrace for the shop.
        /// </summary>
        public override bool UpdatePriceTraceTime(IDataBase db, int shopId, string time)
        {
            string sql = $@"update raldalin_sys_data.RaldalinConfig set PriceTraceTime=@PriceTraceTime where shopID=@shopID;";
            // Example: time "0" or an empty string sends the UPDATE plus a DELETE of every
            // RaldalinPriceTrace row of the shop; time "12345" sends only the UPDATE.
            if (string.IsNullOrEmpty(time) || time == "0")
            {
                sql += $@"DELETE from raldalin_sys_data.RaldalinPriceTrace where ShopID=@shopID;";
            }
            db.AddInParam("shopID", shopId);
            db.AddInParam("PriceTraceTime", time);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Changes only the Authority column of the shop's configuration row.
        /// </summary>
        public override bool UpdateConfigAuthority(IDataBase db, int shopId, string authority)
        {
            string sql = $@"update raldalin_sys_data.RaldalinConfig set Authority=@Authority 
                        where shopID=@shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("Authority", authority);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Upserts the shop's connection settings; a COUNT on the shop id decides between UPDATE
        /// and INSERT. Only the INSERT writes extCfg (serialised by GetJsonByObj), so an existing
        /// row keeps the extCfg it already has. The same twelve parameters are bound for either
        /// text, and the UPDATE just leaves extCfg out.
        /// </summary>
        public override bool addConfig(IDataBase db, RaldalinConfig model)
        {
            string sql;
            // model.shopID is formatted into the COUNT rather than bound, and the COUNT runs
            // before any parameter for the write is added.
            var count = db.GetInt32($"select count(0) from {sys_data}RaldalinConfig where shopId={model.shopID}");
            if (count > 0)
            {
                sql = $@"update raldalin_sys_data.RaldalinConfig set 
                        userID=@userID,userName=@userName,shopID=@shopID,shopName=@shopName,shopUrl=@shopUrl,
                        appKey=@appKey,appSecret=@appSecret,AccessToken=@AccessToken,ErpCode=@ErpCode,ErpName=@ErpName,Authority=@Authority 
                        where shopID=@shopID";
            }
            else
            {
                sql = $@"insert into raldalin_sys_data.RaldalinConfig (
                    userID,userName,shopID,shopName,shopUrl,appKey,appSecret,AccessToken,ErpCode,ErpName,extCfg,Authority
                    ) values(
                    @userID,@userName,@shopID,@shopName,@shopUrl,@appKey,@appSecret,@AccessToken,@ErpCode,@ErpName,@extCfg,@Authority);";
            }
            db.AddInParam("userID", model.userID);
            db.AddInParam("userName", model.userName);
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("shopName", model.shopName);
            db.AddInParam("shopUrl", model.shopUrl);
            db.AddInParam("appKey", model.appKey);
            db.AddInParam("appSecret", model.appSecret);
            db.AddInParam("AccessToken", model.AccessToken);
            db.AddInParam("ErpCode", model.ErpCode);
            db.AddInParam("ErpName", model.ErpName);
            db.AddInParam("extCfg", model.extCfg.GetJsonByObj());
            db.AddInParam("Authority", model.Authority);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Writes the full option set of a shop: the five *rec columns, every sync switch, the
        /// three price-type choices, InitProduct, InitStock, IsUpgrade, Authority, orderState and
        /// extCfg. updateSyncConfig and updateAddConfig each write a subset of these columns. Pick
        /// between the three by which columns the caller is allowed to overwrite, since any column
        /// listed here is set from the model even if the model was only partly filled.
        /// </summary>
        public override bool UpdateConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            string sql = @"UPDATE raldalin_sys_data.RaldalinConfig  set Erec= @Erec,Brec= @Brec,Krec= @Krec,Drec= @Drec,Srec= @Srec,
                              isSyncOrder=@isSyncOrder,isSyncOrderCallBack=@isSyncOrderCallBack,isSyncStock=@isSyncStock,extCfg=@extCfg,
                              isSyncProduct=@isSyncProduct,InitProduct=@InitProduct,InitStock=@InitStock,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,IsUpgrade=@IsUpgrade,Authority=@Authority,isSyncUpdateProduct=@isSyncUpdateProduct,
                              isSyncDeleteProduct=@isSyncDeleteProduct,isSyncProductStatus=@isSyncProductStatus,isSyncUpdateStorage=@isSyncUpdateStorage,isSyncDeleteStorage=@isSyncDeleteStorage,
                              isSyncUpdateCustomer=@isSyncUpdateCustomer,isSyncDeleteCustomer=@isSyncDeleteCustomer,isSyncWaveOrder=@isSyncWaveOrder,isSyncBuy=@isSyncBuy,
                              isSyncSupplier=@isSyncSupplier,isSyncUpdateSupplier=@isSyncUpdateSupplier,isSyncDeleteSupplier=@isSyncDeleteSupplier,
                              isSyncEmployee=@isSyncEmployee,isSyncDeleteEmployee=@isSyncDeleteEmployee,isSyncUpdateEmployee=@isSyncUpdateEmployee,
                              PriceType=@PriceType,MktPriceType=@MktPriceType,CostPriceType=@CostPriceType,isSyncProductPrice=@isSyncProductPrice,
                              isSyncProductBasePrice=@isSyncProductBasePrice,orderState=@orderState
                           WHERE(shopID = @shopID);";
            db.AddInParam("Erec", raldalinConfig.Erec);
            db.AddInParam("Brec", raldalinConfig.Brec);
            db.AddInParam("Krec", raldalinConfig.Krec);
            db.AddInParam("Drec", raldalinConfig.Drec);
            db.AddInParam("Srec", raldalinConfig.Srec);
            db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("shopID", raldalinConfig.shopID);
            // extCfg is stored as JSON text from GetJsonByObj. addConfig and updateSyncConfig use
            // the same conversion, so all three write one format.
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
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Updates the on/off sync switches and extCfg only. Erec through Srec, PriceType,
        /// MktPriceType, CostPriceType, InitProduct, InitStock, IsUpgrade, Authority and orderState
        /// keep their stored values. A model that carries only switch settings therefore cannot
        /// reset those columns through this path.
        /// </summary>
        public override bool updateSyncConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            string sql = @"UPDATE raldalin_sys_data.RaldalinConfig  set
                              isSyncOrder=@isSyncOrder,
                              isSyncOrderCallBack=@isSyncOrderCallBack,isSyncStock=@isSyncStock,extCfg=@extCfg,
                              isSyncProduct=@isSyncProduct,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,isSyncUpdateProduct=@isSyncUpdateProduct,
                              isSyncDeleteProduct=@isSyncDeleteProduct,isSyncProductStatus=@isSyncProductStatus, isSyncUpdateStorage=@isSyncUpdateStorage,isSyncDeleteStorage=@isSyncDeleteStorage,
                              isSyncUpdateCustomer=@isSyncUpdateCustomer,isSyncDeleteCustomer=@isSyncDeleteCustomer,isSyncWaveOrder=@isSyncWaveOrder,isSyncBuy=@isSyncBuy,
                              isSyncSupplier=@isSyncSupplier,isSyncUpdateSupplier=@isSyncUpdateSupplier,isSyncDeleteSupplier=@isSyncDeleteSupplier,
                              isSyncEmployee=@isSyncEmployee,isSyncDeleteEmployee=@isSyncDeleteEmployee,isSyncUpdateEmployee=@isSyncUpdateEmployee,
                              isSyncProductPrice=@isSyncProductPrice,
                              isSyncProductBasePrice=@isSyncProductBasePrice
                           WHERE(shopID = @shopID);";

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
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取外部API拓展配置表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinExtConfig> GetRaldalinExtConfigList(IDataBase db, int shopId)
        {
            string sql = "SELECT * from raldalin_sys_data.RaldalinExtConfig WHERE ShopId=@shopId";
            db.AddInParam("shopId", shopId);
            DataTable dt = db.GetDataTable(sql);
            if (dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinExtConfig>();
            }
            return new List<RaldalinExtConfig>();
        }

        /// <summary>
        /// 获取各个设置信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public override RaldalinExtConfig GetRaldalinExtConfig(IDataBase db, int shopId, string key)
        {
            string sql = "SELECT * from raldalin_sys_data.RaldalinExtConfig WHERE ShopId=@shopId and KeyWord=@KeyWord";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntity<RaldalinExtConfig>();
            }
            return null;
        }

        /// <summary>
        /// 删除外部API拓展配置表
        /// </summary> 
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public override bool DeleteRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }
            string sql = "delete from raldalin_sys_data.RaldalinExtConfig WHERE ShopId=@shopId and KeyWord=@KeyWord";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 保存拓展配置表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override bool SaveExtConfig(IDataBase db, RaldalinExtConfig model)
        {
            string sql = string.Empty;
            string sql_query = $@" SELECT * FROM raldalin_sys_data.RaldalinExtConfig WHERE ShopId=@shopId AND keyWord=@keyWord ";
            db.AddInParam("shopId", model.ShopId);
            db.AddInParam("keyWord", model.KeyWord);
            DataTable dt = db.GetDataTable(sql_query);
            // Each property value, null ones included, is bound under the exact property name. The
            // SQL below refers to these values as @KeyWord, @KeyValue, @KeyDesc and @ShopId.
            model.GetType().GetProperties().ToList().ForEach(x =>
            {
                db.AddInParam(x.Name, x.GetValue(model, null));
            });
            // Zero rows from the lookup means no setting exists yet for this shop and key, so an
            // INSERT is sent; one or more rows send the UPDATE filtered on the same shop and key.
            if (dt.Rows.Count == 0)
            {
                string sql_add = $@" INSERT INTO raldalin_sys_data.RaldalinExtConfig(KeyWord,KeyValue,KeyDesc,ShopId) VALUES(@KeyWord,@KeyValue,@KeyDesc,@ShopId)";
                return db.ExecSQL(sql_add);
            }
            else
            {
                sql = $@" UPDATE raldalin_sys_data.RaldalinExtConfig SET KeyWord=@KeyWord,KeyValue=@KeyValue,KeyDesc=@KeyDesc,ShopId=@ShopId WHERE ShopId=@shopId AND keyWord=@keyWord";
                return db.ExecSQL(sql);
            }
        }

        /// <summary>
        /// Narrow update: writes the four sync switches for stock, product, storage and customer
        /// plus the three price-type choices. Every other column of the configuration row is left
        /// as stored.
        /// </summary>
        public override bool updateAddConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            string sql = $@"UPDATE raldalin_sys_data.RaldalinConfig  set 
                              isSyncStock=@isSyncStock,isSyncProduct=@isSyncProduct,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,PriceType=@PriceType,MktPriceType=@MktPriceType,CostPriceType=@CostPriceType
                           WHERE(shopID = @shopID);";

            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("isSyncProduct", raldalinConfig.isSyncProduct);
            db.AddInParam("isSyncStorage", raldalinConfig.isSyncStorage);
            db.AddInParam("isSyncCustomer", raldalinConfig.isSyncCustomer);
            db.AddInParam("PriceType", raldalinConfig.PriceType);
            db.AddInParam("MktPriceType", raldalinConfig.MktPriceType);
            db.AddInParam("CostPriceType", raldalinConfig.CostPriceType);
            db.AddInParam("shopID", raldalinConfig.shopID);
            return db.ExecSQL(sql);
        }
        public override string GetDBTS(IDataBase db, string table = "")
        {
            return "0";
        }

        /// <summary>
        /// Maps a store-side shop to an ERP customer. A store id below 1 or a blank ErpBtypeID
        /// returns false and writes nothing. Otherwise one batch deletes every row of the shop that
        /// already uses either the store id or the ERP id, then inserts the new pair. After a
        /// successful call, each store and each ERP customer of the shop appears in at most one
        /// mapping.
        /// </summary>
        public override bool SetStoreRelations(IDataBase db, RaldalinCustomerRelations raldalinCustomerRelations, string Type)
        {
            if (raldalinCustomerRelations.EcShopStoreID < 1 ||
                string.IsNullOrWhiteSpace(raldalinCustomerRelations.ErpBtypeID))
            {
                return false;
            }
            db.AddInParam("EcShopStoreID", raldalinCustomerRelations.EcShopStoreID);
            db.AddInParam("EcShopStoreNo", raldalinCustomerRelations.EcShopStoreNo);
            db.AddInParam("EcShopStoreName", raldalinCustomerRelations.EcShopStoreName);
            db.AddInParam("ErpBtypeID", raldalinCustomerRelations.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", raldalinCustomerRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", raldalinCustomerRelations.ErpBtypeName);
            // CreateTime comes from the clock of this process, not from the database server.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinCustomerRelations.shopID);
            db.AddInParam("YsTotal", raldalinCustomerRelations.YsTotal);
            db.AddInParam("YfTotal", raldalinCustomerRelations.YfTotal);
            string sql = "";
            // Example: rows (store 5 ↔ ERP "A") and (store 7 ↔ ERP "B") exist. Mapping store 5 to
            // "B" deletes both rows and leaves only (5 ↔ "B").
            sql = "delete from  raldalin_sys_data.RaldalinCustomerRelations where( ErpBtypeID=@ErpBtypeID or EcShopStoreID=@EcShopStoreID)  and shopID=@shopID;";
            sql += @"INSERT INTO raldalin_sys_data.RaldalinCustomerRelations
 (EcShopStoreID, EcShopStoreNo, EcShopStoreName, ErpBtypeID, ErpBtypeNo, ErpBtypeName, CreateTime,shopID,YsTotal,YfTotal) 
VALUES (@EcShopStoreID,@EcShopStoreNo,@EcShopStoreName,@ErpBtypeID,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal);";

            return db.ExecSQL(sql);
        }

        public override List<StoreInfoDto> GetNoOperationStore(IDataBase db, List<StoreInfoDto> shopStores, int shopId)
        {
            string EcShopStoreID = string.Join(",", shopStores.Select(x => x.EcShopStoreID).ToArray());
            string erpBtypeNo = string.Empty;
            var erpBtypeNos = shopStores.Where(x => !x.ErpBtypeNo.IsNullOrWhiteSpace()).Select(x => x.ErpBtypeNo).ToArray();
            if (erpBtypeNos.Any())
            {
                // Example: stores [11, 12], where only 12 has ErpBtypeNo "K9", give "EcShopStoreID
                // in (@store0,@store1) or ErpBtypeNo in (@btype0)". When no store has a number,
                // the OR part is left out entirely.
                erpBtypeNo = " or ErpBtypeNo in (" + string.Join(",", erpBtypeNos.Select((x, i) => "@btype" + i).ToArray()) + ") ";
            }
            string sql = "SELECT EcShopStoreID,EcShopStoreNo,EcShopStoreName FROM raldalin_sys_data.RaldalinCustomerRelations WHERE (EcShopStoreID in (" + string.Join(",", shopStores.Select((x, i) => "@store" + i).ToArray()) + ") " + erpBtypeNo + " ) AND shopID=@shopID";
            for (int i = 0; i < shopStores.Count; i++)
            {
                db.AddInParam("store" + i, shopStores[i].EcShopStoreID);
            }
            for (int i = 0; i < erpBtypeNos.Length; i++)
            {
                db.AddInParam("btype" + i, erpBtypeNos[i]);
            }
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            db.AddInParam("erpBtypeNo", erpBtypeNos.ToJoinSqlString());
            db.AddInParam("shopID", shopId);
            var dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<StoreInfoDto>();
        }

        /// <summary>
        /// Deletes one customer mapping by its row ID alone, with no shop filter.
        /// </summary>
        public override bool ClearCustomerRelations(IDataBase db, string ID, int shopId)
        {
            db.AddInParam("ID", ID);
            string sql = @"delete from raldalin_sys_data.RaldalinCustomerRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Deletes the mapping of one store in the shop; a store with no mapping leaves the table
        /// unchanged.
        /// </summary>
        public override bool CloseCustomerRelations(IDataBase db, string EcShopStoreID, int shopID)
        {
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            db.AddInParam("shopID", shopID);
            string sql = @"delete from raldalin_sys_data.RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Returns the mapping row of a store in the shop, including the bound ERP customer id,
        /// number and name, in the shape GetDataRow gives.
        /// </summary>
        public override DataRow CheckEcShopStore(IDataBase db, string EcShopStoreID, int shopID)
        {
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            db.AddInParam("shopID", shopID);
            string sql = @"select Id,ErpBtypeName,ErpBtypeNo,ErpBtypeID,EcShopStoreID,EcShopStoreName,EcShopStoreNo from raldalin_sys_data.RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// Reads the ERP customer id for a store. The query has no shop filter, so if the same
        /// store id is mapped in several shops, limit 1 returns the first row the server yields.
        /// </summary>
        public override string GetErpBtypeID(IDataBase db, string EcShopStoreID)
        {
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            string sql = @"select ErpBtypeID from raldalin_sys_data.RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID limit 1";
            return db.GetString(sql);
        }

        /// <summary>
        /// Appends a customer failure record with this process's current time. Unlike
        /// AddStorageFail, it removes no earlier failures, so repeated failures for the same ERP id
        /// pile up until DeleteBtypeFail clears them.
        /// </summary>
        public override bool AddBtypeFail(IDataBase db, RaldalinCustomerRelations btype, RaldalinConfig raldalinConfig)
        {
            string sql = @"INSERT INTO raldalin_sys_data.RaldalinCustomerFail (ErpBtypeID, ShopID, CreateTime, state, message) 
                           VALUES (@ErpBtypeID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpBtypeID", btype.ErpBtypeID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state", btype.state);
            db.AddInParam("message", btype.message);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears the failures of one ERP customer in the shop; the overload below clears all
        /// customer failures of the shop.
        /// </summary>
        public override bool DeleteBtypeFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            string sql = @"delete from  raldalin_sys_data.RaldalinCustomerFail where ErpBtypeID=@ErpBtypeID and shopID=@shopID";
            db.AddInParam("ErpBtypeID", ErpBtypeID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        public override bool DeleteBtypeFail(IDataBase db, int shopID)
        {
            string sql = @"delete from  raldalin_sys_data.RaldalinCustomerFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        #region 商品资料表

        public override List<ShopProductInfoDto> GetNoOperationSku(IDataBase db, List<ShopProductInfoDto> shopSkus, int shopId)
        {
            var skuIdList = shopSkus.Select(x => x.EcShopSkuID).ToArray();
            var ecShopSkuId = string.Join(",", skuIdList);
            var skuParams = string.Join(",", skuIdList.Select((x, i) => "@sku" + i).ToArray());
            var sql = @"SELECT EcShopSkuID FROM raldalin_sys_data.RaldalinProductRelations WHERE EcShopSkuID in (" + skuParams + @") AND shopID=@shopID;";
            for (int i = 0; i < skuIdList.Length; i++)
            {
                db.AddInParam("sku" + i, skuIdList[i]);
            }
            db.AddInParam("ecShopSkuId", ecShopSkuId);
            db.AddInParam("shopID", shopId);
            var dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<ShopProductInfoDto>();
        }
        #endregion
        #region 仓库资料

        public override string GetErpStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            return "0";
        }
        /// <summary>
        /// Reverse lookup from an ERP storage to the mapped store storage in the shop; if several
        /// rows map the same ERP storage, limit 1 picks a single one.
        /// </summary>
        public override string GetEcShopStorageID(IDataBase db, string ErpStorageID, int shopId)
        {
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopId", shopId);
            string sql = @"select EcShopStorageID  from raldalin_sys_data.RaldalinStorageRelations where ErpStorageID=@ErpStorageID and shopId=@shopId limit 1";
            return db.GetString(sql);
        }

        /// <summary>
        /// Deletes one storage mapping by its row ID alone, with no shop filter.
        /// </summary>
        public override bool ClearStorageRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            string sql = @"delete from raldalin_sys_data.RaldalinStorageRelations where ID=@ID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Deletes the mapping of one store storage in the shop.
        /// </summary>
        public override bool CloseStorageRelations(IDataBase db, string EcShopStorageID, int shopID)
        {
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopID", shopID);
            string sql = @"delete from raldalin_sys_data.RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Returns how many mappings the store storage has in the shop, as the text of a COUNT; "0"
        /// means the storage is unmapped.
        /// </summary>
        public override string CheckEcShopStorage(IDataBase db, string EcShopStorageID, int shopID)
        {
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopID", shopID);
            string sql = @"select count(1) from raldalin_sys_data.RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopID=@shopID";
            return db.GetString(sql);
        }

        /// <summary>
        /// Maps a store storage to an ERP storage. A blank store id or an ERP id below 1 returns
        /// false. Type "1" deletes the shop's row for that ERP storage and inserts the new pair.
        /// Any other Type updates the row keyed by ErpStorageID and shop in place, and writes
        /// nothing when that row does not exist yet.
        /// </summary>
        public override bool SetStorageRelations(IDataBase db, RaldalinStorageRelations raldalinStorageRelations, string Type)
        {
            if (string.IsNullOrWhiteSpace(raldalinStorageRelations.EcShopStorageID) ||
                raldalinStorageRelations.ErpStorageID < 1)
            {
                return false;
            }
            db.AddInParam("EcShopStorageID", raldalinStorageRelations.EcShopStorageID);
            db.AddInParam("EcShopStorageNo", raldalinStorageRelations.EcShopStorageNo);
            db.AddInParam("EcShopStorageName", raldalinStorageRelations.EcShopStorageName);
            db.AddInParam("ErpStorageID", raldalinStorageRelations.ErpStorageID);
            db.AddInParam("ErpStorageNo", raldalinStorageRelations.ErpStorageNo);
            db.AddInParam("ErpStorageName", raldalinStorageRelations.ErpStorageName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinStorageRelations.ShopID);
            string sql = "";
            if (Type == "1")
            {
                sql = "delete from raldalin_sys_data.RaldalinStorageRelations where shopID=@shopID and ErpStorageID=@ErpStorageID;";
                sql += @"INSERT INTO raldalin_sys_data.RaldalinStorageRelations
 (EcShopStorageID, EcShopStorageNo, EcShopStorageName, ErpStorageID, ErpStorageNo, ErpStorageName, CreateTime,shopID) 
VALUES (@EcShopStorageID,@EcShopStorageNo,@EcShopStorageName,@ErpStorageID,@ErpStorageNo,@ErpStorageName,@CreateTime,@shopID);";
            }
            else
            {
                // ErpStorageID stays the key on this path; the update can point an existing ERP
                // storage at a different store storage.
                sql = @"update raldalin_sys_data.RaldalinStorageRelations set EcShopStorageID=@EcShopStorageID,EcShopStorageNo=@EcShopStorageNo,
EcShopStorageName=@EcShopStorageName,ErpStorageNo=@ErpStorageNo,ErpStorageName=@ErpStorageName 
where ErpStorageID=@ErpStorageID and shopID=@shopID";
            }
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Records a storage failure and removes any earlier failure for the same ERP storage in
        /// the shop, so each storage keeps at most one failure row. state is always written as "0",
        /// and the message comes from the relation model.
        /// </summary>
        public override bool AddStorageFail(IDataBase db, RaldalinStorageRelations Storage, RaldalinConfig raldalinConfig)
        {
            string sql = @"
                delete from raldalin_sys_data.RaldalinStorageFail where shopID=@ShopID and ErpStorageID=@ErpStorageID;
                INSERT INTO raldalin_sys_data.RaldalinStorageFail (ErpStorageID, ShopID, CreateTime, state, message) 
                           VALUES (@ErpStorageID,@ShopID,@CreateTime,@state,@message);";
            db.AddInParam("ErpStorageID", Storage.ErpStorageID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state", "0");
            db.AddInParam("message", Storage.message);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Clears the failure of one ERP storage in the shop, for example after the storage has
        /// synced successfully.
        /// </summary>
        public override bool DeleteStorageFail(IDataBase db, string ErpStorageID, int shopID)
        {
            string sql = @"delete from raldalin_sys_data.RaldalinStorageFail where ErpStorageID=@ErpStorageID and shopID=@shopID";
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Lists the shop's storage mappings with the named columns only; ID and IsEcDelete are not
        /// selected, so those entity fields keep their defaults.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStoreage(IDataBase db, int shopId)
        {
            string sql = @"select EcshopStorageID,EcShopStorageNO,EcShopStorageName,ErpStorageID,ErpStorageNO,ErpStorageName,CreateTime,ShopId from raldalin_sys_data.RaldalinStorageRelations where shopId=@shopID";
            db.AddInParam("shopID", shopId);
            var dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// Clears IsEcDelete on every storage mapping of the shop that currently has it set to 1.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinStorageRelation(IDataBase db, int shopId)
        {
            var sql = $"update {sys_data}RaldalinStorageRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";

            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Sets IsEcDelete=1 on the mappings whose store storage ids appear in storageIdList, after
        /// first clearing every existing flag of the shop. A successful run therefore leaves only
        /// the given ids flagged. A null or empty list, or one that holds only zeros, returns false
        /// and changes nothing. RemoveAll works on the caller's list object, so the caller sees its
        /// zeros removed.
        /// </summary>
        public override bool LogicDeleteRaldalinStorageRelationByEcShopStorageId(IDataBase db, int shopId, List<int> storageIdList)
        {
            if (storageIdList == null || !storageIdList.Any())
                return false;
            var result = false;
            // Zeros are dropped before duplicates are removed. Distinct then builds a new list, so
            // only the zero removal reaches the caller's list.
            storageIdList.RemoveAll(i => i == 0);
            storageIdList = storageIdList.Distinct().ToList();
            if (!storageIdList.Any())
                return false;
            // The reset runs before any flagging; the return value comes from the flagging
            // statement, not from this reset.
            var sql = $"update {sys_data}RaldalinStorageRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            db.ExecSQL(sql);
            // Fewer than 100 ids go into one UPDATE. Larger lists are split into IN lists of 100
            // ids per statement, and all those statements are sent as one script.
            if (storageIdList.Count < 100)
            {
                sql = $"update {sys_data}RaldalinStorageRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStorageID in ({storageIdList.ToJoinSqlString()});";

                result = db.ExecSQL(sql);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                int pageIndex = 1, pageSize = 100;
                List<int> tmpList;
                // Example: 250 ids give pages 1 to 3 holding 100, 100 and 50 ids. Page 4 is empty,
                // which ends the loop, so three UPDATE statements are concatenated into sb.
                while ((tmpList = storageIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList()) != null && tmpList.Any())
                {
                    sb.Append($"update {sys_data}RaldalinStorageRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStorageID in ({tmpList.ToJoinSqlString()});");
                    pageIndex++;
                }
                result = db.ExecSQL(sb.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns the distinct store storage ids mapped in the shop, converted to integers by
        /// ToIntList.
        /// </summary>
        public override List<int> GetAllEcShopStorageId(IDataBase db, int shopId)
        {
            var sql = $"select distinct EcShopStorageID from {sys_data}RaldalinStorageRelations where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }
        #endregion


        /// <summary>
        /// Deletes one supplier mapping by its row ID alone, with no shop filter.
        /// </summary>
        public override bool ClearSupplierRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            string sql = @"delete from raldalin_sys_data.RaldalinSupplierRelations where ID=@ID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Deletes the mapping of one store supplier in the shop.
        /// </summary>
        public override bool CloseSupplierRelations(IDataBase db, string EcShopSupplierID, int shopId)
        {
            db.AddInParam("EcShopSupplierID", EcShopSupplierID);
            db.AddInParam("shopID", shopId);
            string sql = @"delete from raldalin_sys_data.RaldalinSupplierRelations where EcShopSupplierID=@EcShopSupplierID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Maps a store supplier to an ERP business unit. Unlike SetStoreRelations, it checks
        /// neither id before writing. Any row of the shop that uses either the ERP id or the store
        /// supplier id is deleted before the insert, so each side ends up in at most one mapping.
        /// </summary>
        public override bool SetSupplierRelations(IDataBase db, RaldalinSupplierRelations raldalinSuppRelations, string Type)
        {
            db.AddInParam("EcShopSupplierID", raldalinSuppRelations.EcShopSupplierID);
            db.AddInParam("EcShopSupplierNo", raldalinSuppRelations.EcShopSupplierNo);
            db.AddInParam("EcShopSupplierName", raldalinSuppRelations.EcShopSupplierName);
            db.AddInParam("ErpBtypeID", raldalinSuppRelations.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", raldalinSuppRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", raldalinSuppRelations.ErpBtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinSuppRelations.shopID);
            db.AddInParam("YsTotal", raldalinSuppRelations.YsTotal);
            db.AddInParam("YfTotal", raldalinSuppRelations.YfTotal);
            string sql = "";
            sql = "delete from raldalin_sys_data.RaldalinSupplierRelations where shopID=@shopID and (ErpBtypeID=@ErpBtypeID or EcShopSupplierID=@EcShopSupplierID);";
            sql += @"INSERT INTO raldalin_sys_data.RaldalinSupplierRelations
 (EcShopSupplierID, EcShopSupplierNo, EcShopSupplierName, ErpBtypeID, ErpBtypeNo, ErpBtypeName, CreateTime,shopID,YsTotal,YfTotal) 
VALUES (@EcShopSupplierID,@EcShopSupplierNo,@EcShopSupplierName,@ErpBtypeID,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal);";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Returns how many mappings the store supplier has in the shop, as the text of a COUNT;
        /// "0" means unmapped.
        /// </summary>
        public override string CheckEcShopSupplier(IDataBase db, string EcShopSupplierID, int shopID)
        {
            db.AddInParam("EcShopSupplierID", EcShopSupplierID);
            db.AddInParam("shopID", shopID);
            string sql = @"select count(1) from raldalin_sys_data.RaldalinSupplierRelations where EcShopSupplierID=@EcShopSupplierID and shopID=@shopID";
            return db.GetString(sql);
        }

        /// <summary>
        /// Appends a supplier failure record. Earlier failures for the same ERP id are kept until
        /// DeleteSupplierFail removes them.
        /// </summary>
        public override bool AddSupplierFail(IDataBase db, RaldalinSupplierRelations btype, RaldalinConfig raldalinConfig)
        {
            string sql = @"INSERT INTO raldalin_sys_data.RaldalinSupplierFail (ErpBtypeID, ShopID, CreateTime, state, message) 
                           VALUES (@ErpBtypeID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpBtypeID", btype.ErpBtypeID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state", btype.state);
            db.AddInParam("message", btype.message);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears the failures of one ERP supplier in the shop; the overload below clears all
        /// supplier failures of the shop.
        /// </summary>
        public override bool DeleteSupplierFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            string sql = @"delete from raldalin_sys_data.RaldalinSupplierFail where ErpBtypeID=@ErpBtypeID and shopID=@shopID";
            db.AddInParam("ErpBtypeID", ErpBtypeID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        public override bool DeleteSupplierFail(IDataBase db, int shopID)
        {
            string sql = @"delete from raldalin_sys_data.RaldalinSupplierFail where  shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        public override List<SupplierInfoDto> GetNoOperationSupplier(IDataBase db, List<SupplierInfoDto> shopStores, int shopId)
        {
            string erpBtypeNo = string.Empty;
            var erpBtypeNos = shopStores.Where(x => !x.ErpBtypeNo.IsNullOrWhiteSpace()).Select(x => x.ErpBtypeNo).ToArray();
            if (erpBtypeNos.Any())
            {
                erpBtypeNo = " or ErpBtypeNo in (" + string.Join(",", erpBtypeNos.Select((x, i) => "@btype" + i).ToArray()) + ") ";
            }
            string sql = "SELECT EcShopSupplierID,EcShopSupplierNo,EcShopSupplierName FROM raldalin_sys_data.RaldalinSupplierRelations WHERE (EcShopSupplierID in (" + string.Join(",", shopStores.Select((x, i) => "@supplier" + i).ToArray()) + ") " + erpBtypeNo + ") AND shopID=@shopID";
            for (int i = 0; i < shopStores.Count; i++)
            {
                db.AddInParam("supplier" + i, shopStores[i].EcShopSupplierID);
            }
            for (int i = 0; i < erpBtypeNos.Length; i++)
            {
                db.AddInParam("btype" + i, erpBtypeNos[i]);
            }
            db.AddInParam("EcShopSupplierID", shopStores.Select(x => x.EcShopSupplierID).ToJoinSqlString());
            db.AddInParam("erpBtypeNo", erpBtypeNos.ToJoinSqlString());
            db.AddInParam("shopID", shopId);
            var dt = db.GetDataTable(sql);
            return dt.ToEntitiyList<SupplierInfoDto>();
        }

        #region 员工表QctEmployeeRelations

        /// <summary>
        /// Deletes one employee mapping by its row ID alone, with no shop filter.
        /// </summary>
        public override bool ClearEmployeeRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            string sql = @"delete from raldalin_sys_data.RaldalinEmployeeRelations where ID=@ID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Deletes the mapping of one store employee in the shop.
        /// </summary>
        public override bool CloseEmployeeRelations(IDataBase db, string EcShopEmployeeID, int shopId)
        {
            db.AddInParam("EcShopEmployeeID", EcShopEmployeeID);
            db.AddInParam("shopID", shopId);
            string sql = @"delete from raldalin_sys_data.RaldalinEmployeeRelations where EcShopEmployeeID=@EcShopEmployeeID and shopID=@shopID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Returns the whole mapping row of a store employee in the shop, all columns included.
        /// </summary>
        public override DataRow CheckEcShopEmployee(IDataBase db, string EcShopEmployeeID, int shopID)
        {
            db.AddInParam("EcShopEmployeeID", EcShopEmployeeID);
            db.AddInParam("shopID", shopID);
            string sql = @"select * from raldalin_sys_data.RaldalinEmployeeRelations where EcShopEmployeeID=@EcShopEmployeeID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// Maps a store employee to an ERP employee; a blank store employee id returns false. Type
        /// "1" deletes the shop's row for the ERP employee and inserts a new one; other Type values
        /// update the row with that ErpEtypeID in place. Only the ERP side is used as the key, so
        /// the same store employee can stay mapped on more than one ERP employee.
        /// </summary>
        public override bool SetEmployeeRelations(IDataBase db, RaldalinEmployeeRelations raldalinEmpRelations, string Type)
        {
            if (string.IsNullOrWhiteSpace(raldalinEmpRelations.EcShopEmployeeID))
            {
                return false;
            }
            db.AddInParam("EcShopEmployeeID", raldalinEmpRelations.EcShopEmployeeID);
            db.AddInParam("EcShopEmployeeNo", raldalinEmpRelations.EcShopEmployeeNo);
            db.AddInParam("EcShopEmployeeName", raldalinEmpRelations.EcShopEmployeeName);
            db.AddInParam("ErpEtypeID", raldalinEmpRelations.ErpEtypeID);
            db.AddInParam("ErpEtypeNo", raldalinEmpRelations.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", raldalinEmpRelations.ErpEtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinEmpRelations.shopID);
            string sql = "";
            if (Type == "1")
            {
                sql = "delete from raldalin_sys_data.RaldalinEmployeeRelations where shopID=@shopID and ErpEtypeID=@ErpEtypeID;";
                sql += @"INSERT INTO raldalin_sys_data.RaldalinEmployeeRelations
 (EcShopEmployeeID, EcShopEmployeeNo, EcShopEmployeeName, ErpEtypeID, ErpEtypeNo, ErpEtypeName, CreateTime,shopID) 
VALUES (@EcShopEmployeeID,@EcShopEmployeeNo,@EcShopEmployeeName,@ErpEtypeID,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";
            }
            else
            {
                sql = @"update raldalin_sys_data.RaldalinEmployeeRelations set EcShopEmployeeID=@EcShopEmployeeID,EcShopEmployeeNo=@EcShopEmployeeNo,
EcShopEmployeeName=@EcShopEmployeeName,ErpEtypeNo=@ErpEtypeNo,ErpEtypeName=@ErpEtypeName
where ErpEtypeID=@ErpEtypeID and shopID=@shopID";
            }
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Maps a store salesman to an ERP employee, always by replacement: the shop's row for the
        /// ERP employee is deleted and the pair inserted. A null or empty salesman id returns
        /// false. A whitespace-only id passes this check, unlike the IsNullOrWhiteSpace test in
        /// SetEmployeeRelations.
        /// </summary>
        public override bool SetSalesManRelations(IDataBase db, RaldalinEmployeeSalesManRelations raldalinEmpRelations, string Type)
        {
            if (string.IsNullOrEmpty(raldalinEmpRelations.EcShopSalesManID))
            {
                return false;
            }
            db.AddInParam("EcShopSalesManID", raldalinEmpRelations.EcShopSalesManID);
            db.AddInParam("EcShopSalesManNo", raldalinEmpRelations.EcShopSalesManNo);
            db.AddInParam("EcShopSalesManName", raldalinEmpRelations.EcShopSalesManName);
            db.AddInParam("ErpEtypeID", raldalinEmpRelations.ErpEtypeID);
            db.AddInParam("ErpEtypeNo", raldalinEmpRelations.ErpEtypeNo);
            db.AddInParam("ErpEtypeName", raldalinEmpRelations.ErpEtypeName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinEmpRelations.shopID);
            string sql = "";
            sql = "delete from raldalin_sys_data.RaldalinEmployeeSalesManRelations where shopID=@shopID and ErpEtypeID=@ErpEtypeID;";
            sql += @"INSERT INTO raldalin_sys_data.RaldalinEmployeeSalesManRelations
 (EcShopSalesManID, EcShopSalesManNo, EcShopSalesManName, ErpEtypeID, ErpEtypeNo, ErpEtypeName, CreateTime,shopID) 
VALUES (@EcShopSalesManID,@EcShopSalesManNo,@EcShopSalesManName,@ErpEtypeID,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Returns the whole salesman mapping row for the store salesman id in the shop; the value
        /// is bound under the column's spelling EcShopSalesManID.
        /// </summary>
        public override DataRow CheckEcShopSaleManEmployee(IDataBase db, string EcShopSaleManID, int shopID)
        {
            db.AddInParam("EcShopSalesManID", EcShopSaleManID);
            db.AddInParam("shopID", shopID);
            string sql = @"select * from raldalin_sys_data.RaldalinEmployeeSalesManRelations where EcShopSalesManID=@EcShopSalesManID and shopID=@shopID";
            return db.GetDataRow(sql);
        }
        /// <summary>
        /// Deletes one salesman mapping by its row ID alone, with no shop filter.
        /// </summary>
        public override bool ClearSaleManRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            string sql = @"delete from raldalin_sys_data.RaldalinEmployeeSalesManRelations where ID=@ID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Appends an employee failure record. Earlier failures for the same ERP employee are kept
        /// until DeleteEmployeeFail removes them.
        /// </summary>
        public override bool AddEmployeeFail(IDataBase db, RaldalinEmployeeRelations etype, RaldalinConfig raldalinConfig)
        {
            string sql = @"INSERT INTO raldalin_sys_data.RaldalinEmployeeFail (ErpEtypeID, ShopID, CreateTime, state, message) 
                           VALUES (@ErpEtypeID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpEtypeID", etype.ErpEtypeID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state", etype.state);
            db.AddInParam("message", etype.message);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Clears the failures of one ERP employee in the shop; the overload below clears all
        /// employee failures of the shop.
        /// </summary>
        public override bool DeleteEmployeeFail(IDataBase db, string ErpEtypeID, int shopID)
        {
            string sql = @"delete from raldalin_sys_data.RaldalinEmployeeFail where ErpEtypeID=@ErpEtypeID and shopID=@shopID";
            db.AddInParam("ErpEtypeID", ErpEtypeID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        public override bool DeleteEmployeeFail(IDataBase db, int shopID)
        {
            string sql = @"delete from raldalin_sys_data.RaldalinEmployeeFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        #endregion

        #region 价格组
        /// <summary>
        /// Deletes one price-group mapping by its row ID alone.
        /// </summary>
        public override bool ClosePriceRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            string sql = @"delete from raldalin_sys_data.RaldalinPriceRelations where ID=@ID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Returns how many mappings the store price group has in the shop, as the text of a COUNT.
        /// </summary>
        public override string CheckEcShopPrice(IDataBase db, string EcshopPriceID, int shopID)
        {
            db.AddInParam("EcshopPriceID", EcshopPriceID);
            db.AddInParam("shopID", shopID);
            string sql = @"select count(1) from raldalin_sys_data.RaldalinPriceRelations where EcshopPriceID=@EcshopPriceID and shopID=@shopID";
            return db.GetString(sql);
        }
        /// <summary>
        /// Returns all price-group mappings of the shop, materialised by GetEntityList.
        /// </summary>
        public override List<RaldalinPriceRelations> GetPriceRelations(IDataBase db, int shopID)
        {
            List<RaldalinPriceRelations> raldalinPriceRelList = new List<RaldalinPriceRelations>();
            string sql = "select * from raldalin_sys_data.RaldalinPriceRelations where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<RaldalinPriceRelations>(sql);
        }
        /// <summary>
        /// Replaces the shop's price-group mapping for an ERP price code. The old row with that
        /// ErpPriceCode is deleted, and the new names and store price id are inserted. The store
        /// price id is not part of the key, so two ERP codes may point at the same store price
        /// group.
        /// </summary>
        public override bool SetPriceRelations(IDataBase db, RaldalinPriceRelations raldalinPriceRelations)
        {
            db.AddInParam("ErpPriceID", raldalinPriceRelations.ErpPriceID);
            db.AddInParam("ErpPriceCode", raldalinPriceRelations.ErpPriceCode);
            db.AddInParam("ErpPriceOldName", raldalinPriceRelations.ErpPriceOldName);
            db.AddInParam("ErpPriceNewName", raldalinPriceRelations.ErpPriceNewName);
            db.AddInParam("EcshopPriceID", raldalinPriceRelations.EcshopPriceID);
            db.AddInParam("EcshopPriceName", raldalinPriceRelations.EcshopPriceName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinPriceRelations.ShopID);
            string sql = "";
            sql = "delete from raldalin_sys_data.RaldalinPriceRelations where shopID=@shopID and ErpPriceCode=@ErpPriceCode;";
            sql += @"INSERT INTO raldalin_sys_data.RaldalinPriceRelations
 (ErpPriceID, ErpPriceCode, ErpPriceOldName, ErpPriceNewName, EcshopPriceID, EcshopPriceName, CreateTime,shopID) 
VALUES (@ErpPriceID,@ErpPriceCode,@ErpPriceOldName,@ErpPriceNewName,@EcshopPriceID,@EcshopPriceName,@CreateTime,@shopID);";
            return db.ExecSQL(sql);
        }
        #endregion

        #region  商品关系

        /// <summary>
        /// 设置商品对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinProductRelations"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public override bool SetProductRelations(IDataBase db, RaldalinProductRelations raldalinProductRelations, string Type)
        {
            if (string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopSkuID))
            {
                return false;
            }
            db.AddInParam("EcShopProductID", raldalinProductRelations.EcShopProductID);
            db.AddInParam("EcShopSkuID", raldalinProductRelations.EcShopSkuID);
            db.AddInParam("EcShopSkuNo", raldalinProductRelations.EcShopSkuNo);
            db.AddInParam("EcShopSkuName", raldalinProductRelations.EcShopSkuName);
            db.AddInParam("EcShopSpecification", raldalinProductRelations.EcShopSpecification);
            db.AddInParam("ErpProductID", raldalinProductRelations.ErpProductID);
            db.AddInParam("ErpProductNo", raldalinProductRelations.ErpProductNo);
            db.AddInParam("ErpProductName", raldalinProductRelations.ErpProductName);
            db.AddInParam("OwnerID", raldalinProductRelations.OwnerID);
            db.AddInParam("OwnerNo", raldalinProductRelations.OwnerNo);
            db.AddInParam("OwnerName", raldalinProductRelations.OwnerName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinProductRelations.shopID);
            db.AddInParam("Price", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("MktPrice", 0);
            string sql;
            if (Type == "1")
            {
                //商品
                if (raldalinProductRelations.IsMutiRelation)
                {
                    // With IsMutiRelation the clash key is the store SKU, so one ERP product can
                    // keep several SKU rows. Otherwise the clash key is the ERP product, which
                    // keeps one row per product and drops its earlier SKU.
                    sql = "delete from raldalin_sys_data.RaldalinProductRelations where ShopID=@shopID and EcShopSkuID=@EcShopSkuID;";
                }
                else
                {
                    sql = "delete from raldalin_sys_data.RaldalinProductRelations where ShopID=@shopID and ErpProductID=@ErpProductID;";
                }
                sql += @"INSERT INTO raldalin_sys_data.RaldalinProductRelations
                         (EcShopProductID,EcShopSkuID, EcShopSkuNo, EcShopSkuName, EcShopSpecification, ErpProductID, ErpProductNo, ErpProductName, CreateTime,UpdateTime,OwnerID,OwnerNo,OwnerName,shopID,Price,CostPrice,MktPrice) 
                        VALUES (@EcShopProductID,@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@UpdateTime,@OwnerID,@OwnerNo,@OwnerName,@shopID,@Price,@CostPrice,@MktPrice);
                        select LAST_INSERT_ID();";
                // GetInt32 runs the whole batch and reads the scalar from the trailing SELECT
                // LAST_INSERT_ID(), which is the id of the row just inserted on this connection.
                raldalinProductRelations.ID = db.GetInt32(sql);
            }
            else
            {
                //商品
                sql = @"update raldalin_sys_data.RaldalinProductRelations set EcShopProductID=@EcShopProductID,EcShopSkuID=@EcShopSkuID,EcShopSkuNo=@EcShopSkuNo,EcShopSkuName=@EcShopSkuName,
                        EcShopSpecification=@EcShopSpecification,ErpProductNo=@ErpProductNo,ErpProductName=@ErpProductName,OwnerID=@OwnerID,UpdateTime=@UpdateTime,
                        OwnerNo=@OwnerNo,OwnerName=@OwnerName,Price=@Price,CostPrice=@CostPrice,MktPrice=@MktPrice
                        where shopID=@shopID";
                // The update adds the SKU to the filter only for multi-relation products, where
                // one ERP product has several rows. A single-relation update changes every row of
                // that ERP product in the shop.
                if (raldalinProductRelations.IsMutiRelation)
                {
                    sql += " and ErpProductID=@ErpProductID and EcShopSkuID=@EcShopSkuID";
                }
                else
                {
                    sql += " and ErpProductID=@ErpProductID";
                }
                db.ExecSQL(sql);
            }
            // Runs after both branches, so a new or changed mapping never keeps the stock, base
            // price, price trace or pre-sale price rows stored for its ERP product.
            ClearStockPriceSql(db, raldalinProductRelations.shopID, raldalinProductRelations.ErpProductID);
            return true;
        }

        /// <summary>
        /// Deletes the stock and price rows held for one ERP product in the shop. Base price, price
        /// trace and stock go in one batch, then RaldalinProductPrice in a separate statement. The
        /// method is void, so neither ExecSQL result reaches the caller.
        /// </summary>
        public override void ClearStockPriceSql(IDataBase db, int shopid, string erpProductId)
        {
            //删除该商品库存和价格
            var sql = $@"delete from raldalin_sys_data.RaldalinProductBasePrice where ErpProductID=@ErpProductID and ShopID=@shopID;
                            delete from raldalin_sys_data.RaldalinPriceTrace where ErpProductID=@ErpProductID and ShopID=@shopID;
                            delete from raldalin_sys_data.RaldalinStock where ErpProductID=@ErpProductID and ShopID=@shopID;";
            db.AddInParam("shopID", shopid);
            db.AddInParam("ErpProductID", erpProductId);
            db.ExecSQL(sql);

            // RaldalinProductPrice may not exist in every database. information_schema is checked
            // first, so the delete below runs only where the table is present and no "table does
            // not exist" error is raised.
            sql = $@"SELECT 1 FROM information_schema.tables WHERE table_schema = 'raldalin_sys_data' AND table_name = 'RaldalinProductPrice'";
            if ((db.ExecSQLReturnObj(sql)).ToInt32IfNull() > 0)
            {
                sql = $@"delete from raldalin_sys_data.RaldalinProductPrice where ErpProductId=@ErpProductID and shopId=@shopID;";
                // Both parameters are added again before the second statement, so its values are
                // bound regardless of what the first ExecSQL does with the parameter list.
                db.AddInParam("shopID", shopid);
                db.AddInParam("ErpProductID", erpProductId);
                db.ExecSQL(sql);
            }
        }
        /// <summary>
        /// Deletes one product mapping by its row ID alone.
        /// </summary>
        public override bool CloseProductRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            string sql = @"delete from raldalin_sys_data.RaldalinProductRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Deletes every mapping of the store SKU in the shop; the shop id arrives and is bound as
        /// a string here.
        /// </summary>
        public override bool CloseProductRelationsBySkuId(IDataBase db, string EcShopSkuId, string shopId)
        {
            db.AddInParam("EcShopSkuId", EcShopSkuId);
            db.AddInParam("shopId", shopId);
            string sql = @"delete from  raldalin_sys_data.RaldalinProductRelations where EcShopSkuId=@EcShopSkuId and shopId=@shopId";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Loads one mapping by row ID with the listed columns only; price, unit and status fields
        /// are not selected and keep their defaults.
        /// </summary>
        public override RaldalinProductRelations GetProductRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            string sql = @"select Id,EcShopSkuID,EcShopSkuNo,EcShopSkuName,EcShopSpecification,OwnerID,OwnerNo,ErpProductID,ErpProductName,ErpProductNo,shopID  from  raldalin_sys_data.RaldalinProductRelations where ID=@ID";
            return db.GetEntity<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Finds the plain mapping row for a store SKU, owner and shop. Owner is part of the
        /// filter, so a SKU mapped under a different owner is not found.
        /// </summary>
        public override DataRow CheckEcShopProduct(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", shopID);
            string sql = @"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ID from raldalin_sys_data.RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and ownerID=@ownerID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// Same columns as the SKU lookup, but keyed by ERP product, owner and shop.
        /// AddMoreSpecProduct and SetMoreSpecProduct call it to decide whether the parent row
        /// already exists.
        /// </summary>
        public override DataRow CheckErpProduct(IDataBase db, string ErpPId, string ownerID, int shopID)
        {
            db.AddInParam("ErpPId", ErpPId);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", shopID);
            string sql = @"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ID from raldalin_sys_data.RaldalinProductRelations where ErpProductID=@ErpPId and ownerID=@ownerID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// Looks up a variant row in RaldalinProductRelationsDetail by ERP product, colour id, size
        /// id, owner and shop.
        /// </summary>
        public override DataRow CheckErpProductFZ(IDataBase db, string ErpPId, string colorId, string sizeId, string ownerID, int shopID)
        {
            db.AddInParam("ErpPId", ErpPId);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", shopID);
            db.AddInParam("colorId", colorId);
            db.AddInParam("sizeId", sizeId);
            string sql = @"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpColorName,ErpSizeName,ID from raldalin_sys_data.RaldalinProductRelationsDetail
                where ErpProductID=@ErpPId and ErpColorId=@colorId and ErpSizeId=@sizeId and ownerID=@ownerID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// Looks up a variant row by store SKU, owner and shop; SetMoreSpecProduct refuses to add a
        /// SKU this finds.
        /// </summary>
        public override DataRow CheckEcShopProductFz(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            db.AddInParam("shopID", shopID);
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("ownerID", ownerID);
            string sql = @"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpColorName,ErpSizeName,ID from raldalin_sys_data.RaldalinProductRelationsDetail
                where EcShopSkuID=@EcShopSkuID and shopID=@shopID and ownerID=@ownerID ";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// Returns the ERP product id mapped to a store SKU for the owner and shop; limit 1 takes
        /// the first match.
        /// </summary>
        public override string GetErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("OwnerID", OwnerID);
            db.AddInParam("shopId", shopId);
            string sql = @"select ErpProductID from raldalin_sys_data.RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopId=@shopId limit 1";
            return db.GetString(sql);
        }

        /// <summary>
        /// Same lookup as GetErpGoodsId, but in the variant detail table.
        /// </summary>
        public override string GetFZErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("OwnerID", OwnerID);
            db.AddInParam("shopId", shopId);
            string sql = @"select ErpProductID from raldalin_sys_data.RaldalinProductRelationsDetail where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopId=@shopId limit 1";
            return db.GetString(sql);
        }

        /// <summary>
        /// Adds a product mapping with its unit, price, specification and medical fields. A blank
        /// EcShopSkuID returns false. The batch first deletes every row of the shop that shares
        /// either the SKU or the ERP product, then inserts, so afterwards both ids sit in a single
        /// row. The return value is the batch result; ClearStockPriceSql runs afterwards whatever
        /// that result was.
        /// </summary>
        public override bool AddProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            if (string.IsNullOrWhiteSpace(product.EcShopSkuID))
            {
                return false;
            }
            // Example: rows (SKU "S1" ↔ ERP "P1") and (SKU "S2" ↔ ERP "P2") exist. Adding S1 ↔ P2
            // deletes both rows and leaves only S1 ↔ P2.
            string sql = $@"
            DELETE FROM raldalin_sys_data.RaldalinProductRelations where (EcShopSkuID=@EcShopSkuID or ErpProductID=@ErpProductID) and shopID=@shopID;
            INSERT INTO raldalin_sys_data.RaldalinProductRelations (EcShopSkuID, EcShopSkuNo, EcShopSkuName, EcShopSpecification,
            OwnerID, OwnerNo, OwnerName, ErpProductID, ErpProductNo, ErpProductName, CreateTime, shopID, EcShopProductID,
            barCode, unit, bigUnit1, UnitRate1, bigUnit2, UnitRate2, bigUnit3, UnitRate3, MktPrice, CostPrice, Price,
            UpdateTime, state, message,IsSpec,SpecJson,GeneralName,ApprovalNumber,PackSpec,ExpireMonth,Factory,GSPAttr,MedType) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@IsSpec,@SpecJson,@GeneralName,@ApprovalNumber,@PackSpec,@ExpireMonth,@Factory,@GSPAttr,@MedType);";

            db.AddInParam("EcShopSkuID", product.EcShopSkuID);
            db.AddInParam("EcShopSkuNo", product.EcShopSkuNo);
            db.AddInParam("EcShopSkuName", product.EcShopSkuName);
            db.AddInParam("EcShopSpecification", product.EcShopSpecification);
            db.AddInParam("OwnerID", product.OwnerID);
            db.AddInParam("OwnerNo", product.OwnerNo);
            db.AddInParam("OwnerName", product.OwnerName);
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("ErpProductNo", product.ErpProductNo);
            db.AddInParam("ErpProductName", product.ErpProductName);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", qctconfig.shopID);
            db.AddInParam("EcShopProductID", product.EcShopProductID);

            db.AddInParam("barCode", product.barCode);
            // unit is converted by StringExtension.ToString with the given defaults before
            // binding; UpdateProductSuccess binds unit as it is.
            db.AddInParam("unit", StringExtension.ToString(product.unit, "", "", 0));
            db.AddInParam("bigUnit1", product.bigUnit1);
            db.AddInParam("UnitRate1", product.UnitRate1);
            db.AddInParam("bigUnit2", product.bigUnit2);
            db.AddInParam("UnitRate2", product.UnitRate2);
            db.AddInParam("bigUnit3", product.bigUnit3);
            db.AddInParam("UnitRate3", product.UnitRate3);
            db.AddInParam("MktPrice", product.MktPrice);
            db.AddInParam("CostPrice", product.CostPrice);
            db.AddInParam("Price", product.Price);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("state", product.state);
            db.AddInParam("message", product.message);
            //添加数据库字段数据
            db.AddInParam("IsSpec", product.IsSpec);
            db.AddInParam("SpecJson", product.SpecJson);
            db.AddInParam("GeneralName", product.GeneralName);
            db.AddInParam("ApprovalNumber", product.ApprovalNumber);
            db.AddInParam("PackSpec", product.PackSpec);
            db.AddInParam("ExpireMonth", product.ExpireMonth);
            db.AddInParam("Factory", product.Factory);
            db.AddInParam("GSPAttr", product.GSPAttr);
            db.AddInParam("MedType", product.MedType);

            var result = db.ExecSQL(sql);
            //添加成功之后删除该商品库存和价格 用于重新下载
            ClearStockPriceSql(db, qctconfig.shopID, product.ErpProductID);

            return result;
        }

        /// <summary>
        /// Adds a product with colour/size variants inside one transaction. It writes a parent row
        /// in RaldalinProductRelations only when the ERP product has none yet for this owner and
        /// shop, plus one RaldalinProductRelationsDetail row per item. A failed parent insert, an
        /// item with a blank EcShopSkuID, or any exception rolls everything back and returns false.
        /// The lookups and inserts run on the same db that holds the transaction.
        /// </summary>
        public override bool AddMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            db.BeginTransaction();
            try
            {
                //大货
                DataRow dr = CheckErpProduct(db, product.ErpProductID.ToString(), product.OwnerID.ToString(), qctconfig.shopID);
                string sql = @"INSERT INTO raldalin_sys_data.RaldalinProductRelations (EcShopSkuID, EcShopSkuNo, EcShopSkuName, EcShopSpecification,
            OwnerID, OwnerNo, OwnerName, ErpProductID, ErpProductNo, ErpProductName, CreateTime, shopID, EcShopProductID,
            barCode, unit, bigUnit1, UnitRate1, bigUnit2, UnitRate2, bigUnit3, UnitRate3, MktPrice, CostPrice, Price,
            UpdateTime, state, message,ErpColorIds,ErpSizeIds) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@ErpColorIds,@ErpSizeIds);";
                // The parent row takes the ERP product's id, number and name as its store SKU id,
                // number and name, so the parent is keyed by the ERP product and the real store
                // SKUs live only in the detail rows.
                if (dr == null)
                {
                    db.AddInParam("EcShopSkuID", product.ErpProductID);
                    db.AddInParam("EcShopSkuNo", product.ErpProductNo);
                    db.AddInParam("EcShopSkuName", product.ErpProductName);
                    db.AddInParam("EcShopSpecification", product.EcShopSpecification);
                    db.AddInParam("OwnerID", product.OwnerID);
                    db.AddInParam("OwnerNo", product.OwnerNo);
                    db.AddInParam("OwnerName", product.OwnerName);
                    db.AddInParam("ErpProductID", product.ErpProductID);
                    db.AddInParam("ErpProductNo", product.ErpProductNo);
                    db.AddInParam("ErpProductName", product.ErpProductName);
                    db.AddInParam("CreateTime", DateTime.Now);
                    db.AddInParam("shopID", qctconfig.shopID);
                    db.AddInParam("EcShopProductID", product.EcShopProductID);

                    db.AddInParam("barCode", product.barCode);
                    db.AddInParam("unit", StringExtension.ToString(product.unit, "", "", 0));
                    db.AddInParam("bigUnit1", product.bigUnit1);
                    db.AddInParam("UnitRate1", product.UnitRate1);
                    db.AddInParam("bigUnit2", product.bigUnit2);
                    db.AddInParam("UnitRate2", product.UnitRate2);
                    db.AddInParam("bigUnit3", product.bigUnit3);
                    db.AddInParam("UnitRate3", product.UnitRate3);
                    db.AddInParam("MktPrice", product.MktPrice);
                    db.AddInParam("CostPrice", product.CostPrice);
                    db.AddInParam("Price", product.Price);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    db.AddInParam("state", product.state);
                    db.AddInParam("message", product.message);
                    db.AddInParam("ErpSizeIds", product.ErpSizeIds);
                    db.AddInParam("ErpColorIds", product.ErpColorIds);
                }
                // When a parent already exists, its fields are not refreshed; only the detail rows
                // for the items are added under it.
                if (dr == null)
                {
                    if (!db.ExecSQL(sql))
                    {
                        db.RollbackTransaction();
                        return false;
                    }
                }
                //鞋服
                string sqlh = @"INSERT INTO raldalin_sys_data.RaldalinProductRelationsDetail (EcShopSkuID, EcShopSkuNo, EcShopSkuName, OwnerID, OwnerNo,
                OwnerName, ErpProductID, ErpProductNo, ErpProductName, ErpColorId, ErpColorCode, ErpColorName, ErpSizeId, 
                ErpSizeCode, ErpSizeName, CreateTime, shopId,EcShopProductID) 
                 VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                  @ErpColorId,@ErpColorCode,@ErpColorName,@ErpSizeId,@ErpSizeCode,@ErpSizeName,@CreateTime,@shopId,@EcShopProductID);";

                if (product.items != null && product.items.Count > 0)
                {
                    foreach (RaldalinProductRelationsDetail item in product.items)
                    {
                        // A blank variant SKU aborts the whole add, including a parent row
                        // inserted earlier in this transaction.
                        if (string.IsNullOrWhiteSpace(item.EcShopSkuID))
                        {
                            db.RollbackTransaction();
                            return false;
                        }
                        db.AddInParam("EcShopSkuID", item.EcShopSkuID);
                        db.AddInParam("EcShopSkuNo", item.EcShopSkuNo);
                        db.AddInParam("EcShopSkuName", item.EcShopSkuName);

                        db.AddInParam("OwnerID", product.OwnerID);
                        db.AddInParam("OwnerNo", product.OwnerNo);
                        db.AddInParam("OwnerName", product.OwnerName);

                        db.AddInParam("ErpProductID", product.ErpProductID);
                        db.AddInParam("ErpProductNo", product.ErpProductNo);
                        db.AddInParam("ErpProductName", product.ErpProductName);

                        db.AddInParam("ErpColorId", item.ErpColorId);
                        db.AddInParam("ErpColorCode", item.ErpColorCode);
                        db.AddInParam("ErpColorName", item.ErpColorName);
                        db.AddInParam("ErpSizeId", item.ErpSizeId);
                        db.AddInParam("ErpSizeCode", item.ErpSizeCode);
                        db.AddInParam("ErpSizeName", item.ErpSizeName);

                        db.AddInParam("CreateTime", DateTime.Now);
                        db.AddInParam("shopId", qctconfig.shopID);
                        db.AddInParam("EcShopProductID", product.EcShopProductID);
                        // A detail insert that returns false does not stop the loop; only an
                        // exception reaches the rollback in the catch.
                        db.ExecSQL(sqlh);
                    }
                }

                db.CommitTransaction();
                return true;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }

        }


        /// <summary>
        /// Works like AddMoreSpecProduct, with two differences. It first rolls back and returns
        /// false when product.EcShopSkuID already exists in the variant table for this owner and
        /// shop. Its detail insert does not write EcShopProductID.
        /// </summary>
        public override bool SetMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            db.BeginTransaction();
            try
            {
                //ERP大货
                DataRow dr = CheckErpProduct(db, product.ErpProductID.ToString(), product.OwnerID.ToString(), qctconfig.shopID);
                //卖场
                DataRow drPro = CheckEcShopProductFz(db, product.EcShopSkuID.ToString(), product.OwnerID.ToString(), qctconfig.shopID);
                // Rolling back here ends the transaction begun above even though nothing has been
                // written yet, so the caller's db is not left with an open transaction.
                if (drPro != null)
                {
                    db.RollbackTransaction();
                    return false;
                }
                string sql = @"INSERT INTO raldalin_sys_data.RaldalinProductRelations (EcShopSkuID, EcShopSkuNo, EcShopSkuName, EcShopSpecification,
            OwnerID, OwnerNo, OwnerName, ErpProductID, ErpProductNo, ErpProductName, CreateTime, shopID, EcShopProductID,
            barCode, unit, bigUnit1, UnitRate1, bigUnit2, UnitRate2, bigUnit3, UnitRate3, MktPrice, CostPrice, Price,
            UpdateTime, state, message,ErpColorIds,ErpSizeIds) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@ErpColorIds,@ErpSizeIds);";

                if (dr == null)
                {
                    db.AddInParam("EcShopSkuID", product.ErpProductID);
                    db.AddInParam("EcShopSkuNo", product.ErpProductNo);
                    db.AddInParam("EcShopSkuName", product.ErpProductName);
                    db.AddInParam("EcShopSpecification", product.EcShopSpecification);
                    db.AddInParam("OwnerID", product.OwnerID);
                    db.AddInParam("OwnerNo", product.OwnerNo);
                    db.AddInParam("OwnerName", product.OwnerName);
                    db.AddInParam("ErpProductID", product.ErpProductID);
                    db.AddInParam("ErpProductNo", product.ErpProductNo);
                    db.AddInParam("ErpProductName", product.ErpProductName);
                    db.AddInParam("CreateTime", DateTime.Now);
                    db.AddInParam("shopID", qctconfig.shopID);
                    db.AddInParam("EcShopProductID", product.EcShopProductID);

                    db.AddInParam("barCode", product.barCode);
                    db.AddInParam("unit", StringExtension.ToString(product.unit, "", "", 0));
                    db.AddInParam("bigUnit1", product.bigUnit1);
                    db.AddInParam("UnitRate1", product.UnitRate1);
                    db.AddInParam("bigUnit2", product.bigUnit2);
                    db.AddInParam("UnitRate2", product.UnitRate2);
                    db.AddInParam("bigUnit3", product.bigUnit3);
                    db.AddInParam("UnitRate3", product.UnitRate3);
                    db.AddInParam("MktPrice", product.MktPrice);
                    db.AddInParam("CostPrice", product.CostPrice);
                    db.AddInParam("Price", product.Price);
                    db.AddInParam("UpdateTime", DateTime.Now);
                    db.AddInParam("state", product.state);
                    db.AddInParam("message", product.message);
                    db.AddInParam("ErpSizeIds", product.ErpSizeIds);
                    db.AddInParam("ErpColorIds", product.ErpColorIds);
                }
                if (dr == null)
                {
                    if (!db.ExecSQL(sql))
                    {
                        db.RollbackTransaction();
                        return false;
                    }
                }

                string sqlh = @"INSERT INTO raldalin_sys_data.RaldalinProductRelationsDetail (EcShopSkuID, EcShopSkuNo, EcShopSkuName, OwnerID, OwnerNo,
                OwnerName, ErpProductID, ErpProductNo, ErpProductName, ErpColorId, ErpColorCode, ErpColorName, ErpSizeId, 
                ErpSizeCode, ErpSizeName, CreateTime, shopId) 
                 VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                  @ErpColorId,@ErpColorCode,@ErpColorName,@ErpSizeId,@ErpSizeCode,@ErpSizeName,@CreateTime,@shopId);";

                if (product.items != null && product.items.Count > 0)
                {
                    foreach (RaldalinProductRelationsDetail item in product.items)
                    {
                        if (string.IsNullOrWhiteSpace(item.EcShopSkuID))
                        {
                            db.RollbackTransaction();
                            return false;
                        }
                        db.AddInParam("EcShopSkuID", item.EcShopSkuID);
                        db.AddInParam("EcShopSkuNo", item.EcShopSkuNo);
                        db.AddInParam("EcShopSkuName", item.EcShopSkuName);

                        db.AddInParam("OwnerID", product.OwnerID);
                        db.AddInParam("OwnerNo", product.OwnerNo);
                        db.AddInParam("OwnerName", product.OwnerName);

                        db.AddInParam("ErpProductID", product.ErpProductID);
                        db.AddInParam("ErpProductNo", product.ErpProductNo);
                        db.AddInParam("ErpProductName", product.ErpProductName);

                        db.AddInParam("ErpColorId", item.ErpColorId);
                        db.AddInParam("ErpColorCode", item.ErpColorCode);
                        db.AddInParam("ErpColorName", item.ErpColorName);
                        db.AddInParam("ErpSizeId", item.ErpSizeId);
                        db.AddInParam("ErpSizeCode", item.ErpSizeCode);
                        db.AddInParam("ErpSizeName", item.ErpSizeName);

                        db.AddInParam("CreateTime", DateTime.Now);
                        db.AddInParam("shopId", qctconfig.shopID);
                        db.ExecSQL(sqlh);
                    }
                }
                db.CommitTransaction();
                return true;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }

        }

        /// <summary>
        /// 修改商品成功
        /// </summary>
        /// <param name="db"></param>
        /// <param name="product"></param>
        /// <param name="qctconfig"></param>
        /// <returns></returns>
        public override bool UpdateProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {

            string sql = @"UPDATE raldalin_sys_data.RaldalinProductRelations SET {0}
            ErpProductNo=@ErpProductNo, ErpProductName=@ErpProductName,
            barCode=@barCode, unit=@unit, bigUnit1=@bigUnit1, UnitRate1=@UnitRate1, bigUnit2=@bigUnit2, UnitRate2=@UnitRate2, bigUnit3=@bigUnit3,
            UnitRate3=@UnitRate3, MktPrice=@MktPrice, CostPrice=@CostPrice, Price=@Price, UpdateTime=@UpdateTime, state=@state, message=@message,
            PackSpec=@PackSpec,Factory=@Factory,MedType=@MedType,GeneralName=@GeneralName,ApprovalNumber=@ApprovalNumber,
            ApprovalNumberExpire=@ApprovalNumberExpire,ExpireMonth=@ExpireMonth,GSPAttr=@GSPAttr,IsStop=@IsStop
            WHERE (shopID=@shopID and ErpProductID=@ErpProductID);";

            var sql1 = "";
            // When msg equals the price-update success text, only the ERP and price fields change.
            // For any other msg, the store SKU number and name are also overwritten with the ERP
            // number and name. Example: msg "价格更新成功" leaves EcShopSkuName as stored; msg "ok" sets
            // it to product.ErpProductName.
            if (msg != "价格更新成功")
            {
                //更新商品名称
                sql1 = "EcShopSkuNo=@EcShopSkuNo, EcShopSkuName=@EcShopSkuName,";
                db.AddInParam("EcShopSkuNo", product.ErpProductNo);
                db.AddInParam("EcShopSkuName", product.ErpProductName);
            }
            db.AddInParam("ErpProductNo", product.ErpProductNo);
            db.AddInParam("ErpProductName", product.ErpProductName);
            db.AddInParam("barCode", product.barCode);
            db.AddInParam("unit", product.unit);
            db.AddInParam("bigUnit1", product.bigUnit1);
            db.AddInParam("UnitRate1", product.UnitRate1);
            db.AddInParam("bigUnit2", product.bigUnit2);
            db.AddInParam("UnitRate2", product.UnitRate2);
            db.AddInParam("bigUnit3", product.bigUnit3);
            db.AddInParam("UnitRate3", product.UnitRate3);
            db.AddInParam("MktPrice", product.MktPrice);
            db.AddInParam("CostPrice", product.CostPrice);
            db.AddInParam("Price", product.Price);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("state", product.state);
            db.AddInParam("message", product.message);
            db.AddInParam("shopID", qctconfig.shopID);
            db.AddInParam("ErpProductID", product.ErpProductID);

            db.AddInParam("PackSpec", product.PackSpec);
            db.AddInParam("Factory", product.Factory);
            db.AddInParam("MedType", product.MedType);
            db.AddInParam("GeneralName", product.GeneralName);
            db.AddInParam("ApprovalNumber", product.ApprovalNumber);
            // An empty ApprovalNumberExpire, or one whose text equals the minimum date text, is
            // written as an empty string instead of that placeholder value.
            db.AddInParam("ApprovalNumberExpire", product.ApprovalNumberExpire.IsNullOrEmpty() || product.ApprovalNumberExpire.ToString() == "0001-01-01 00:00:00" ? "" : product.ApprovalNumberExpire.ToString());
            db.AddInParam("ExpireMonth", product.ExpireMonth);
            db.AddInParam("GSPAttr", product.GSPAttr);
            db.AddInParam("IsStop", product.IsStop);

            return db.ExecSQL(string.Format(sql, sql1));
        }
        /// <summary>
        /// Multi-spec counterpart of UpdateProductSuccess, run in a transaction. It updates the
        /// parent rows, including ErpColorIds and ErpSizeIds. When that update succeeds and items
        /// are supplied, it deletes every detail row of the ERP product in the shop and inserts the
        /// items again. With no items, the existing detail rows are kept. A false update or any
        /// exception rolls back and returns false.
        /// </summary>
        public override bool UpdateMoreSpecProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {
            db.BeginTransaction();
            try
            {
                // The braces are doubled because this is an interpolated string: sys_data is
                // filled in now, and {{0}} survives as {0} for the later string.Format.
                string sql = $@"UPDATE {sys_data}RaldalinProductRelations SET {{0}}
ErpProductNo=@ErpProductNo, ErpProductName=@ErpProductName, 
barCode=@barCode, unit=@unit, bigUnit1=@bigUnit1, UnitRate1=@UnitRate1, bigUnit2=@bigUnit2, UnitRate2=@UnitRate2, bigUnit3=@bigUnit3,
UnitRate3=@UnitRate3, MktPrice=@MktPrice, CostPrice=@CostPrice, Price=@Price, UpdateTime=@UpdateTime, state=@state, message=@message,
ErpColorIds=@ErpColorIds,ErpSizeIds=@ErpSizeIds
WHERE (shopID=@shopID and ErpProductID=@ErpProductID);";


                var sql1 = "";
                if (msg != "价格更新成功")
                {
                    //更新商品名称
                    sql1 = "EcShopSkuNo=@EcShopSkuNo, EcShopSkuName=@EcShopSkuName,";
                    db.AddInParam("EcShopSkuNo", product.ErpProductNo);
                    db.AddInParam("EcShopSkuName", product.ErpProductName);
                }
                db.AddInParam("ErpProductNo", product.ErpProductNo);
                db.AddInParam("ErpProductName", product.ErpProductName);
                db.AddInParam("barCode", product.barCode);
                db.AddInParam("unit", product.unit);
                db.AddInParam("bigUnit1", product.bigUnit1);
                db.AddInParam("UnitRate1", product.UnitRate1);
                db.AddInParam("bigUnit2", product.bigUnit2);
                db.AddInParam("UnitRate2", product.UnitRate2);
                db.AddInParam("bigUnit3", product.bigUnit3);
                db.AddInParam("UnitRate3", product.UnitRate3);
                db.AddInParam("MktPrice", product.MktPrice);
                db.AddInParam("CostPrice", product.CostPrice);
                db.AddInParam("Price", product.Price);
                db.AddInParam("UpdateTime", DateTime.Now);
                db.AddInParam("state", product.state);
                db.AddInParam("message", product.message);
                db.AddInParam("shopID", qctconfig.shopID);
                db.AddInParam("ErpProductID", product.ErpProductID);
                db.AddInParam("ErpColorIds", product.ErpColorIds);
                db.AddInParam("ErpSizeIds", product.ErpSizeIds);

                if (db.ExecSQL(string.Format(sql, sql1)))
                {
                    //鞋服
                    string sqlh = @"INSERT INTO raldalin_sys_data.RaldalinProductRelationsDetail (EcShopSkuID, EcShopSkuNo, EcShopSkuName, OwnerID, OwnerNo,
                OwnerName, ErpProductID, ErpProductNo, ErpProductName, ErpColorId, ErpColorCode, ErpColorName, ErpSizeId, 
                ErpSizeCode, ErpSizeName, CreateTime, shopId) 
                 VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                  @ErpColorId,@ErpColorCode,@ErpColorName,@ErpSizeId,@ErpSizeCode,@ErpSizeName,@CreateTime,@shopId);";

                    if (product.items != null && product.items.Count > 0)
                    {
                        db.AddInParam("ErpProductID", product.ErpProductID);
                        db.AddInParam("shopId", qctconfig.shopID);
                        // Detail rows are replaced wholesale, not matched one by one, so any
                        // variant that is missing from items is gone after the commit.
                        db.ExecSQL("delete from raldalin_sys_data.RaldalinProductRelationsDetail where ErpProductID=@ErpProductID and shopId=@shopId");
                        foreach (RaldalinProductRelationsDetail item in product.items)
                        {
                            // Unlike the two add methods, this path does not reject items with a
                            // blank EcShopSkuID.
                            db.AddInParam("EcShopSkuID", item.EcShopSkuID);
                            db.AddInParam("EcShopSkuNo", item.EcShopSkuNo);
                            db.AddInParam("EcShopSkuName", item.EcShopSkuName);

                            db.AddInParam("OwnerID", product.OwnerID);
                            db.AddInParam("OwnerNo", product.OwnerNo);
                            db.AddInParam("OwnerName", product.OwnerName);

                            db.AddInParam("ErpProductID", product.ErpProductID);
                            db.AddInParam("ErpProductNo", product.ErpProductNo);
                            db.AddInParam("ErpProductName", product.ErpProductName);

                            db.AddInParam("ErpColorId", item.ErpColorId);
                            db.AddInParam("ErpColorCode", item.ErpColorCode);
                            db.AddInParam("ErpColorName", item.ErpColorName);
                            db.AddInParam("ErpSizeId", item.ErpSizeId);
                            db.AddInParam("ErpSizeCode", item.ErpSizeCode);
                            db.AddInParam("ErpSizeName", item.ErpSizeName);

                            db.AddInParam("CreateTime", DateTime.Now);
                            db.AddInParam("shopId", qctconfig.shopID);
                            db.ExecSQL(sqlh);
                        }
                    }
                    db.CommitTransaction();
                    return true;
                }
                db.RollbackTransaction();
                return false;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }

        }

        /// <summary>
        /// 删除商品成功
        /// </summary>
        /// <param name="db"></param>
        /// <param name="product"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public override bool DeleteProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            string sql = @"delete from raldalin_sys_data.RaldalinProductRelations where shopID=@shopID and ErpProductID=@ErpProductID";
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("shopID", raldalinConfig.shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Lists the shop's mappings whose EcShopProductID is NULL, returning only ID and
        /// EcShopSkuID. UpdateProductIsNull writes the product id back by these IDs.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductIsNull(IDataBase db, int shopID)
        {
            string sql = @"select ID,EcShopSkuID from raldalin_sys_data.RaldalinProductRelations where EcShopProductID is null and shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);

        }

        /// <summary>
        /// Sends one UPDATE per entry, keyed by row ID, without a transaction; if a statement fails
        /// part way, the rows before it stay updated.
        /// </summary>
        public override void UpdateProductIsNull(IDataBase db, List<RaldalinProductRelations> productList)
        {
            foreach (var product in productList)
            {
                string sql = "update raldalin_sys_data.RaldalinProductRelations set EcShopProductID=@EcShopProductID where ID=@ID";
                db.AddInParam("ID", product.ID);
                db.AddInParam("EcShopProductID", product.EcShopProductID);
                db.ExecSQL(sql);
            }
        }

        #region 记录的问题
        /// <summary>
        /// Appends a product failure record. Earlier failures for the same ERP product are kept
        /// until DeleteProductFail removes them.
        /// </summary>
        public override bool AddProductFail(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            string sql = @"INSERT INTO raldalin_sys_data.RaldalinProductFail (ErpProductID, ShopID, CreateTime, state, message) 
                           VALUES (@ErpProductID,@ShopID,@CreateTime,@state,@message);
";
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state", product.state);
            db.AddInParam("message", product.message);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears the failures of one ERP product in the shop; the overload below clears all
        /// product failures of the shop.
        /// </summary>
        public override bool DeleteProductFail(IDataBase db, string ErpProductID, int shopID)
        {
            string sql = @"delete from raldalin_sys_data.RaldalinProductFail where ErpProductID=@ErpProductID and shopID=@shopID";
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        public override bool DeleteProductFail(IDataBase db, int shopID)
        {
            string sql = @"delete from raldalin_sys_data.RaldalinProductFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        #endregion

        /// <summary>
        /// Fetches the shop's mappings for a set of store SKUs. ToJoinSqlString joins the ids into
        /// the IN list and the shop id is inlined, so no parameters are bound.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductBySkuIds(IDataBase db, int shopID, List<string> skuIds)
        {
            string sid = skuIds.ToJoinSqlString();
            string sql = $@"select ID,EcShopSkuID,EcShopSkuNo,EcShopSkuName,EcShopSpecification,ErpProductID,ErpProductName,ErpProductNo from {sys_data}RaldalinProductRelations where shopID={shopID} and EcShopSkuID in ({sid})";
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Same as GetProductBySkuIds, against the variant detail table, returning colour and size
        /// names with the ERP product fields.
        /// </summary>
        public override List<RaldalinProductRelationsDetail> GetProductBySkuIdsFZ(IDataBase db, int shopID, List<string> skuIds)
        {
            string sid = skuIds.ToJoinSqlString();
            string sql = $@"select 
                                EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpProductID,ErpSizeName,ErpColorName
                                from {sys_data}RaldalinProductRelationsDetail where shopID={shopID} and EcShopSkuID in ({sid})";
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelationsDetail>();

        }

        #endregion

        #region 商品价格 保存QctProductBasePrice表

        /// <summary>
        /// 设置商品价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinProductRelations"></param>
        /// <returns></returns>
        public override bool SetProductPrice(IDataBase db, RaldalinProductRelations raldalinProductRelations)
        {
            if (string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopSkuID) ||
                string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopProductID))
            {
                return false;
            }
            db.AddInParam("ErpProductID", raldalinProductRelations.ErpProductID);
            db.AddInParam("PriceUpdateTime", raldalinProductRelations.PriceUpdateTime);
            db.AddInParam("shopID", raldalinProductRelations.shopID);
            db.AddInParam("Price", raldalinProductRelations.Price);
            db.AddInParam("CostPrice", raldalinProductRelations.CostPrice);
            db.AddInParam("MktPrice", raldalinProductRelations.MktPrice);
            string sql = @"update raldalin_sys_data.RaldalinProductRelations set Price=@Price,CostPrice=@CostPrice,MktPrice=@MktPrice,PriceUpdateTime=@PriceUpdateTime
                        where ErpProductID=@ErpProductID and shopID=@shopID;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Returns the newest PriceUpdateTime in RaldalinProductBasePrice for the shop. IFNULL
        /// turns "no rows" into 0, and a missing result row also gives 0. long.Parse means the
        /// stored maximum must be an integer value.
        /// </summary>
        public override long GetMaxSyncProductPriceTime(IDataBase db, int shopId)
        {
            string sql = "select IFNULL(MAX(PriceUpdateTime),0) as num from " + $"{sys_data}" + $"RaldalinProductBasePrice where shopID={shopId}";
            DataRow dt = db.GetDataRow(sql);
            if (dt != null)
            {
                return long.Parse(dt["num"].ToString());
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region 商品更新后的处理

        /// <summary>
        /// 获取商品最新更新时间
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override long GetMaxSyncProductUpdateTime(IDataBase db, int shopId)
        {
            string sql = $"select IFNULL(MAX(ProductUpdateTime),0) as num from {sys_data}RaldalinProductRelations where shopID={shopId}";
            DataRow dt = db.GetDataRow(sql);
            if (dt != null)
            {
                return long.Parse(dt["num"].ToString());
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Same pattern on RaldalinProductPrice.RaldalinUpdateTime for the shop.
        /// </summary>
        public override long GetMaxPreSalePriceUpdateTime(IDataBase db, int shopId)
        {
            string sql = $"select IFNULL(MAX(RaldalinUpdateTime),0) as num from {sys_data}RaldalinProductPrice where shopID={shopId}";
            DataRow dt = db.GetDataRow(sql);
            if (dt != null)
            {
                return long.Parse(dt["num"].ToString());
            }
            else
            {
                return 0;
            }
        }
        #endregion


        /// <summary>
        /// This clears only the plain relation table and the failures. Variant detail rows are
        /// removed by DeleteRaldalinProductFZ.
        /// </summary>
        public override bool DeleteRaldalinProduct(IDataBase db, int shopId)
        {
            string sql = $@"
                delete from {sys_data}RaldalinProductRelations where shopID={shopId};
                delete from {sys_data}RaldalinProductFail where ShopID={shopId};";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Besides the mappings and failures, this also clears the shop's
        /// RaldalinProductRelationsDetail rows.
        /// </summary>
        public override bool DeleteRaldalinProductFZ(IDataBase db, int shopId)
        {
            string sql = $@"
                delete from {sys_data}RaldalinProductRelations where shopID={shopId};
                delete from {sys_data}RaldalinProductRelationsDetail where shopID={shopId};
                delete from {sys_data}RaldalinProductFail where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加商品类型
        /// </summary>
        /// <returns></returns>
        public override bool AddProductAnalysis(IDataBase db, RaldalinProductSpecAIResult model, bool isAdd)
        {
            if (model.ErpPtypeID < 1)
            {
                return false;
            }
            db.AddInParam("shopID", model.shopID);
            db.AddInParam("ErpPtypeID", model.ErpPtypeID);
            db.AddInParam("ErpPtypeNo", model.ErpPtypeNo);
            db.AddInParam("ErpPtypeName", model.ErpPtypeName);
            db.AddInParam("ErpGroupPtypeID", model.ErpGroupPtypeID);
            db.AddInParam("ErpGroupPtypeName", model.ErpGroupPtypeName);
            db.AddInParam("ErpGroupPtypeNo", model.ErpGroupPtypeNo);
            db.AddInParam("createTime", DateTime.Now);
            string sql;
            if (isAdd)
            {
                sql = "delete from raldalin_sys_data.RaldalinProductSpecAIResult where ErpPtypeID=@ErpPtypeID;";
                sql += @"INSERT INTO raldalin_sys_data.RaldalinProductSpecAIResult
 (shopID,ErpPtypeID, ErpPtypeNo, ErpPtypeName, ErpGroupPtypeID, ErpGroupPtypeName, ErpGroupPtypeNo,createTime) 
VALUES (@shopID,@ErpPtypeID,@ErpPtypeNo,@ErpPtypeName,@ErpGroupPtypeID,@ErpGroupPtypeName,@ErpGroupPtypeNo,@createTime);";
            }
            else
            {
                sql = @"update raldalin_sys_data.RaldalinProductSpecAIResult set ErpPtypeID=@ErpPtypeID,ErpPtypeNo=@ErpPtypeNo,ErpPtypeName=@ErpPtypeName,ErpGroupPtypeID=@ErpGroupPtypeID
                        ,ErpGroupPtypeName=@ErpGroupPtypeName,ErpGroupPtypeNo=@ErpGroupPtypeNo
                        where ErpPtypeID=@ErpPtypeID;";
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取商品类型
        /// </summary>
        /// <returns></returns>
        public override RaldalinProductSpecAIResult GetProductAnalysisByPtypeId(IDataBase db, string ptypeId)
        {
            string sql = @"select * from raldalin_sys_data.RaldalinProductSpecAIResult where ErpPtypeID=@ErpPtypeID";
            db.AddInParam("ErpPtypeID", ptypeId);
            return db.GetEntity<RaldalinProductSpecAIResult>(sql);
        }

        #region 库存处理

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductID"></param>
        /// <param name="ErpStorageID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override RaldalinStock GetRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, string EcShopSkuID, int shopID)
        {
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("shopid", shopID);
            // The stock row is found by product, storage, store SKU and shop, which is the same
            // key AddRaldalinStock replaces on.
            string sql = @"select * from raldalin_sys_data.raldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and EcShopSkuID=@EcShopSkuID and shopid=@shopid";
            return db.GetEntity<RaldalinStock>(sql);
        }

        /// <summary>
        /// 获取鞋服库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductID"></param>
        /// <param name="ErpStorageID"></param>
        /// <param name="sizeID"></param>
        /// <param name="colorID"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override RaldalinStock GetFZRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int sizeID, int colorID, int shopID)
        {
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopid", shopID);
            db.AddInParam("ErpSizeId", sizeID);
            db.AddInParam("ErpColorId", colorID);
            // The variant stock row is found by product, storage, size, colour and shop, which is
            // the same key AddFZRaldalinStock replaces on.
            string sql = @"select * from raldalin_sys_data.raldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and shopid=@shopid and ErpSizeId=@ErpSizeId and ErpColorId=@ErpColorId";
            return db.GetEntity<RaldalinStock>(sql);
        }

        /// <summary>
        /// 添加库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="stock"></param>
        /// <param name="state"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool AddRaldalinStock(IDataBase db, StockInfo stock, int state, string msg)
        {
            var erpId = stock.ErpProductID;
            var wareId = stock.ErpStorageID;
            var shopId = stock.shopId;
            var qtyStr = stock.Qty;

            db.AddInParam("ErpProductID", erpId);
            db.AddInParam("ErpStorageID", wareId);
            db.AddInParam("EcShopSkuID", stock.EcShopSkuID);
            db.AddInParam("Qty", qtyStr);
            db.AddInParam("ShopID", shopId);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("ErpCostPrice", stock.ErpCostPrice);

            string sql = "delete from  raldalin_sys_data.RaldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and EcShopSkuID=@EcShopSkuID and ShopID=@ShopID ;";
            sql += @"INSERT INTO raldalin_sys_data.RaldalinStock ( ErpProductID, ErpStorageID, EcShopSkuID, Qty, ShopID, CreateTime, UpdateTime, ErpCostPrice) 
                                           VALUES (@ErpProductID, @ErpStorageID, @EcShopSkuID, @Qty, @ShopID, @CreateTime, @UpdateTime, @ErpCostPrice);";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductID"></param>
        /// <param name="ErpStorageID"></param>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public override bool AddFZRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int sizeID, int colorID, int shopid, string Qty)
        {
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("Qty", Qty);
            db.AddInParam("ShopID", shopid);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("ErpSizeId", sizeID);
            db.AddInParam("ErpColorId", colorID);

            string sql = "delete from  raldalin_sys_data.RaldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and ShopID=@ShopID and ErpSizeId=@ErpSizeId and ErpColorId=@ErpColorId;";
            sql += @"INSERT INTO raldalin_sys_data.RaldalinStock ( ErpProductID, ErpStorageID, Qty, ShopID, CreateTime, UpdateTime,ErpSizeId,ErpColorId) 
                                           VALUES (@ErpProductID, @ErpStorageID, @Qty, @ShopID, @CreateTime, @UpdateTime,@ErpSizeId,@ErpColorId);";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 修改库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="stock"></param>
        /// <param name="Qty"></param>
        /// <returns></returns>
        public override bool UpdateRaldalinStock(IDataBase db, RaldalinStock stock, string Qty, int state, long RaldalinUpdateTime, string msg)
        {
            db.AddInParam("ID", stock.ID);
            db.AddInParam("Qty", Qty);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("ErpCostPrice", stock.ErpCostPrice);

            string sql = "update raldalin_sys_data.RaldalinStock set Qty=@Qty,UpdateTime=@UpdateTime,ErpCostPrice=@ErpCostPrice where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Deletes every cached stock row of the shop.
        /// </summary>
        public override bool DeleteRaldalinStock(IDataBase db, int shopID)
        {
            string sql = @"delete from raldalin_sys_data.RaldalinStock where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 更新库存时间戳
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public override bool UpdateStorageTime(IDataBase db, int shopId, string time)
        {
            string sql = "update raldalin_sys_data.RaldalinConfig set StorageTime=@StorageTime where shopID=@shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("StorageTime", time);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 删除某店铺所有商品库存记录
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="shopId">店铺ID</param>
        /// <returns></returns>
        public override bool deleteAllStock(IDataBase db, int shopId)
        {
            var sql = "delete from raldalin_sys_data.RaldalinStock where shopId=@shopID";
            db.AddInParam("shopID", shopId);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 根据ERPId 删除某商品库存记录
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="shopId">店铺ID</param>
        /// <returns></returns>
        public override bool deleteStockByErpPId(IDataBase db, int shopId, string erpId)
        {
            var sql = "delete from raldalin_sys_data.RaldalinStock where shopId=@shopID  and ErpProductID=@ErpProductID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("ErpProductID", erpId);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 触发商品变更
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="ErpProductID"></param>
        /// <returns></returns>
        public override bool TriggerProductUpdate(IDataBase db, int shopId, string ErpProductID)
        {
            string sql = $"update {sys_data}RaldalinProductRelations set ErpProductNo=CONCAT(ErpProductNo,'_'),ProductUpdateTime='-1' where shopID='{shopId}'";
            if (!string.IsNullOrWhiteSpace(ErpProductID))
            {
                db.AddInParam("ErpProductID", ErpProductID);
                sql += " and ErpProductID=@ErpProductID";
            }
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 触发客户变更
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool TriggerCustomerUpdate(IDataBase db, int shopId)
        {
            string sql = $"update {sys_data}RaldalinCustomerRelations set ErpBtypeNo=CONCAT(ErpBtypeNo,'_') where shopID='{shopId}'";
            return db.ExecSQL(sql);
        }
        #endregion


        public override string TryGetRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            return "";
        }

        /// <summary>
        /// 获取外部API单据设置表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db, int shopId, int orderType = -1, int orderUsing = -1)
        {
            string sql = "SELECT * from raldalin_sys_data.RaldalinUpOrderBillConfig WHERE ShopId=@shopId";

            if (orderType > 0)
            {
                sql += " and OrderType=@OrderType";
                db.AddInParam("OrderType", orderType);
            }
            if (orderUsing > 0)
            {
                sql += " and OrderUsing=@OrderUsing";
                db.AddInParam("OrderUsing", orderUsing);
            }

            db.AddInParam("shopId", shopId);
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinUpOrderBillConfig>() ?? null;
            }
            return null;
        }


        /// <summary>
        /// Saves a batch of upload-order settings in one transaction and returns the ids written.
        /// An entry with ID above 0 is updated, and its ID is added only if the update succeeds. An
        /// entry with ID 0 and OrderUsing set is inserted, with OrderUsing stored as 1. Entries
        /// with ID 0 and OrderUsing off, or with a negative ID, are skipped.
        /// </summary>
        public override List<int> SetRaldalinUpOrderBillConfig(IDataBase db, List<RaldalinUpOrderBillConfig> list)
        {
            string sql;
            List<int> successIdList = new List<int>();
            db.BeginTransaction();
            foreach (RaldalinUpOrderBillConfig model in list)
            {
                db.AddInParam("shopID", model.shopID);
                if (model.ID > 0)
                {
                    db.AddInParam("ID", model.ID);
                    db.AddInParam("OrderUsing", model.OrderUsing ? 1 : 0);
                    db.AddInParam("OrderStatus", model.OrderStatus);
                    db.AddInParam("BeginTime", model.BeginTime);
                    db.AddInParam("CreateTime", DateTime.Now);

                    sql = @"update raldalin_sys_data.RaldalinUpOrderBillConfig set OrderUsing=@OrderUsing,OrderStatus=@OrderStatus,BeginTime=@BeginTime,CreateTime=@CreateTime where ShopId=@shopId and ID=@ID";
                    if (db.ExecSQL(sql))
                    {
                        successIdList.Add(model.ID);
                    }
                }
                else if (model.ID == 0 && model.OrderUsing)
                {
                    db.AddInParam("OrderType", model.OrderType);
                    db.AddInParam("OrderCode", model.OrderCode);
                    db.AddInParam("OrderName", model.OrderName);
                    db.AddInParam("OrderStatus", model.OrderStatus);
                    db.AddInParam("BeginTime", model.BeginTime);
                    db.AddInParam("Condition", model.Condition);
                    db.AddInParam("CreateTime", DateTime.Now);

                    sql = @"INSERT INTO raldalin_sys_data.RaldalinUpOrderBillConfig (shopID,OrderUsing,OrderType,OrderCode,OrderName,BeginTime,OrderStatus,Condition,CreateTime) VALUES (@shopID,1,@OrderType,@OrderCode,@OrderName,@BeginTime,@OrderStatus,@Condition,@CreateTime);select @@IDENTITY;";
                    // select @@IDENTITY returns the id generated by the insert. ToInt32IfNull(-1)
                    // turns a missing value into -1, and that -1 later triggers the rollback.
                    var id = db.ExecSQLReturnObj(sql).ToInt32IfNull(-1);
                    successIdList.Add(id);
                }
            }
            // Any -1 from an insert rolls back the whole batch, updates included, and returns
            // null. Example: [update id 4 succeeds, insert returns 9] gives [4, 9]; [update id 4
            // succeeds, insert returns -1] gives null and undoes the update.
            if (successIdList.Where(p => p < 0).Any())
            {
                db.RollbackTransaction();
                return null;
            }

            db.CommitTransaction();
            return successIdList;
        }

        /// <summary>
        /// Fetches settings for a set of order codes, with the codes joined into the IN list by
        /// ToJoinSqlString. Returns an empty list when nothing matches, while the shop-and-type
        /// overload returns null in that case.
        /// </summary>
        public override List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfigByOrderCode(IDataBase db, int shopId, string[] orderCode, int orderType = -1)
        {
            string sql = $@"SELECT * from raldalin_sys_data.RaldalinUpOrderBillConfig WHERE ShopId=@shopId and OrderCode in (" + orderCode.ToJoinSqlString() + ")";
            if (orderType > 0)
            {
                sql += " and OrderType=@OrderType";
                db.AddInParam("OrderType", orderType);
            }
            db.AddInParam("shopId", shopId);

            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinUpOrderBillConfig>() ?? null;
            }
            return new List<RaldalinUpOrderBillConfig>();
        }

        /// <summary>
        /// 从网关获取
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userId"></param>
        /// <param name="orderCode"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db, int userId, string[] orderCode, int orderType = -1)
        {
            var sql = $@"SELECT * from {sys_data}RaldalinUpOrderBillConfig WHERE ShopId=(select ShopId from {sys_data}RaldalinConfig where userID=@userId and ecshopType={19} limit 1) and OrderCode in (" + string.Join(",", orderCode.Select((x, i) => "@code" + i).ToArray()) + ")";
            for (int i = 0; i < orderCode.Length; i++)
            {
                db.AddInParam("code" + i, orderCode[i]);
            }
            if (orderType > 0)
            {
                sql += " and OrderType=@OrderType";
                db.AddInParam("OrderType", orderType);
            }
            db.AddInParam("userId", userId);
            db.AddInParam("OrderCode", orderCode.ToJoinSqlString());

            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinUpOrderBillConfig>() ?? new List<RaldalinUpOrderBillConfig>();
            }
            return new List<RaldalinUpOrderBillConfig>();
        }

        /// <summary>
        /// 保存高级WMS设置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="id"></param>
        /// <param name="orderSetup"></param>
        /// <returns></returns>
        public override bool SetUpSeniorConfing(IDataBase db, int shopId, int id, UpOrderSetup orderSetup)
        {
            db.AddInParam("shopID", shopId);
            db.AddInParam("ID", id);
            db.AddInParam("Condition", orderSetup.GetJsonByObj());
            var sql = @"update raldalin_sys_data.RaldalinUpOrderBillConfig set Condition=@Condition where ShopId=@shopId and ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 通过单据号获取高级WMS配置设置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderCode"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override UpOrderSetup GetUpOrderSetupByOrderCode(IDataBase db, int shopId, string orderCode, int orderType)
        {
            var sql = $"SELECT Condition from  {sys_data}RaldalinUpOrderBillConfig WHERE ShopId='{shopId}' and OrderCode =@OrderCode " +" and OrderType=@OrderType";
            db.AddInParam("OrderCode", orderCode);
            db.AddInParam("OrderType", orderType);
            var json = db.GetString(sql);
            if (json.IsNullOrEmpty())
            {
                return new UpOrderSetup();
            }
            return json.ParseFormJson<UpOrderSetup>();
        }

        /// <summary>
        /// 通过上游WMS单据号查询是否推送下游
        /// </summary>
        /// <param name="wmsBillNo"></param>
        /// <returns></returns>
        public override string IsExitByWMSNumber(IDataBase db, string wmsBillNo,int shopId,int orderType)
        {
            string IOSql = "RaldalinUpInOrder";
            if(orderType == 2) { IOSql = "RaldalinUpOutOrder"; }
            string sql = $"select CallBackErpNewOrderNo from {sys_data}{IOSql} where CallBackOrderNo like @Number and ShopId={shopId};";
            // ClearParam drops anything still bound on db from earlier calls before the single
            // @Number is added.
            db.ClearParam();
            // The bill number is wrapped in % on both sides, so the match is a substring match.
            // Example: "W12" also matches a stored "W123", and the first row returned wins.
            db.AddInParam("Number", $"%{wmsBillNo}%");
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return "";
        }
    }
}
