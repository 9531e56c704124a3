/*
 * Reads and writes a shop's sync settings and the SQL Server tables that map shop-side customers,
 * storages, suppliers, employees, salesmen, price types and products to ERP records, plus stock,
 * base-price and order-upload rows. Most methods register named values with db.AddInParam and then
 * run one statement or batch through ExecSQL, GetDataTable, GetDataRow, GetString or GetEntity, so
 * the values registered just before a call feed that call. Many mappings are saved as a delete
 * followed by an insert in one batch, scoped by shop ID, so saving again replaces rows. Product
 * mapping writes then call ClearStockPriceSql, and the multi-spec product methods run inside a
 * transaction on the same IDataBase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Model.ShopProduct;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    /// <summary>
    /// Implements the RaldalinDal contract from InterFace with no instance fields beyond constants,
    /// so everything a call needs comes from its arguments and the IDataBase it receives, including
    /// whatever parameters are already registered on that IDataBase.
    /// </summary>
    public class RaldalinDal : InterFace.RaldalinDal
    {
        /// <summary>
        /// Public byte constants for callers; the values are 1 to 5 for the B, D, E, P and K names
        /// and 10 for the S name, and no method in this class reads them.
        /// </summary>
        public const byte BtypeItemClassID = 1;
        public const byte DtypeItemClassID = 2;
        public const byte EtypeItemClassID = 3;
        public const byte PtypeItemClassID = 4;
        public const byte KtypeItemClassID = 5;
        public const byte StypeItemClassID = 10;

        /// <summary>
        /// 获取对接中信息
        /// </summary>
        public override DataRow GetSyncCount(IDataBase db, int shopId)
        {
            // One SELECT with seven scalar subqueries returns a single row of per-shop counts;
            // callers must read the columns by the aliases written here, including the
            // CutomerCount spelling. The shop ID is an int, so it is written straight into the
            // text; each count is 0 when the shop has no rows in that table.
            string sql = $@"
                    select 
                    (select COUNT(0) from {Common.Param.ServerDataBaseName}RaldalinPriceTrace where ShopID={shopId}) as PriceCount,
                    (select COUNT(0) from {Common.Param.ServerDataBaseName}RaldalinCustomerRelations where shopID={shopId}) as CutomerCount,
                    (select COUNT(0) from {Common.Param.ServerDataBaseName}RaldalinProductRelations where shopID={shopId}) as productCount,
                    (select COUNT(0) from {Common.Param.ServerDataBaseName}RaldalinStorageRelations where shopID={shopId}) as StorageCount,
                    (select COUNT(0) from {Common.Param.ServerDataBaseName}RaldalinSupplierRelations where shopID={shopId}) as SupplierCount,
                    (select COUNT(0) from {Common.Param.ServerDataBaseName}RaldalinEmployeeRelations where shopID={shopId}) as EmployeeCount,
                    (select COUNT(0) from {Common.Param.ServerDataBaseName}RaldalinStock where ShopID={shopId}) as StockCount";

            // GetDataRow hands back the single row produced by the subquery SELECT.
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 清除客户信息
        /// </summary>
        public override bool DeleteRaldalinCustomer(IDataBase db, int shopId)
        {
            // Both deletes run as one batch, removing the shop's customer mappings and its logged
            // customer failures; RaldalinCustomerSelect is not touched here.
            var sql = $@"
                delete from {Common.Param.ServerDataBaseName}RaldalinCustomerRelations where shopID={shopId};
                delete from {Common.Param.ServerDataBaseName}RaldalinCustomerFail where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        /// <summary>
        ///  清空员工缓存
        /// </summary>
        public override bool DeleteRaldalinEmployee(IDataBase db, int shopId)
        {
            // Clears four per-shop tables in one batch: employee failures, employee mappings,
            // salesman mappings and the customer-salesman upload log, so salesman links go
            // together with employee links.
            var sql = $@"
                delete from {Common.Param.ServerDataBaseName}RaldalinEmployeeFail where shopID={shopId};
                delete from {Common.Param.ServerDataBaseName}RaldalinEmployeeRelations where ShopID={shopId};
                delete from {Common.Param.ServerDataBaseName}RaldalinEmployeeSalesManRelations where ShopID={shopId};
                delete from {Common.Param.ServerDataBaseName}RaldalinCustomerSalesManRelationUploadLog where ShopID={shopId};";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 清除供应商信息
        /// </summary>
        public override bool DeleteRaldalinSupplier(IDataBase db, int shopId)
        {
            // Removes the shop's supplier failure log and supplier mappings in one batch.
            var sql = $@"
                delete from {Common.Param.ServerDataBaseName}RaldalinSupplierFail where shopID={shopId};
                delete from {Common.Param.ServerDataBaseName}RaldalinSupplierRelations where ShopID={shopId};";
            return db.ExecSQL(sql);
        }
        /// <summary>
        ///  清除仓库信息
        /// </summary>
        public override bool DeleteRaldalinStorage(IDataBase db, int shopId)
        {
            // Removes the shop's storage failure log and storage mappings in one batch.
            var sql = $@"
                delete from {Common.Param.ServerDataBaseName}RaldalinStorageFail where shopID={shopId};
                delete from {Common.Param.ServerDataBaseName}RaldalinStorageRelations where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 将Byte[] sql时间转为字符串TimeSpan
        /// </summary>
        /// <param name="objTs"></param>
        /// <returns></returns>
        public override string ConvertToTimeSpanString(object objTs)
        {
            // The argument is expected to be a byte array such as a SQL rowversion;
            // BitConverter.ToString yields dash-separated hex pairs, so bytes 00 00 00 00 00 00 07
            // D1 become "00-00-00-00-00-00-07-D1" and then "0x00000000000007D1" once dashes are
            // removed and the prefix added. A non-array argument gives null, which
            // BitConverter.ToString rejects with ArgumentNullException.
            var settStamp = objTs as Byte[];
            return "0x" + BitConverter.ToString(settStamp).Replace("-", "");
        }

        /// <summary>
        /// 读取当前table的TimeSpan时间戳
        /// </summary>
        public override string GetDBTS(IDataBase db, string table = "")
        {
            // @@DBTS is the database-wide last rowversion value, not a per-table one; GetDBTS
            // turns it into the 0x hex text produced by ConvertToTimeSpanString.
            var sql = "SELECT @@DBTS";
            if (!string.IsNullOrEmpty(table))
            {
                // Selecting from a table returns @@DBTS once per row and top 1 keeps a single
                // value, so this form only yields a value when the table has at least one row.
                sql = "SELECT top 1 @@DBTS from  " + table;
            }
            return ConvertToTimeSpanString(db.GetBytes(sql));
        }
        public override RaldalinConfig GetRaldalinConfig(IDataBase db, string shopID)
        {
            // A null db is rejected before any parameter is registered; shopID arrives here as a
            // string, unlike the int used by most other methods.
            if (db == null) { throw new ArgumentNullException("db"); }
            db.AddInParam("shopID", shopID);
            string sql = "select * from raldalin_sys_data..RaldalinConfig where shopID=@shopID";
            // The table is converted to one RaldalinConfig through ToEntity with the
            // ColumnToOjbect mapping.
            return db.GetDataTable(sql).ToEntity<RaldalinConfig>(ColumnToOjbect);
        }
        /// <summary>
        /// 更新现金流水标识数
        /// </summary>
        public override bool updatePriceTraceIndexPage(IDataBase db, int shopId, int indexPage)
        {
            // Stores the page index that the price-trace sync has reached, keyed by shop;
            // parameters are named, so registering them after the SQL text is built makes no
            // difference.
            var sql = $@"update raldalin_sys_data..RaldalinConfig set PriceTraceIndexPage=@PriceTraceIndexPage where shopID=@shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("PriceTraceIndexPage", indexPage);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 更新现金流水时间
        /// </summary>
        public override bool UpdatePriceTraceTime(IDataBase db, int shopId, string time)
        {
            // The update stores the new price-trace time for the shop; the text is built first so
            // the optional delete can be appended to the same batch.
            var sql = $@"update raldalin_sys_data..RaldalinConfig set PriceTraceTime=@PriceTraceTime where shopID=@shopID;";

            // An empty time or "0" also removes every RaldalinPriceTrace row for the shop; with
            // time "0" the batch is the update followed by the delete, both reading @shopID.
            if (string.IsNullOrEmpty(time) || time == "0")
            {
                sql += $@"DELETE from {Common.Param.ServerDataBaseName}RaldalinPriceTrace where ShopID=@shopID;";
            }
            db.AddInParam("shopID", shopId);

            db.AddInParam("PriceTraceTime", time);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 更新系统权限
        /// </summary>
        public override bool UpdateConfigAuthority(IDataBase db, int shopId, string authority)
        {
            // Replaces only the Authority column of the shop's config row; other settings stay as
            // they are.
            var sql = $@"update raldalin_sys_data..RaldalinConfig set Authority=@Authority 
                        where shopID=@shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("Authority", authority);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 更新用户基本信息
        /// </summary>
        public override bool addConfig(IDataBase db, RaldalinConfig model)
        {
            // Upsert of the shop's config row. The count query runs before any AddInParam call
            // here, so the parameters registered below are consumed by the update or insert chosen
            // afterwards.
            string sql = "";
            var count = db.GetInt32($"select count(0) from {Common.Param.ServerDataBaseName}RaldalinConfig where shopId={model.shopID}");
            // With an existing row the update rewrites identity, key, token and ERP fields but
            // leaves extCfg as stored; only the insert branch writes extCfg, even though @extCfg
            // is registered in both cases.
            if (count > 0)
            {
                sql = $@"update raldalin_sys_data..RaldalinConfig set 
                        userID=@userID,userName=@userName,shopID=@shopID,shopName=@shopName,shopUrl=@shopUrl,
                   appKey=@appKey,appSecret=@appSecret,AccessToken=@AccessToken,ErpCode=@ErpCode,ErpName=@ErpName,Authority=@Authority,
                   ecshopType=@ecshopType 
                        where shopID=@shopID";
            }
            else
            {
                // New shops get a row carrying the thirteen listed columns; any other config
                // columns take their table defaults.
                sql = $@"insert into raldalin_sys_data..RaldalinConfig (
                    userID,userName,shopID,shopName,shopUrl,appKey,appSecret,AccessToken,ErpCode,ErpName,extCfg,Authority,ecshopType
                    ) values(
                    @userID,@userName,@shopID,@shopName,@shopUrl,@appKey,@appSecret,@AccessToken,@ErpCode,@ErpName,@extCfg,@Authority,@ecshopType);";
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
            // extCfg is stored as JSON text produced by GetJsonByObj, and the config readers are
            // expected to read it back from that form.
            db.AddInParam("extCfg", model.extCfg.GetJsonByObj());
            db.AddInParam("Authority", model.Authority);
            db.AddInParam("ecshopType", model.ecshopType);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 修改config
        /// </summary>
        public override bool UpdateConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // Full settings save for one shop: the five rec columns, every sync switch, the init
            // flags, IsUpgrade, Authority, the three price-type columns and orderState, all
            // matched to the parameters registered below by name.
            var sql = $@"UPDATE raldalin_sys_data..[RaldalinConfig] 
                              set [Erec] = @Erec,[Brec] = @Brec,[Krec] = @Krec,[Drec] = @Drec,[Srec] = @Srec,
                              isSyncOrder=@isSyncOrder,isSyncOrderCallBack=@isSyncOrderCallBack,isSyncStock=@isSyncStock,extCfg=@extCfg,
                              isSyncProduct=@isSyncProduct,InitProduct=@InitProduct,InitStock=@InitStock,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,IsUpgrade=@IsUpgrade,Authority=@Authority,isSyncUpdateProduct=@isSyncUpdateProduct,
                              isSyncDeleteProduct=@isSyncDeleteProduct,isSyncProductStatus=@isSyncProductStatus,isSyncUpdateStorage=@isSyncUpdateStorage,isSyncDeleteStorage=@isSyncDeleteStorage,
                              isSyncUpdateCustomer=@isSyncUpdateCustomer,isSyncDeleteCustomer=@isSyncDeleteCustomer,isSyncWaveOrder=@isSyncWaveOrder,isSyncBuy=@isSyncBuy,
                              isSyncSupplier=@isSyncSupplier,isSyncUpdateSupplier=@isSyncUpdateSupplier,isSyncDeleteSupplier=@isSyncDeleteSupplier,
                              isSyncEmployee=@isSyncEmployee,isSyncDeleteEmployee=@isSyncDeleteEmployee,isSyncUpdateEmployee=@isSyncUpdateEmployee,
                              PriceType=@PriceType,MktPriceType=@MktPriceType,CostPriceType=@CostPriceType,isSyncProductPrice=@isSyncProductPrice,
                              isSyncProductBasePrice=@isSyncProductBasePrice,orderState = @orderState
                           WHERE([shopID] = @shopID);";
            // Thirty-eight parameters follow, one per placeholder in the statement; a placeholder
            // without a registered value makes the statement fail, so keep both lists in step when
            // adding a column.
            db.AddInParam("Erec", raldalinConfig.Erec);
            db.AddInParam("Brec", raldalinConfig.Brec);
            db.AddInParam("Krec", raldalinConfig.Krec);
            db.AddInParam("Drec", raldalinConfig.Drec);
            db.AddInParam("Srec", raldalinConfig.Srec);
            db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("shopID", raldalinConfig.shopID);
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

        public override bool updateSyncConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // Narrower than UpdateConfig: it rewrites the sync switches and extCfg only, leaving
            // the rec columns, price types, init flags, IsUpgrade, Authority and orderState
            // unchanged.
            var sql = $@"UPDATE raldalin_sys_data..[RaldalinConfig] 
                              set
                              isSyncOrder=@isSyncOrder,
                              isSyncOrderCallBack=@isSyncOrderCallBack,isSyncStock=@isSyncStock,extCfg=@extCfg,
                              isSyncProduct=@isSyncProduct,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,isSyncUpdateProduct=@isSyncUpdateProduct,
                              isSyncDeleteProduct=@isSyncDeleteProduct,isSyncProductStatus=@isSyncProductStatus,isSyncUpdateStorage=@isSyncUpdateStorage,isSyncDeleteStorage=@isSyncDeleteStorage,
                              isSyncUpdateCustomer=@isSyncUpdateCustomer,isSyncDeleteCustomer=@isSyncDeleteCustomer,isSyncWaveOrder=@isSyncWaveOrder,isSyncBuy=@isSyncBuy,
                              isSyncSupplier=@isSyncSupplier,isSyncUpdateSupplier=@isSyncUpdateSupplier,isSyncDeleteSupplier=@isSyncDeleteSupplier,
                              isSyncEmployee=@isSyncEmployee,isSyncDeleteEmployee=@isSyncDeleteEmployee,isSyncUpdateEmployee=@isSyncUpdateEmployee,
                              isSyncProductPrice=@isSyncProductPrice,
                              isSyncProductBasePrice=@isSyncProductBasePrice
                           WHERE([shopID] = @shopID);";
            // Registration order does not matter because each value is bound by name to its
            // placeholder.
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

        public override List<RaldalinExtConfig> GetRaldalinExtConfigList(IDataBase db, int shopId)
        {
            // Loads every extension key/value row for the shop.
            var sql = $@"SELECT * from raldalin_sys_data..RaldalinExtConfig WHERE ShopId=@shopId";
            db.AddInParam("shopId", shopId);
            DataTable dt = db.GetDataTable(sql);
            // An empty result returns null rather than an empty list, so callers must test for
            // null before iterating.
            if (dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinExtConfig>();
            }
            return null;
        }
        /// <summary>
        /// 获取RaldalinExtConfig
        /// </summary>
        public override RaldalinExtConfig GetRaldalinExtConfig(IDataBase db, int shopId, string key)
        {
            // Looks up one extension setting by shop and keyword.
            var sql = $@"SELECT * from raldalin_sys_data..RaldalinExtConfig WHERE ShopId=@shopId and KeyWord=@KeyWord";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            DataTable dt = db.GetDataTable(sql);
            // Returns null when nothing matches; otherwise ToEntity builds a RaldalinExtConfig
            // from the table.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntity<RaldalinExtConfig>();
            }
            return null;
        }

        public override bool DeleteRaldalinExtConfigValue(IDataBase db, int shopId, string key)
        {
            // A null, empty or whitespace key returns false without running any SQL.
            if (string.IsNullOrWhiteSpace(key)) { return false; }
            var sql = $@"delete from raldalin_sys_data..RaldalinExtConfig WHERE ShopId=@shopId and KeyWord=@KeyWord";
            db.AddInParam("shopId", shopId);
            db.AddInParam("KeyWord", key);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 保存扩展配置信息
        /// </summary>
        public override bool SaveExtConfig(IDataBase db, RaldalinExtConfig model)
        {
            // Upsert keyed by ShopId and KeyWord: the select decides between insert and update, so
            // it runs with only the two lookup parameters registered.
            string selectSql = $@" SELECT * FROM raldalin_sys_data..RaldalinExtConfig WHERE ShopId=@shopId AND keyWord=@keyWord ";
            db.AddInParam("shopId", model.ShopId);
            db.AddInParam("keyWord", model.KeyWord);
            DataTable dt = db.GetDataTable(selectSql);

            // Reflection registers each public property returned by GetProperties under its own
            // name and current value, which supplies @KeyWord, @KeyValue, @KeyDesc and @ShopId for
            // whichever write follows; a property added to RaldalinExtConfig becomes a parameter
            // too.
            model.GetType().GetProperties().ToList().ForEach(x =>
            {
                db.AddInParam(x.Name, x.GetValue(model, null));
            });
            // No table or no rows means the key is new for this shop, so a row is inserted.
            if (dt == null || dt.Rows.Count == 0)
            {
                var insSql = $@" INSERT INTO raldalin_sys_data..RaldalinExtConfig(KeyWord,KeyValue,KeyDesc,ShopId) VALUES(@KeyWord,@KeyValue,@KeyDesc,@ShopId)";
                return db.ExecSQL(insSql);
            }
            else
            {
                // An existing key has all four columns rewritten; KeyWord and ShopId are written
                // back with the same values they were matched on.
                var updateSql = $@" UPDATE raldalin_sys_data..RaldalinExtConfig SET KeyWord=@KeyWord,KeyValue=@KeyValue,KeyDesc=@KeyDesc,ShopId=@ShopId WHERE ShopId=@shopId AND keyWord=@keyWord";
                return db.ExecSQL(updateSql);
            }
        }

        /// <summary>
        /// Saves only the stock, product, storage and customer switches and the three price-type
        /// columns for the shop.
        /// </summary>
        public override bool updateAddConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            var sql = $@"UPDATE raldalin_sys_data..[RaldalinConfig] 
                              set 
                              isSyncStock=@isSyncStock,isSyncProduct=@isSyncProduct,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,PriceType=@PriceType,MktPriceType=@MktPriceType,CostPriceType=@CostPriceType
                           WHERE([shopID] = @shopID);";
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

        /// <summary>
        /// 添加客户关系
        /// </summary>
        public override bool SetStoreRelations(IDataBase db, RaldalinCustomerRelations raldalinCustomerRelations, string Type)
        {
            // A store ID below 1 or a blank ERP customer ID returns false before anything is
            // registered or written.
            if (raldalinCustomerRelations.EcShopStoreID < 1 || string.IsNullOrWhiteSpace(raldalinCustomerRelations.ErpBtypeID))
            {
                return false;
            }
            db.AddInParam("EcShopStoreID", raldalinCustomerRelations.EcShopStoreID);
            db.AddInParam("EcShopStoreNo", raldalinCustomerRelations.EcShopStoreNo);
            db.AddInParam("EcShopStoreName", raldalinCustomerRelations.EcShopStoreName);
            db.AddInParam("ErpBtypeID", raldalinCustomerRelations.ErpBtypeID);
            db.AddInParam("ErpBtypeNo", raldalinCustomerRelations.ErpBtypeNo);
            db.AddInParam("ErpBtypeName", raldalinCustomerRelations.ErpBtypeName);
            // CreateTime is taken from the local clock at save time, not from the model.
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("shopID", raldalinCustomerRelations.shopID);
            db.AddInParam("YsTotal", raldalinCustomerRelations.YsTotal);
            db.AddInParam("YfTotal", raldalinCustomerRelations.YfTotal);
            string sql = "";
            // The delete removes any row of this shop that shares either the ERP customer ID or
            // the store ID, keeping the mapping one-to-one: with rows store 5 ↔ B1 and store 7 ↔
            // B2, saving store 5 ↔ B2 deletes both and leaves only the new row.
            sql = $@"delete from  {Common.Param.ServerDataBaseName}[RaldalinCustomerRelations] where( ErpBtypeID=@ErpBtypeID or EcShopStoreID=@EcShopStoreID)  and shopID=@shopID;";
            sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinCustomerRelations]
 ([EcShopStoreID], [EcShopStoreNo], [EcShopStoreName], [ErpBtypeID], [ErpBtypeNo], [ErpBtypeName], [CreateTime],[shopID],YsTotal,YfTotal) 
VALUES (@EcShopStoreID,@EcShopStoreNo,@EcShopStoreName,@ErpBtypeID,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal);";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取未关联店铺客户
        /// </summary>
        /// <returns></returns>
        public override List<StoreInfoDto> GetNoOperationStore(IDataBase db, List<StoreInfoDto> shopStores, int shopId)
        {
            // The shop store IDs are joined into one comma list such as "12,345" and matched with
            // CHARINDEX against the list wrapped in commas, so ",12," is found in ",12,345," while
            // ",1," is not, giving whole-token matches without one parameter per ID.
            string ecShopStoreId = string.Join(",", shopStores.Select(x => x.EcShopStoreID).ToArray());

            // Only non-blank ERP numbers take part in the match.
            var noNullDateErpBtypeNoList = shopStores.Where(x => !x.ErpBtypeNo.IsNullOrWhiteSpace()).Select(x => x.ErpBtypeNo);
            string sqlErpBtypeNo = string.Empty;
            // The ERP-number clause is added only when such numbers exist; with an empty list the
            // pattern would be ",," and rows with a blank ErpBtypeNo would match it.
            if (noNullDateErpBtypeNoList.Any())
            {
                sqlErpBtypeNo = " or CHARINDEX(','+ErpBtypeNo+',',','+@ErpBtypeNo+',') > 0 ";
            }
            //获取已经同步的店铺客户
            var sql = $@"SELECT EcShopStoreID,EcShopStoreNo,EcShopStoreName FROM {Common.Param.ServerDataBaseName}RaldalinCustomerRelations WHERE (CHARINDEX(','+CAST(EcShopStoreID AS nvarchar(100))+',',','+@EcShopStoreID+',') > 0 " + sqlErpBtypeNo + ") AND shopID=@shopID";
            db.AddInParam("EcShopStoreID", ecShopStoreId);
            db.AddInParam("erpBtypeNo", string.Join(",", noNullDateErpBtypeNoList.ToArray()));
            db.AddInParam("shopID", shopId);
            return db.GetDataTable(sql).ToEntitiyList<StoreInfoDto>();
        }
        /// <summary>
        /// 清除已对接店铺
        /// </summary>
        public override bool ClearCustomerRelations(IDataBase db, string ID, int shopId)
        {
            // Deletes by the mapping row's ID alone.
            db.AddInParam("ID", ID);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinCustomerRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清除关闭客户时店铺
        /// </summary>
        public override bool CloseCustomerRelations(IDataBase db, string EcShopStoreID, int shopID)
        {
            // Removes the mapping of one shop store within the shop.
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            db.AddInParam("shopID", shopID);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取已对接店铺客户
        /// </summary>
        public override DataRow CheckEcShopStore(IDataBase db, string EcShopStoreID, int shopID)
        {
            // Returns the mapping row for the store, with both ERP and store columns, so a caller
            // can see which ERP customer the store is bound to.
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            db.AddInParam("shopID", shopID);
            var sql = $@"select Id,ErpBtypeName,ErpBtypeNo,ErpBtypeID,EcShopStoreID,EcShopStoreName,EcShopStoreNo from {Common.Param.ServerDataBaseName}RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID and shopID=@shopID";
            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 获取ERP客户ID
        /// </summary>
        public override string GetErpBtypeID(IDataBase db, string EcShopStoreID)
        {
            // The lookup uses the store ID alone and takes the first matching row's ERP customer
            // ID.
            db.AddInParam("EcShopStoreID", EcShopStoreID);
            //获取erp客户id
            var sql = $@"select top(1) ErpBtypeID from {Common.Param.ServerDataBaseName}RaldalinCustomerRelations where EcShopStoreID=@EcShopStoreID";

            return db.GetString(sql);
        }

        /// <summary>
        /// 进销存客户关联本地失败
        /// </summary>
        public override bool AddBtypeFail(IDataBase db, RaldalinCustomerRelations btype, RaldalinConfig raldalinConfig)
        {
            // Each failure is appended as a new row with no delete beforehand, so repeated
            // failures for one ERP customer accumulate until DeleteBtypeFail removes them.
            string sql = $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinCustomerFail] ([ErpBtypeID], [ShopID], [CreateTime], [state], [message]) 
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
        /// 进销存客户关联本地失败
        /// </summary>
        public override bool DeleteBtypeFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            // Clears the failure rows of one ERP customer within the shop.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinCustomerFail where ErpBtypeID=@ErpBtypeID and shopID=@shopID";
            db.AddInParam("ErpBtypeID", ErpBtypeID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 进销存客户关联本地失败
        /// </summary>
        public override bool DeleteBtypeFail(IDataBase db, int shopID)
        {
            // This overload clears every customer failure row of the shop.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinCustomerFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取同步客户信息
        /// </summary>
        public override QueryListResult<BtypeInfo> GetRaldalinSyncCustomerList(IDataBase db, int shopId, int pageIndex, int pageSize, string keyword)
        {

            // The selected columns are renamed to the BtypeInfo property names so that
            // ToEntitiyList can fill them; the shop ID is an int and is written into the text.
            string sql = $@"select ID, erpCustomerId as BtypeID, erpCustomerNo as BUserCode, ErpCustomerName as BFullName, shopId 
                                from {Common.Param.ServerDataBaseName}RaldalinCustomerSelect where shopId = {shopId} ";

            // A keyword adds a LIKE filter wrapped in percent signs, so "abc" matches any name
            // containing "abc"; any % or _ inside the keyword also acts as a wildcard.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                sql += @" and ErpCustomerName like @ErpCustomerName";
                db.AddInParam("ErpCustomerName", $@"%{keyword}%");
            }
            int dataCount = 0, pageCount = 0;
            // The query is wrapped as derived table y and handed to AddSelect with y.BtypeID;
            // GetResultToTable then returns page pageIndex at the PageSize set here and reports
            // the total row and page counts through its out arguments.
            db.PageSize = pageSize;
            db.AddSelect($"({sql})y", "y.BtypeID");
            var dt = db.GetResultToTable(pageIndex, out dataCount, out pageCount);
            // The result echoes the requested page index and size next to the counts reported by
            // the paging call.
            return new QueryListResult<BtypeInfo>
            {
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = dataCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// 删除同步客户合集
        /// </summary>
        public override bool DeleteRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // bIds is a comma list matched by whole token, so "101,205" deletes customers 101 and
            // 205 of the shop but not 10 or 2051.
            string sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinCustomerSelect where shopId = {shopId} and CHARINDEX(','+erpCustomerId+',',','+@bIds+',') > 0;";
            db.AddInParam("bIds", bIds);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取未关联商品
        /// </summary>
        /// <returns></returns>
        public override List<ShopProductInfoDto> GetNoOperationSku(IDataBase db, List<ShopProductInfoDto> shopSkus, int shopId)
        {
            // The same comma-list CHARINDEX match as the store lookup, applied to SKU IDs; the
            // result lists which of the given SKUs already have a mapping in the shop, with only
            // EcShopSkuID filled.
            string ecShopSkuId = string.Join(",", shopSkus.Select(x => x.EcShopSkuID).ToArray());
            //获取已经同步的sku
            var sql = $@"SELECT EcShopSkuID FROM {Common.Param.ServerDataBaseName}RaldalinProductRelations WHERE CHARINDEX(','+CAST(EcShopSkuID AS nvarchar(100))+',',','+@ecShopSkuId+',') > 0 AND shopID=@shopID";
            db.AddInParam("ecShopSkuId", ecShopSkuId);
            db.AddInParam("shopID", shopId);
            return db.GetDataTable(sql).ToEntitiyList<ShopProductInfoDto>();
        }

        /// <summary>
        /// 获取同步商品
        /// </summary>
        public override QueryListResult<PtypeInfo> GetRaldalinSyncProductList(IDataBase db, int shopId, int pageIndex, int pageSize, string keyword)
        {

            // Same paging flow as the customer list, over RaldalinProductSelect with columns
            // renamed to the PtypeInfo properties.
            db.AddInParam("shopId", shopId);

            string sql = $@"select 
                ID, erpProductId as PtypeID, erpProductNo as PUserCode, ErpProductName as PFullName, shopId 
                from raldalin_sys_data..RaldalinProductSelect 
                where shopId=@shopId ";

            // The optional keyword becomes a contains-match on ErpProductName.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                db.AddInParam("ErpProductName", $@"%{keyword}%");
                sql += @" and ErpProductName like @ErpProductName";
            }
            int dataCount = 0, pageCount = 0;
            db.PageSize = pageSize;
            db.AddSelect($"({sql})y", "y.PtypeID");
            var dt = db.GetResultToTable(pageIndex, out dataCount, out pageCount);
            return new QueryListResult<PtypeInfo>
            {
                list = dt.ToEntitiyList<PtypeInfo>(),
                count = dataCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// 删除同步客户商品
        /// </summary>
        public override bool DeleteRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // pIds is a comma list matched by whole token against erpProductId within the shop.
            string sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductSelect 
                    where shopId = {shopId} and CHARINDEX(','+erpProductId+',',','+@pIds+',') > 0;";
            db.AddInParam("pIds", pIds);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 设置商品停售状态
        /// </summary>
        public override bool UpdateProductIsStop(IDataBase db, int shopId, RaldalinProductRelations product)
        {
            // Every mapping row of the ERP product in the shop gets the new stop flag and a fresh
            // UpdateTime, including all rows when one ERP product maps to several SKUs.
            string sql = $@"UPDATE {Common.Param.ServerDataBaseName}RaldalinProductRelations SET  [UpdateTime]=@UpdateTime,[IsStop]=@IsStop
                WHERE (shopID=@shopID and ErpProductID=@ErpProductID);";
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("IsStop", product.IsStop);
            db.AddInParam("shopID", shopId);
            db.AddInParam("ErpProductID", product.ErpProductID);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取ERP仓库
        /// </summary>
        public override string GetErpStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            // Maps a shop storage to its ERP storage ID; when several rows match, the first one
            // found wins.
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopId", shopId);
            var sql = $@"select top 1 ErpStorageID from {Common.Param.ServerDataBaseName}RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopId=@shopId";

            return db.GetString(sql);
        }

        public override string GetEcShopStorageID(IDataBase db, string ErpStorageID, int shopId)
        {
            // Reverse of GetErpStorageID: finds the shop storage for an ERP storage in the shop.
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopId", shopId);
            var sql = $@"select top 1 EcShopStorageID  from {Common.Param.ServerDataBaseName}RaldalinStorageRelations where ErpStorageID=@ErpStorageID and shopId=@shopId";

            return db.GetString(sql);
        }

        /// <summary>
        /// 清除已对接仓库
        /// </summary>
        public override bool ClearStorageRelations(IDataBase db, string ID)
        {
            // Deletes one storage mapping row by its ID.
            db.AddInParam("ID", ID);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinStorageRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清除关系时，本地仓库关系
        /// </summary>
        public override bool CloseStorageRelations(IDataBase db, string EcShopStorageID, int shopID)
        {
            // Removes the mapping of one shop storage within the shop.
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopID", shopID);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取已对接仓库
        /// </summary>
        public override string CheckEcShopStorage(IDataBase db, string EcShopStorageID, int shopID)
        {
            // Returns the count as text, "0" when unmapped, so callers compare strings rather than
            // numbers.
            db.AddInParam("EcShopStorageID", EcShopStorageID);
            db.AddInParam("shopID", shopID);
            var sql = $@"select count(1) from {Common.Param.ServerDataBaseName}RaldalinStorageRelations where EcShopStorageID=@EcShopStorageID and shopID=@shopID";

            return db.GetString(sql);
        }

        /// <summary>
        /// 添加仓库关系
        /// </summary>
        public override bool SetStorageRelations(IDataBase db, RaldalinStorageRelations raldalinStorageRelations, string Type)
        {
            // A blank shop storage ID or an ERP storage ID below 1 returns false without writing.
            if (string.IsNullOrWhiteSpace(raldalinStorageRelations.EcShopStorageID) || raldalinStorageRelations.ErpStorageID < 1)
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
            // Type "1" deletes any row for the ERP storage and inserts a fresh one, so each ERP
            // storage keeps one mapping per shop; any other Type updates the row matched by ERP
            // storage ID and shop, changing nothing when no such row exists.
            if (Type == "1")
            {
                sql = $@"delete from  {Common.Param.ServerDataBaseName}[RaldalinStorageRelations] where shopID=@shopID and ErpStorageID=@ErpStorageID;";
                sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinStorageRelations]
 ([EcShopStorageID], [EcShopStorageNo], [EcShopStorageName], [ErpStorageID], [ErpStorageNo], [ErpStorageName], [CreateTime],[shopID]) 
VALUES (@EcShopStorageID,@EcShopStorageNo,@EcShopStorageName,@ErpStorageID,@ErpStorageNo,@ErpStorageName,@CreateTime,@shopID);";
            }
            else
            {
                sql = $@"update raldalin_sys_data..RaldalinStorageRelations set EcShopStorageID=@EcShopStorageID,EcShopStorageNo=@EcShopStorageNo,
EcShopStorageName=@EcShopStorageName,ErpStorageNo=@ErpStorageNo,ErpStorageName=@ErpStorageName 
where ErpStorageID=@ErpStorageID and shopID=@shopID";
            }

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 仓库关系失败
        /// </summary>
        public override bool AddStorageFail(IDataBase db, RaldalinStorageRelations Storage, RaldalinConfig raldalinConfig)
        {
            // The failure log holds one row per ERP storage and shop: the delete drops the
            // previous entry before the insert, with state fixed to "0".
            string sql = $@"
                delete from {Common.Param.ServerDataBaseName}[RaldalinStorageFail] where shopID=@ShopID and ErpStorageID=@ErpStorageID;
                INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinStorageFail] ([ErpStorageID], [ShopID], [CreateTime], [state], [message]) 
                           VALUES (@ErpStorageID,@ShopID,@CreateTime,@state,@message);";
            db.AddInParam("ErpStorageID", Storage.ErpStorageID);
            db.AddInParam("ShopID", raldalinConfig.shopID);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("state", "0");
            db.AddInParam("message", Storage.message);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 仓库关系失败
        /// </summary>
        public override bool DeleteStorageFail(IDataBase db, string ErpStorageID, int shopID)
        {
            // Clears the failure entry of one ERP storage within the shop.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinStorageFail where ErpStorageID=@ErpStorageID and shopID=@shopID";
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopID", shopID);
            return (db.ExecSQL(sql));
        }

        /// <summary>
        ///  获取系统仓库集合
        /// </summary>
        public override List<RaldalinStorageRelations> GetStoreage(IDataBase db, int shopId)
        {
            // Lists every storage mapping of the shop with the eight columns named here; other
            // RaldalinStorageRelations properties stay at their defaults.
            var sql = $@"select EcshopStorageID,EcShopStorageNO,EcShopStorageName,ErpStorageID,ErpStorageNO,ErpStorageName,CreateTime,ShopId from raldalin_sys_data..RaldalinStorageRelations where shopId=@shopID";
            db.AddInParam("shopID", shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinStorageRelations>();
        }

        public override bool ResetAllIsEcDeleteRaldalinStorageRelation(IDataBase db, int shopId)
        {
            // Clears IsEcDelete for the shop's rows that currently have it set, leaving other rows
            // alone.
            var sql = $@"update {Common.Param.ServerDataBaseName}RaldalinStorageRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }

        public override bool LogicDeleteRaldalinStorageRelationByEcShopStorageId(IDataBase db, int shopId, List<int> storageIdList)
        {
            // Null or empty input returns false before any SQL runs.
            if (storageIdList == null || !storageIdList.Any())
            {
                return false;
            }

            var result = false;
            // RemoveAll works on the caller's own list object, so zero IDs are removed from it as
            // well; Distinct then builds a new list used from here on.
            storageIdList.RemoveAll(i => i == 0);
            storageIdList = storageIdList.Distinct().ToList();
            // A list that held only zeros returns false at this point.
            if (!storageIdList.Any())
            {
                return false;
            }

            // The earlier flags are reset first, so after this call IsEcDelete marks only the
            // storages in the supplied list; the reset's own result is not part of the return
            // value.
            var sql = $@"update {Common.Param.ServerDataBaseName}RaldalinStorageRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            db.ExecSQL(sql);

            // Up to 99 IDs go into one IN list.
            if (storageIdList.Count < 100)
            {
                sql = $@"update {Common.Param.ServerDataBaseName}RaldalinStorageRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStorageID in ({storageIdList.ToJoinSqlString()});";
                result = db.ExecSQL(sql);
            }
            else
            {
                // Larger lists are cut into pages of 100: 250 IDs give pages of 100, 100 and 50,
                // page 4 comes back empty and ends the loop, and the three UPDATE statements run
                // as one batch whose result is returned.
                var sqlBuilder = new StringBuilder(1000);
                int pageNo = 1, pageSize = 100;
                while (true)
                {
                    var tempStorageIdList = storageIdList.Skip((pageNo - 1) * pageSize).Take(pageSize)?.ToList();
                    if (tempStorageIdList == null || !tempStorageIdList.Any())
                    {
                        break;
                    }

                    sqlBuilder.Append($@"update {Common.Param.ServerDataBaseName}RaldalinStorageRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStorageID in ({tempStorageIdList.ToJoinSqlString()});");
                    pageNo++;
                }
                result = db.ExecSQL(sqlBuilder.ToString());
            }

            return result;
        }

        public override List<int> GetAllEcShopStorageId(IDataBase db, int shopId)
        {
            // Returns each shop storage ID mapped in the shop once, converted to ints by
            // ToIntList.
            var sql = $@"select distinct EcShopStorageID from {Common.Param.ServerDataBaseName}RaldalinStorageRelations where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// 清除已对接供应商
        /// </summary>
        public override bool ClearSupplierRelations(IDataBase db, string ID)
        {
            // Deletes one supplier mapping row by its ID.
            db.AddInParam("ID", ID);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinSupplierRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清除关闭客户时供应商
        /// </summary>
        public override bool CloseSupplierRelations(IDataBase db, string EcShopSupplierID, int shopId)
        {
            // Removes the mapping of one shop supplier within the shop.
            db.AddInParam("EcShopSupplierID", EcShopSupplierID);
            db.AddInParam("shopID", shopId);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinSupplierRelations where EcShopSupplierID=@EcShopSupplierID and shopID=@shopID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加供应商关系
        /// </summary>
        public override bool SetSupplierRelations(IDataBase db, RaldalinSupplierRelations raldalinSuppRelations, string Type)
        {

            // Unlike the customer version there is no input check here; the values are registered
            // straight from the model.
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
            // As with customers, rows sharing either the ERP ID or the shop supplier ID are
            // removed before the insert, keeping each side mapped once per shop.
            sql = $@"delete from  {Common.Param.ServerDataBaseName}[RaldalinSupplierRelations] where shopID=@shopID and (ErpBtypeID=@ErpBtypeID or EcShopSupplierID=@EcShopSupplierID);";
            sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinSupplierRelations]
 ([EcShopSupplierID], [EcShopSupplierNo], [EcShopSupplierName], [ErpBtypeID], [ErpBtypeNo], [ErpBtypeName], [CreateTime],[shopID],YsTotal,YfTotal) 
VALUES (@EcShopSupplierID,@EcShopSupplierNo,@EcShopSupplierName,@ErpBtypeID,@ErpBtypeNo,@ErpBtypeName,@CreateTime,@shopID,@YsTotal,@YfTotal);";

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取已对接供应商
        /// </summary>
        public override string CheckEcShopSupplier(IDataBase db, string EcShopSupplierID, int shopID)
        {
            // Returns the mapping count for the supplier as text, "0" when unmapped.
            db.AddInParam("EcShopSupplierID", EcShopSupplierID);
            db.AddInParam("shopID", shopID);
            var sql = $@"select count(1) from {Common.Param.ServerDataBaseName}RaldalinSupplierRelations where EcShopSupplierID=@EcShopSupplierID and shopID=@shopID";

            return db.GetString(sql);
        }

        /// <summary>
        /// 供应商关系失败
        /// </summary>
        public override bool AddSupplierFail(IDataBase db, RaldalinSupplierRelations btype, RaldalinConfig raldalinConfig)
        {
            // Appends a failure row without deleting earlier ones, so failures for one ERP
            // supplier accumulate.
            string sql = $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinSupplierFail] ([ErpBtypeID], [ShopID], [CreateTime], [state], [message]) 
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
        /// 供应商关系失败
        /// </summary>
        public override bool DeleteSupplierFail(IDataBase db, string ErpBtypeID, int shopID)
        {
            // Clears the failure rows of one ERP supplier within the shop.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinSupplierFail where ErpBtypeID=@ErpBtypeID and shopID=@shopID";
            db.AddInParam("ErpBtypeID", ErpBtypeID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        public override bool DeleteSupplierFail(IDataBase db, int shopID)
        {
            // Clears every supplier failure row of the shop.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinSupplierFail where  shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        public override List<SupplierInfoDto> GetNoOperationSupplier(IDataBase db, List<SupplierInfoDto> shopStores, int shopId)
        {
            // Same two-part match as GetNoOperationStore: supplier IDs by comma-list token and,
            // when any are non-blank, ERP numbers the same way.
            string sqlErpBtypeNo = string.Empty;
            var noNullDateErpBtypeNoList = shopStores.Where(x => !x.ErpBtypeNo.IsNullOrWhiteSpace()).Select(x => x.ErpBtypeNo);
            if (noNullDateErpBtypeNoList.Any())
            {
                sqlErpBtypeNo = " or CHARINDEX(','+ErpBtypeNo+',',','+@ErpBtypeNo+',') > 0 ";
            }
            //获取已经同步的店铺客户
            var sql = $@"SELECT EcShopSupplierID,EcShopSupplierNo,EcShopSupplierName FROM {Common.Param.ServerDataBaseName}RaldalinSupplierRelations WHERE (CHARINDEX(','+CAST(EcShopSupplierID AS nvarchar(100))+',',','+@EcShopSupplierID+',') > 0 " + sqlErpBtypeNo + ") AND shopID=@shopID";
            db.AddInParam("EcShopSupplierID", string.Join(",", shopStores.Select(x => x.EcShopSupplierID).ToArray()));
            db.AddInParam("erpBtypeNo", string.Join(",", noNullDateErpBtypeNoList.ToArray()));
            db.AddInParam("shopID", shopId);
            return db.GetDataTable(sql).ToEntitiyList<SupplierInfoDto>();
        }
        /// <summary>
        /// 清除已对接关系
        /// </summary>
        public override bool ClearEmployeeRelations(IDataBase db, string ID)
        {
            // Deletes one employee mapping row by its ID.
            db.AddInParam("ID", ID);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinEmployeeRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清除关闭关联关系时，已对接关系
        /// </summary>
        public override bool CloseEmployeeRelations(IDataBase db, string EcShopEmployeeID, int shopId)
        {
            // Removes the mapping of one shop employee within the shop.
            db.AddInParam("EcShopEmployeeID", EcShopEmployeeID);
            db.AddInParam("shopID", shopId);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinEmployeeRelations where EcShopEmployeeID=@EcShopEmployeeID and shopID=@shopID";
            return (db.ExecSQL(sql));
        }

        /// <summary>
        /// 获取已对接员工映射关系
        /// </summary>
        public override DataRow CheckEcShopEmployee(IDataBase db, string EcShopEmployeeID, int shopID)
        {
            db.AddInParam("EcShopEmployeeID", EcShopEmployeeID);
            db.AddInParam("shopID", shopID);
            // Returns all columns of the shop employee's mapping row.
            var sql = $@"select * from {Common.Param.ServerDataBaseName}RaldalinEmployeeRelations where EcShopEmployeeID=@EcShopEmployeeID and shopID=@shopID";

            return db.GetDataRow(sql);
        }

        /// <summary>
        ///添加员工关系
        /// </summary>
        public override bool SetEmployeeRelations(IDataBase db, RaldalinEmployeeRelations raldalinEmpRelations, string Type)
        {
            // A blank shop employee ID returns false without writing.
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
            // Type "1" replaces the row keyed by ERP employee ID, so one shop employee ID may end
            // up on several ERP employees; any other Type updates the row of that ERP employee,
            // leaving nothing changed when none exists.
            if (Type == "1")
            {
                sql = $@"delete from {Common.Param.ServerDataBaseName}[RaldalinEmployeeRelations] where shopID=@shopID and ErpEtypeID=@ErpEtypeID;";
                sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinEmployeeRelations]
 ([EcShopEmployeeID], [EcShopEmployeeNo], [EcShopEmployeeName], [ErpEtypeID], [ErpEtypeNo], [ErpEtypeName], [CreateTime],[shopID]) 
VALUES (@EcShopEmployeeID,@EcShopEmployeeNo,@EcShopEmployeeName,@ErpEtypeID,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";
            }
            else
            {
                //修改映射关系的员工码、员工id、名称
                sql = $@"update {Common.Param.ServerDataBaseName}[RaldalinEmployeeRelations] set EcShopEmployeeID=@EcShopEmployeeID,EcShopEmployeeNo=@EcShopEmployeeNo,
EcShopEmployeeName=@EcShopEmployeeName,ErpEtypeNo=@ErpEtypeNo,ErpEtypeName=@ErpEtypeName
where ErpEtypeID=@ErpEtypeID and shopID=@shopID";
            }

            return db.ExecSQL(sql);
        }

        /// <summary>
        ///添加员工关系
        /// </summary>
        public override bool SetSalesManRelations(IDataBase db, RaldalinEmployeeSalesManRelations raldalinEmpRelations, string Type)
        {
            // The check uses IsNullOrEmpty, so an all-space salesman ID still passes.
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
            // Delete and insert run regardless of Type, keyed by ERP employee within the shop, so
            // each ERP employee keeps one salesman mapping.
            sql = $@"delete from {Common.Param.ServerDataBaseName}[RaldalinEmployeeSalesManRelations] where shopID=@shopID and ErpEtypeID=@ErpEtypeID;";
            sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinEmployeeSalesManRelations]
 ([EcShopSalesManID], [EcShopSalesManNo], [EcShopSalesManName], [ErpEtypeID], [ErpEtypeNo], [ErpEtypeName], [CreateTime],[shopID]) 
VALUES (@EcShopSalesManID,@EcShopSalesManNo,@EcShopSalesManName,@ErpEtypeID,@ErpEtypeNo,@ErpEtypeName,@CreateTime,@shopID);";

            return db.ExecSQL(sql);
        }
        /// <summary>
        ///获取已对接业务员映射关系
        /// </summary>
        public override DataRow CheckEcShopSaleManEmployee(IDataBase db, string EcShopSaleManID, int shopID)
        {
            // The method argument is registered under the SalesMan spelling that the SQL uses.
            db.AddInParam("EcShopSalesManID", EcShopSaleManID);
            db.AddInParam("shopID", shopID);
            var sql = $@"select * from {Common.Param.ServerDataBaseName}RaldalinEmployeeSalesManRelations where EcShopSalesManID=@EcShopSalesManID and shopID=@shopID";

            return db.GetDataRow(sql);
        }
        /// <summary>
        /// 清除已对接员工关系
        /// </summary>
        public override bool ClearSaleManRelations(IDataBase db, string ID)
        {
            // Deletes one salesman mapping row by its ID.
            db.AddInParam("ID", ID);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinEmployeeSalesManRelations where ID=@ID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 员工关系失败
        /// </summary>
        public override bool AddEmployeeFail(IDataBase db, RaldalinEmployeeRelations etype, RaldalinConfig raldalinConfig)
        {
            // Appends an employee failure row; earlier rows for the same ERP employee remain.
            string sql = $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinEmployeeFail] ([ErpEtypeID], [ShopID], [CreateTime], [state], [message]) 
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
        /// 员工关系失败
        /// </summary>
        public override bool DeleteEmployeeFail(IDataBase db, string ErpEtypeID, int shopID)
        {
            // Clears the failure rows of one ERP employee within the shop.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinEmployeeFail where ErpEtypeID=@ErpEtypeID and shopID=@shopID";
            db.AddInParam("ErpEtypeID", ErpEtypeID);
            db.AddInParam("shopID", shopID);
            return (db.ExecSQL(sql));
        }

        /// <summary>
        /// 员工关系失败
        /// </summary>
        public override bool DeleteEmployeeFail(IDataBase db, int shopID)
        {
            // Clears every employee failure row of the shop.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinEmployeeFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清除已对接价格
        /// </summary>
        public override bool ClosePriceRelations(IDataBase db, string ID)
        {
            // Deletes one price mapping row by its ID.
            db.AddInParam("ID", ID);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinPriceRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取已对接价格
        /// </summary>
        public override string CheckEcShopPrice(IDataBase db, string EcshopPriceID, int shopID)
        {
            db.AddInParam("EcshopPriceID", EcshopPriceID);
            db.AddInParam("shopID", shopID);
            // Returns the mapping count for the shop price type as text.
            var sql = $@"select count(1) from {Common.Param.ServerDataBaseName}RaldalinPriceRelations where EcshopPriceID=@EcshopPriceID and shopID=@shopID";

            return (db.GetString(sql));
        }

        /// <summary>
        /// 获取价格映射关系
        /// </summary>
        public override List<RaldalinPriceRelations> GetPriceRelations(IDataBase db, int shopID)
        {
            // Loads every price mapping of the shop through GetEntityList.
            var sql = $@"select * from {Common.Param.ServerDataBaseName}RaldalinPriceRelations where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return (db.GetEntityList<RaldalinPriceRelations>(sql));
        }

        /// <summary>
        /// 添加价格对应关系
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
            // Rows are replaced by ERP price code rather than ERP price ID, so each code keeps one
            // mapping per shop.
            sql = $@"delete from  {Common.Param.ServerDataBaseName}[RaldalinPriceRelations] where shopID=@shopID and ErpPriceCode=@ErpPriceCode;";
            sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinPriceRelations]
 ([ErpPriceID], [ErpPriceCode], [ErpPriceOldName], [ErpPriceNewName], [EcshopPriceID], [EcshopPriceName], [CreateTime],[shopID]) 
VALUES (@ErpPriceID,@ErpPriceCode,@ErpPriceOldName,@ErpPriceNewName,@EcshopPriceID,@EcshopPriceName,@CreateTime,@shopID);";

            return db.ExecSQL(sql);
        }


        /// <summary>
        /// 添加商品映射关系
        /// </summary>
        public override bool SetProductRelations(IDataBase db, RaldalinProductRelations raldalinProductRelations, string Type)
        {

            // Both the SKU ID and the shop product ID must be non-blank, otherwise false is
            // returned without writing.
            if (string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopSkuID) || string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopProductID))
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
            // Prices are written as 0 in both branches; real prices come later through
            // SetProductPrice or the product update methods.
            db.AddInParam("Price", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("MktPrice", 0);
            string sql;
            // For a new mapping (Type "1") the delete scope follows IsMutiRelation. With ERP P1
            // already mapped to S1 and P1 ↔ S2 being saved, true deletes only rows of S2 and
            // leaves P1 ↔ S1 and P1 ↔ S2, while false deletes every row of P1 and leaves P1 ↔ S2
            // alone.
            if (Type == "1")
            {
                //先删除商品映射关系表里的数据
                if (raldalinProductRelations.IsMutiRelation)
                {
                    sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductRelations where ShopID=@shopID and EcShopSkuID=@EcShopSkuID;";
                }
                else
                {
                    sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductRelations where ShopID=@shopID and ErpProductID=@ErpProductID;";
                }

                sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinProductRelations]
 (EcShopProductID,[EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime],UpdateTime,OwnerID,OwnerNo,OwnerName,shopID,Price,CostPrice,MktPrice) 
VALUES (@EcShopProductID,@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@UpdateTime,@OwnerID,@OwnerNo,@OwnerName,@shopID,@Price,@CostPrice,@MktPrice);";
            }
            else
            {
                //修改商品映射关系表里的EcShopSkuName
                sql = $@"update {Common.Param.ServerDataBaseName}RaldalinProductRelations set EcShopProductID=@EcShopProductID,EcShopSkuID=@EcShopSkuID,EcShopSkuNo=@EcShopSkuNo,EcShopSkuName=@EcShopSkuName,
                        EcShopSpecification=@EcShopSpecification,ErpProductNo=@ErpProductNo,ErpProductName=@ErpProductName,OwnerID=@OwnerID,UpdateTime=@UpdateTime,
                        OwnerNo=@OwnerNo,OwnerName=@OwnerName,Price=@Price,CostPrice=@CostPrice,MktPrice=@MktPrice
                        where shopID=@shopID";
                // For an edit, a multi relation narrows the update to the single ERP product and
                // SKU pair; otherwise every row of the ERP product in the shop is rewritten with
                // these values.
                if (raldalinProductRelations.IsMutiRelation)
                {
                    sql += " and ErpProductID=@ErpProductID and EcShopSkuID=@EcShopSkuID";
                }
                else
                {
                    sql += " and ErpProductID=@ErpProductID";
                }
            }

            // ClearStockPriceSql runs even when the write returned false, and its outcome does not
            // change the flag returned.
            var flag = db.ExecSQL(sql);
            ClearStockPriceSql(db, raldalinProductRelations.shopID, raldalinProductRelations.ErpProductID);
            return flag;
        }
        /// <summary>
        /// 清除库存和渠道价格表
        /// </summary>
        public override void ClearStockPriceSql(IDataBase db, int shopid, string erpProductId)
        {
            // Removes the rows held for this ERP product in the shop from the base price, price
            // trace and stock tables in one batch, so those values have to be produced again for
            // the new mapping.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductBasePrice where ErpProductID=@ErpProductID and ShopID=@shopID;
                            delete {Common.Param.ServerDataBaseName}RaldalinPriceTrace where ErpProductID=@ErpProductID and ShopID=@shopID;
                            delete {Common.Param.ServerDataBaseName}RaldalinStock where ErpProductID=@ErpProductID and ShopID=@shopID;";
            db.AddInParam("shopID", shopid);
            db.AddInParam("ErpProductID", erpProductId);
            db.ExecSQL(sql);

            // RaldalinProductPrice is cleared separately and any error is swallowed, so a failure
            // there never affects the mapping result. The parameters are added again before the
            // second statement.
            try
            {
                sql = $@"delete from {Common.Param.ServerDataBaseName}RaldalinProductPrice where ErpProductId=@ErpProductID and shopId=@shopID;";
                db.AddInParam("shopID", shopid);
                db.AddInParam("ErpProductID", erpProductId);
                db.ExecSQL(sql);
            }
            catch { }
        }


        /// <summary>
        /// 删除已对接商品对应关系
        /// </summary>
        public override bool CloseProductRelations(IDataBase db, string ID)
        {
            // Deletes one product mapping row by its ID.
            db.AddInParam("ID", ID);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductRelations where ID=@ID";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 删除已对接商品对应关系
        /// </summary>
        public override bool CloseProductRelationsBySkuId(IDataBase db, string EcShopSkuId, string shopId)
        {
            // Deletes every mapping row of the SKU in the shop; the shop ID arrives as a string
            // here.
            db.AddInParam("EcShopSkuId", EcShopSkuId);
            db.AddInParam("shopId", shopId);
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductRelations where EcShopSkuId=@EcShopSkuId and shopId=@shopId";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 根据商品ID获取商品对应关系
        /// </summary>
        public override RaldalinProductRelations GetProductRelations(IDataBase db, string ID)
        {
            db.AddInParam("ID", ID);
            // Only the listed columns are read, so other RaldalinProductRelations properties,
            // prices included, stay at their defaults.
            var sql = $@"select Id,EcShopSkuID,EcShopSkuNo,EcShopSkuName,EcShopSpecification,OwnerID,OwnerNo,ErpProductID,ErpProductName,ErpProductNo,shopID  from  {Common.Param.ServerDataBaseName}RaldalinProductRelations where ID=@ID";

            return db.GetEntity<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// 检查商品对应关系
        /// </summary>
        public override DataRow CheckEcShopProduct(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", shopID);
            // Finds the mapping of a shop SKU for one owner in the shop.
            var sql = $@"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ID from {Common.Param.ServerDataBaseName}RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and ownerID=@ownerID and shopID=@shopID";

            return db.GetDataRow(sql);
        }

        public override DataRow CheckErpProduct(IDataBase db, string ErpPId, string ownerID, int shopID)
        {
            db.AddInParam("ErpPId", ErpPId);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", shopID);
            // Finds a mapping row by ERP product and owner; the multi-spec methods use it to
            // decide whether a header row still has to be inserted.
            var sql = $@"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ID from {Common.Param.ServerDataBaseName}RaldalinProductRelations where ErpProductID=@ErpPId and ownerID=@ownerID and shopID=@shopID";

            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 检查扩展表货品关系
        /// </summary>
        public override DataRow CheckErpProductFZ(IDataBase db, string ErpPId, string colorId, string sizeId, string ownerID, int shopID)
        {
            db.AddInParam("ErpPId", ErpPId);
            db.AddInParam("ownerID", ownerID);
            db.AddInParam("shopID", shopID);
            db.AddInParam("colorId", colorId);
            db.AddInParam("sizeId", sizeId);
            // Looks in the detail table for the row of one colour and size of an ERP product for
            // the owner.
            var sql = $@"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpColorName,ErpSizeName,ID from {Common.Param.ServerDataBaseName}RaldalinProductRelationsDetail
                where ErpProductID=@ErpPId and ErpColorId=@colorId and ErpSizeId=@sizeId and ownerID=@ownerID and shopID=@shopID";

            return db.GetDataRow(sql);
        }

        /// <summary>
        /// 检查商品对应关系
        /// </summary>
        public override DataRow CheckEcShopProductFz(IDataBase db, string EcShopSkuID, string ownerID, int shopID)
        {
            db.AddInParam("shopID", shopID);
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("ownerID", ownerID);
            // Finds the detail row of a shop SKU for the owner; SetMoreSpecProduct refuses to
            // continue when one exists.
            var sql = $@"select EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpColorName,ErpSizeName,ID from {Common.Param.ServerDataBaseName}RaldalinProductRelationsDetail
                where EcShopSkuID=@EcShopSkuID and shopID=@shopID and ownerID=@ownerID ";

            return db.GetDataRow(sql);
        }


        public override string GetErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("OwnerID", OwnerID);
            db.AddInParam("shopId", shopId);
            // Returns the ERP product mapped to the SKU for the owner; the first row found wins.
            var sql = $@"select top 1 ErpProductID from {Common.Param.ServerDataBaseName}RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopId=@shopId";
            return (db.GetString(sql));
        }

        /// <summary>
        /// 查询第三方货品对应该的erpgoodid
        /// </summary>
        public override string GetFZErpGoodsId(IDataBase db, string EcShopSkuID, string OwnerID, int shopId)
        {
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("OwnerID", OwnerID);
            db.AddInParam("shopId", shopId);
            // Same lookup as GetErpGoodsId, against the colour/size detail table.
            var sql = $@"select top(1) ErpProductID from {Common.Param.ServerDataBaseName}RaldalinProductRelationsDetail where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopId=@shopId";
            return (db.GetString(sql));
        }

        /// <summary>
        /// 添加商品关系
        /// </summary>
        public override bool AddProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            // A blank SKU ID returns false without writing.
            if (string.IsNullOrWhiteSpace(product.EcShopSkuID))
            {
                return false;
            }
            // The delete removes rows sharing either the SKU or the ERP product in the shop before
            // the insert, so the saved pair ends up mapped one-to-one.
            string sql = $@"
            DELETE FROM {Common.Param.ServerDataBaseName}[RaldalinProductRelations] where (EcShopSkuID=@EcShopSkuID or ErpProductID=@ErpProductID) and shopID=@shopID;
            INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinProductRelations] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification],
            [OwnerID], [OwnerNo], [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime], [shopID], [EcShopProductID],
            [barCode], [unit], [bigUnit1], [UnitRate1], [bigUnit2], [UnitRate2], [bigUnit3], [UnitRate3], [MktPrice], [CostPrice], [Price],
            [UpdateTime], [state], [message],IsSpec,SpecJson,GeneralName,ApprovalNumber,PackSpec,ExpireMonth,Factory,GSPAttr,MedType,ProductUpdateTime) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@IsSpec,@SpecJson,@GeneralName,@ApprovalNumber,@PackSpec,@ExpireMonth,@Factory,@GSPAttr,@MedType,@ProductUpdateTime);";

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
            // The shop comes from the config argument, not from the product's own shopID.
            db.AddInParam("shopID", qctconfig.shopID);
            db.AddInParam("EcShopProductID", product.EcShopProductID);
            db.AddInParam("barCode", product.barCode);
            db.AddInParam("unit", product.unit.ToString("", "", 0));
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
            db.AddInParam("IsSpec", product.IsSpec);
            db.AddInParam("SpecJson", product.SpecJson);
            db.AddInParam("GeneralName", product.GeneralName);
            db.AddInParam("ApprovalNumber", product.ApprovalNumber);
            db.AddInParam("PackSpec", product.PackSpec);
            db.AddInParam("ExpireMonth", product.ExpireMonth);
            db.AddInParam("Factory", product.Factory);
            db.AddInParam("GSPAttr", product.GSPAttr);
            db.AddInParam("MedType", product.MedType);
            db.AddInParam("ProductUpdateTime", product.ProductUpdateTime);
            // As in SetProductRelations, stock and price caches for the ERP product are cleared
            // after the write, whatever the write returned.
            var flag = db.ExecSQL(sql);
            ClearStockPriceSql(db, qctconfig.shopID, product.ErpProductID);
            return flag;
        }

        /// <summary>
        /// 添加玩法颜色商品关系
        /// </summary>
        public override bool AddMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            // The header check, header insert and detail inserts share one transaction on db, so
            // any rollback below undoes all of them.
            db.BeginTransaction();
            try
            {
                // An existing header row for the ERP product and owner means only detail rows are
                // added.
                var detail = CheckErpProduct(db, product.ErpProductID.ToString(), product.OwnerID.ToString(), qctconfig.shopID);
                string sql = $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinProductRelations] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification],
            [OwnerID], [OwnerNo], [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime], [shopID], [EcShopProductID],
            [barCode], [unit], [bigUnit1], [UnitRate1], [bigUnit2], [UnitRate2], [bigUnit3], [UnitRate3], [MktPrice], [CostPrice], [Price],
            [UpdateTime], [state], [message],[ErpColorIds],[ErpSizeIds]) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@ErpColorIds,@ErpSizeIds);";
                // The header row stores the ERP product's ID, number and name in the shop SKU
                // columns; its parameters are registered only when that row is to be inserted.
                if (detail == null)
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
                    db.AddInParam("unit", product.unit.ToString("", "", 0));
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
                if (detail == null)
                {
                    // A failed header insert rolls back and returns false before any detail row is
                    // written.
                    if (!db.ExecSQL(sql))
                    {
                        db.RollbackTransaction();
                        return false;
                    }
                }



                string detailSql = $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinProductRelationsDetail] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [OwnerID], [OwnerNo],
                [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [ErpColorId], [ErpColorCode], [ErpColorName], [ErpSizeId], 
                [ErpSizeCode], [ErpSizeName], [CreateTime], [shopId],[EcShopProductID]) 
                 VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                  @ErpColorId,@ErpColorCode,@ErpColorName,@ErpSizeId,@ErpSizeCode,@ErpSizeName,@CreateTime,@shopId,@EcShopProductID);";

                // With no items the transaction commits holding at most the header row.
                if (product.items != null && product.items.Count > 0)
                {
                    foreach (var item in product.items)
                    {
                        // A blank item SKU rolls back every row already written in this call,
                        // header included, and returns false.
                        if (string.IsNullOrWhiteSpace(item.EcShopSkuID))
                        {
                            db.RollbackTransaction();
                            return false;
                        }

                        // Each item row combines the item's SKU, colour and size values with the
                        // parent's owner, ERP product and shop product ID; re-registering a name
                        // replaces its value for the next insert.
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
                        // The result of each detail insert is not checked; only exceptions, caught
                        // below, turn into a rollback.
                        db.ExecSQL(detailSql);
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
        /// 设置玩法颜色商品关系
        /// </summary>
        public override bool SetMoreSpecProduct(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig)
        {
            // Same flow as AddMoreSpecProduct, with one extra refusal before any write.
            db.BeginTransaction();
            try
            {
                var detail = CheckErpProduct(db, product.ErpProductID.ToString(), product.OwnerID.ToString(), qctconfig.shopID);
                // When the SKU already has a detail row for the owner, the call rolls back and
                // returns false without inserting anything.
                if (CheckEcShopProductFz(db, product.EcShopSkuID.ToString(), product.OwnerID.ToString(), qctconfig.shopID) != null)
                {
                    db.RollbackTransaction();
                    return false;
                }
                string sql = $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinProductRelations] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [EcShopSpecification],
            [OwnerID], [OwnerNo], [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [CreateTime], [shopID], [EcShopProductID],
            [barCode], [unit], [bigUnit1], [UnitRate1], [bigUnit2], [UnitRate2], [bigUnit3], [UnitRate3], [MktPrice], [CostPrice], [Price],
            [UpdateTime], [state], [message],[ErpColorIds],[ErpSizeIds]) 
                                                      VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@EcShopSpecification,
            @OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,@CreateTime,@shopID,@EcShopProductID,
            @barCode,@unit,@bigUnit1,@UnitRate1,@bigUnit2,@UnitRate2,@bigUnit3,@UnitRate3,@MktPrice,@CostPrice,@Price,
            @UpdateTime,@state,@message,@ErpColorIds,@ErpSizeIds);";
                // As in AddMoreSpecProduct, the header row is inserted only when no row exists for
                // the ERP product and owner, using ERP values in its SKU columns.
                if (detail == null)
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
                    db.AddInParam("unit", product.unit.ToString("", "", 0));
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
                if (detail == null)
                {
                    if (!db.ExecSQL(sql))
                    {
                        db.RollbackTransaction();
                        return false;
                    }
                }



                // This detail insert writes no EcShopProductID, unlike the one in
                // AddMoreSpecProduct.
                string detailSql = $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinProductRelationsDetail] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [OwnerID], [OwnerNo],
                [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [ErpColorId], [ErpColorCode], [ErpColorName], [ErpSizeId], 
                [ErpSizeCode], [ErpSizeName], [CreateTime], [shopId]) 
                 VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                  @ErpColorId,@ErpColorCode,@ErpColorName,@ErpSizeId,@ErpSizeCode,@ErpSizeName,@CreateTime,@shopId);";

                if (product.items != null && product.items.Count > 0)
                {
                    foreach (var item in product.items)
                    {
                        // A blank item SKU undoes the rows written so far in this call.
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

                        db.ExecSQL(detailSql);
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
        /// 成功更新商品对应关系
        /// </summary>
        public override bool UpdateProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {
            // The doubled braces in the interpolated string leave a literal {0} in the text, which
            // string.Format fills before execution; every mapping row of the ERP product in the
            // shop is updated.
            string sql = $@"UPDATE {Common.Param.ServerDataBaseName}[RaldalinProductRelations] SET {{0}}
            [ErpProductNo]=@ErpProductNo, [ErpProductName]=@ErpProductName,
            [barCode]=@barCode, [unit]=@unit, [bigUnit1]=@bigUnit1, [UnitRate1]=@UnitRate1, [bigUnit2]=@bigUnit2, [UnitRate2]=@UnitRate2, [bigUnit3]=@bigUnit3,
            [UnitRate3]=@UnitRate3, [MktPrice]=@MktPrice, [CostPrice]=@CostPrice, [Price]=@Price, [UpdateTime]=@UpdateTime, [state]=@state, [message]=@message,
            [PackSpec]=@PackSpec,[Factory]=@Factory,[MedType]=@MedType,[GeneralName]=@GeneralName,[ApprovalNumber]=@ApprovalNumber,
            [ApprovalNumberExpire]=@ApprovalNumberExpire,[ExpireMonth]=@ExpireMonth,[GSPAttr]=@GSPAttr,[IsStop]=@IsStop,[ProductUpdateTime]=@ProductUpdateTime
            WHERE (shopID=@shopID and ErpProductID=@ErpProductID);";
            var sql1 = "";
            // For any msg other than the fixed success text compared here, the shop SKU number and
            // name are also overwritten with the ERP number and name; with that text they keep
            // their current values.
            if (msg != "价格更新成功")
            {
                sql1 = "[EcShopSkuNo]=@EcShopSkuNo, [EcShopSkuName]=@EcShopSkuName,";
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
            // An empty expiry, or one whose text equals the default-date string checked here, is
            // stored as an empty string instead of that date.
            db.AddInParam("ApprovalNumberExpire", (product.ApprovalNumberExpire.IsNullOrEmpty() || product.ApprovalNumberExpire.ToString() == "0001-01-01 00:00:00") ? "" : product.ApprovalNumberExpire.ToString());
            db.AddInParam("ExpireMonth", product.ExpireMonth);
            db.AddInParam("GSPAttr", product.GSPAttr);
            db.AddInParam("IsStop", product.IsStop);
            db.AddInParam("ProductUpdateTime", product.ProductUpdateTime);

            // The {0} placeholder is filled with the SKU columns prepared in sql1, or with
            // nothing.
            return db.ExecSQL(string.Format(sql, sql1));
        }

        /// <summary>
        /// 成功更新商品玩法颜色对应关系
        /// </summary>
        public override bool UpdateMoreSpecProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig qctconfig, string msg)
        {
            // Header update, detail delete and detail reinsert share one transaction so the detail
            // set is replaced as a whole.
            db.BeginTransaction();
            try
            {
                // As in UpdateProductSuccess, {0} receives either the SKU number/name assignments
                // or nothing.
                string sql = $@"UPDATE {Common.Param.ServerDataBaseName}[RaldalinProductRelations] SET {{0}}
[ErpProductNo]=@ErpProductNo, [ErpProductName]=@ErpProductName, 
[barCode]=@barCode, [unit]=@unit, [bigUnit1]=@bigUnit1, [UnitRate1]=@UnitRate1, [bigUnit2]=@bigUnit2, [UnitRate2]=@UnitRate2, [bigUnit3]=@bigUnit3,
[UnitRate3]=@UnitRate3, [MktPrice]=@MktPrice, [CostPrice]=@CostPrice, [Price]=@Price, [UpdateTime]=@UpdateTime, [state]=@state, [message]=@message,
[ErpColorIds]=@ErpColorIds,[ErpSizeIds]=@ErpSizeIds
WHERE (shopID=@shopID and ErpProductID=@ErpProductID);";
                var sql1 = "";
                // The same success-text test decides whether the shop SKU number and name are
                // rewritten from the ERP values.
                if (msg != "价格更新成功")
                {
                    sql1 = "[EcShopSkuNo]=@EcShopSkuNo, [EcShopSkuName]=@EcShopSkuName,";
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
                // The detail rows are touched only when the header update reports success;
                // otherwise the call rolls back and returns false.
                if (db.ExecSQL(string.Format(sql, sql1)))
                {
                    string detailSql = $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinProductRelationsDetail] ([EcShopSkuID], [EcShopSkuNo], [EcShopSkuName], [OwnerID], [OwnerNo],
                [OwnerName], [ErpProductID], [ErpProductNo], [ErpProductName], [ErpColorId], [ErpColorCode], [ErpColorName], [ErpSizeId], 
                [ErpSizeCode], [ErpSizeName], [CreateTime], [shopId]) 
                 VALUES (@EcShopSkuID,@EcShopSkuNo,@EcShopSkuName,@OwnerID,@OwnerNo,@OwnerName,@ErpProductID,@ErpProductNo,@ErpProductName,
                  @ErpColorId,@ErpColorCode,@ErpColorName,@ErpSizeId,@ErpSizeCode,@ErpSizeName,@CreateTime,@shopId);";

                    // An empty item list leaves the existing detail rows as they are; a non-empty
                    // one replaces all of them.
                    if (product.items != null && product.items.Count > 0)
                    {
                        // The ERP product and shop are registered again right before the delete so
                        // it reads this product's values.
                        db.AddInParam("ErpProductID", product.ErpProductID);
                        db.AddInParam("shopId", qctconfig.shopID);
                        db.ExecSQL($"delete {Common.Param.ServerDataBaseName}RaldalinProductRelationsDetail where ErpProductID=@ErpProductID and shopId=@shopId");

                        foreach (var item in product.items)
                        {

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
                            db.ExecSQL(detailSql);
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
        /// 成功删除商品对应关系
        /// </summary>
        public override bool DeleteProductSuccess(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            // Removes every mapping row of the ERP product in the shop, whether it has one SKU or
            // several.
            string sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductRelations where shopID=@shopID and ErpProductID=@ErpProductID";
            db.AddInParam("ErpProductID", product.ErpProductID);
            db.AddInParam("shopID", raldalinConfig.shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取映射关系中EcShopProductID为null的商品信息
        /// </summary>
        public override List<RaldalinProductRelations> GetProductIsNull(IDataBase db, int shopID)
        {
            // Returns ID and SKU of the shop's mappings that have no shop product ID yet, for
            // UpdateProductIsNull to fill.
            string sql = $@"select ID,EcShopSkuID from {Common.Param.ServerDataBaseName}RaldalinProductRelations where EcShopProductID is null and shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// 更新商品IsNull文字
        /// </summary>
        public override void UpdateProductIsNull(IDataBase db, List<RaldalinProductRelations> productList)
        {
            // One update per item by row ID, with no transaction; results are not checked, so a
            // failed row leaves the rest unaffected.
            foreach (var product in productList)
            {
                string sql = $@"update {Common.Param.ServerDataBaseName}RaldalinProductRelations set EcShopProductID=@EcShopProductID where ID=@ID";
                db.AddInParam("ID", product.ID);
                db.AddInParam("EcShopProductID", product.EcShopProductID);
                db.ExecSQL(sql);
            }
        }

        /// <summary>
        /// 失败的商品记录
        /// </summary>
        public override bool AddProductFail(IDataBase db, RaldalinProductRelations product, RaldalinConfig raldalinConfig)
        {
            // Appends a product failure row; earlier rows for the same ERP product remain.
            string sql = $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinProductFail] ([ErpProductID], [ShopID], [CreateTime], [state], [message]) 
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
        /// 失败的商品记录
        /// </summary>
        public override bool DeleteProductFail(IDataBase db, string ErpProductID, int shopID)
        {
            // Clears the failure rows of one ERP product within the shop.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductFail where ErpProductID=@ErpProductID and shopID=@shopID";
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 失败的商品记录
        /// </summary>
        public override bool DeleteProductFail(IDataBase db, int shopID)
        {
            // Clears every product failure row of the shop.
            var sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductFail where shopID=@shopID";
            db.AddInParam("shopID", shopID);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取开启映射的商品
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductBySkuIds(IDataBase db, int shopID, List<string> skuIds)
        {
            // The SKU IDs are joined by ToJoinSqlString into the IN list; the query returns the
            // mapping rows of the shop that carry any of them.
            var skuIdString = ObjectExtensions.ToJoinSqlString(skuIds);
            var sql = $@"select ID,EcShopSkuID,EcShopSkuNo,EcShopSkuName,EcShopSpecification,ErpProductID,ErpProductName,ErpProductNo from {Common.Param.ServerDataBaseName}RaldalinProductRelations where shopID={shopID} and EcShopSkuID in ({skuIdString})";
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取扩展表中该sku是否存在
        /// </summary>
        public override List<RaldalinProductRelationsDetail> GetProductBySkuIdsFZ(IDataBase db, int shopID, List<string> skuIds)
        {
            // Same IN-list lookup against the colour/size detail table.
            var skuIdString = ObjectExtensions.ToJoinSqlString(skuIds);
            var sql = $@"select 
                                EcShopSkuID,EcShopSkuNo,EcShopSkuName,ErpProductNo,ErpProductName,ErpProductID,ErpSizeName,ErpColorName
                                from {Common.Param.ServerDataBaseName}RaldalinProductRelationsDetail where shopID={shopID} and EcShopSkuID in ({skuIdString})";
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelationsDetail>();
        }

        /// <summary>
        /// 获取一个ERP货品关联的多个电商SKU
        /// </summary>
        public override List<RaldalinProductRelations> GetMutiProductRelations(IDataBase db, int shopId, string erpProductID)
        {
            // Returns all mapping rows of one ERP product in the shop.
            string sql = $@"select * from {Common.Param.ServerDataBaseName}RaldalinProductRelations where ShopId=@ShopId and ErpProductID=@ErpProductID";
            db.AddInParam("ShopId", shopId);
            db.AddInParam("ErpProductID", erpProductID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// 获取一个Erp货品关联到多个Ec商品的集合
        /// </summary>
        public override List<string> GetMutiProductErpProductIdList(IDataBase db, int shopId)
        {
            // Grouping by ERP product and keeping groups with more than one row lists the products
            // mapped to several SKUs: P1 with S1 and S2 is returned, P2 with only S3 is not.
            string sql = $@"select ErpProductId from {Common.Param.ServerDataBaseName}RaldalinProductRelations where ShopId=@ShopId group by ErpProductId having count(0) > 1";
            db.AddInParam("ShopId", shopId);
            return db.GetDataTable(sql).ToStringList("ErpProductId");
        }

        /// <summary>
        /// 通过ErpGoodId删除商品关系
        /// </summary>
        public override bool DeleteProductRelations(IDataBase db, int shopId, List<string> erpProductIdList)
        {
            // Each ERP ID gets its own parameter, @ErpProductID_0, @ErpProductID_1 and so on, and
            // only those parameter names are joined into the IN list, so the ID values are passed
            // as parameters.
            var paramList = new List<string>();
            for (var i = 0; i < erpProductIdList.Count; i++)
            {
                var param = $"ErpProductID_{i}";
                db.AddInParam(param, erpProductIdList[i]);
                paramList.Add($"@{param}");
            }
            db.AddInParam("ShopId", shopId);
            string sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductRelations where ShopID=@shopID and ErpProductID in(" + ObjectExtensions.ToJoinSqlString(paramList) + ");";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加或更新商品价格对应关系
        /// </summary>
        public override bool SetProductPrice(IDataBase db, RaldalinProductRelations raldalinProductRelations)
        {
            // Both the SKU ID and the shop product ID must be non-blank, otherwise false is
            // returned without writing.
            if (string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopSkuID) || string.IsNullOrWhiteSpace(raldalinProductRelations.EcShopProductID))
            {
                return false;
            }

            db.AddInParam("ErpProductID", raldalinProductRelations.ErpProductID);
            db.AddInParam("EcShopSkuID", raldalinProductRelations.EcShopSkuID);
            db.AddInParam("PriceUpdateTime", raldalinProductRelations.PriceUpdateTime);
            db.AddInParam("shopID", raldalinProductRelations.shopID);
            db.AddInParam("Price", raldalinProductRelations.Price);
            db.AddInParam("CostPrice", raldalinProductRelations.CostPrice);
            db.AddInParam("MktPrice", raldalinProductRelations.MktPrice);
            db.AddInParam("unit", raldalinProductRelations.unit);
            db.AddInParam("unitId", raldalinProductRelations.unitId);
            db.AddInParam("remark", raldalinProductRelations.remark);
            db.AddInParam("state", raldalinProductRelations.state);

            // Upsert keyed by ERP product, shop, unit ID and SKU: the insert adds the row only
            // when none exists, and the update in the same batch then writes the values, so a new
            // key is inserted and then rewritten with the same values. The derived columns c1 to
            // c11 must stay in the order of the insert column list, because select * feeds them by
            // position.
            string sql = $@"insert into {Common.Param.ServerDataBaseName}raldalinProductBasePrice(ErpProductID,unit,unitId,Price,CostPrice,MktPrice,PriceUpdateTime,shopID,remark,[state],EcShopSkuID)
                       select * from (select @ErpProductID as c1,@unit as c2,@unitId as c3,@Price as c4,@CostPrice as c5,@MktPrice as c6,
                    @PriceUpdateTime as c7,@shopID as c8,@remark as c9,@state as c10,@EcShopSkuID as c11) a
                    where NOT Exists(select Id from {Common.Param.ServerDataBaseName}raldalinProductBasePrice where ErpProductID=@ErpProductID and shopID=@shopID and unitId=@unitId and EcShopSkuID=@EcShopSkuID);";

            sql += $@" update {Common.Param.ServerDataBaseName}raldalinProductBasePrice set Price=@Price,CostPrice=@CostPrice,MktPrice=@MktPrice,PriceUpdateTime=@PriceUpdateTime,unit=@unit,remark=@remark,[state]=@state
                        where ErpProductID=@ErpProductID and shopID=@shopID and unitId=@unitId and EcShopSkuID=@EcShopSkuID;";

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取渠道最大同步价格时间
        /// </summary>
        public override long GetMaxSyncProductPriceTime(IDataBase db, int shopId)
        {
            // ISNULL turns an empty set into 0, so a shop with no base prices yields 0; the value
            // is parsed as a whole number, so the column must hold integer text.
            string sql = "select ISNULL(MAX(PriceUpdateTime),0) as num from " + Common.Param.ServerDataBaseName +
              "RaldalinProductBasePrice where shopID=" + shopId;
            DataRow dr = db.GetDataRow(sql);
            if (dr != null)
            {
                return long.Parse(dr["num"].ToString());
            }
            return 0;
        }

        /// <summary>
        /// 获取ERP商品信息最大时间
        /// </summary>
        public override long GetMaxSyncProductUpdateTime(IDataBase db, int shopId)
        {
            // Highest ERP product update time among the shop's mappings, 0 when none; after a full
            // TriggerProductUpdate every row holds -1, so this returns -1.
            string sql = "select ISNULL(MAX(ProductUpdateTime),0) as num from " + Common.Param.ServerDataBaseName +
              $"RaldalinProductRelations where shopID={shopId}";
            var dr = db.GetDataRow(sql);
            return dr != null ? long.Parse(dr["num"].ToString()) : 0;
        }

        /// <summary>
        /// 获取发布预售的价格
        /// </summary>
        public override long GetMaxPreSalePriceUpdateTime(IDataBase db, int shopId)
        {
            // Highest RaldalinUpdateTime in the shop's product price table, 0 when empty.
            string sql = "select ISNULL(MAX(RaldalinUpdateTime),0) as num from " + Common.Param.ServerDataBaseName +
              $"RaldalinProductPrice where shopID={shopId}";
            var dr = db.GetDataRow(sql);
            return dr != null ? long.Parse(dr["num"].ToString()) : 0;
        }

        /// <summary>
        /// 清除商品配置数据
        /// </summary>
        public override bool DeleteRaldalinProduct(IDataBase db, int shopId)
        {
            // Removes the shop's product mappings and product failures, leaving the colour/size
            // detail rows.
            var sql = $@"
                delete from {Common.Param.ServerDataBaseName}RaldalinProductRelations where shopID={shopId};
                delete from {Common.Param.ServerDataBaseName}RaldalinProductFail where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清除商品配置数据含子表
        /// </summary>
        public override bool DeleteRaldalinProductFZ(IDataBase db, int shopId)
        {
            // Same as DeleteRaldalinProduct, plus the colour/size detail rows of the shop.
            var sql = $@"
                delete from {Common.Param.ServerDataBaseName}RaldalinProductRelations where shopID={shopId};
                delete from {Common.Param.ServerDataBaseName}RaldalinProductRelationsDetail where shopID={shopId};
                delete from {Common.Param.ServerDataBaseName}RaldalinProductFail where ShopID={shopId};";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 添加商品剂型 规格 功效 AI分析
        /// </summary>
        public override bool AddProductAnalysis(IDataBase db, RaldalinProductSpecAIResult model, bool isAdd)
        {
            // An ERP ID below 1 returns false without writing.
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
            // For an add the delete matches the ERP ID alone, not the shop, so any earlier row for
            // that ID is replaced; the update branch leaves shopID and createTime unchanged.
            if (isAdd)
            {
                sql = $@"delete {Common.Param.ServerDataBaseName}RaldalinProductSpecAIResult where ErpPtypeID=@ErpPtypeID;";
                sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinProductSpecAIResult]
 ([shopID],[ErpPtypeID], [ErpPtypeNo], [ErpPtypeName], [ErpGroupPtypeID], [ErpGroupPtypeName], [ErpGroupPtypeNo],[createTime]) 
VALUES (@shopID,@ErpPtypeID,@ErpPtypeNo,@ErpPtypeName,@ErpGroupPtypeID,@ErpGroupPtypeName,@ErpGroupPtypeNo,@createTime);";
            }
            else
            {
                sql = $@"update {Common.Param.ServerDataBaseName}RaldalinProductSpecAIResult set ErpPtypeID=@ErpPtypeID,ErpPtypeNo=@ErpPtypeNo,ErpPtypeName=@ErpPtypeName,ErpGroupPtypeID=@ErpGroupPtypeID
                        ,ErpGroupPtypeName=@ErpGroupPtypeName,ErpGroupPtypeNo=@ErpGroupPtypeNo
                        where ErpPtypeID=@ErpPtypeID;";
            }

            return (db.ExecSQL(sql));
        }

        /// <summary>
        /// 获取AI商品分类表
        /// </summary>
        public override RaldalinProductSpecAIResult GetProductAnalysisByPtypeId(IDataBase db, string ptypeId)
        {
            // Reads the analysis row by ERP ID alone.
            string sql = $@"select * from {Common.Param.ServerDataBaseName}RaldalinProductSpecAIResult where ErpPtypeID=@ErpPtypeID";
            db.AddInParam("ErpPtypeID", ptypeId);
            return db.GetEntity<RaldalinProductSpecAIResult>(sql);
        }

        /// <summary>
        /// 获取同步库存的erp仓库的配置信息
        /// </summary>
        public override RaldalinStock GetRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, string EcShopSkuID, int shopID)
        {
            // Returns the stock row for one exact product, storage, SKU and shop combination,
            // through GetEntity.
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("EcShopSkuID", EcShopSkuID);
            db.AddInParam("shopid", shopID);
            string sql = $@"select * from {Common.Param.ServerDataBaseName}raldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and EcShopSkuID=@EcShopSkuID and shopid=@shopid";
            return db.GetEntity<RaldalinStock>(sql);
        }

        /// <summary>
        /// 获取同步库存的erp仓库的配置信息
        /// </summary>
        public override RaldalinStock GetFZRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int sizeID, int colorID, int shopID)
        {
            // Colour/size variant of GetRaldalinStock, matched on size and colour IDs instead of
            // SKU.
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("shopid", shopID);
            db.AddInParam("ErpSizeId", sizeID);
            db.AddInParam("ErpColorId", colorID);
            string sql = $@"select * from {Common.Param.ServerDataBaseName}raldalinStock where ErpProductID=@ErpProductID and ErpStorageID=@ErpStorageID and shopid=@shopid and ErpSizeId=@ErpSizeId and ErpColorId=@ErpColorId";
            return db.GetEntity<RaldalinStock>(sql);
        }

        /// <summary>
        /// 添加库存和成本价
        /// </summary>
        public override bool AddRaldalinStock(IDataBase db, StockInfo stock, int state, string msg)
        {
            // Values are read from the StockInfo into locals; Qty is carried as a string.
            string ErpProductID = stock.ErpProductID;
            string ErpStorageID = stock.ErpStorageID;
            int shopid = stock.shopId;
            string Qty = stock.Qty;
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("EcShopSkuID", stock.EcShopSkuID);
            db.AddInParam("Qty", Qty);
            db.AddInParam("ShopID", shopid);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("ErpCostPrice", stock.ErpCostPrice);
            //将sku=null和="0"的数据删除
            string sql = $"delete from  {Common.Param.ServerDataBaseName}[RaldalinStock] where [ErpProductID]=@ErpProductID and [ErpStorageID]=@ErpStorageID and ([EcShopSkuID]='0' or [EcShopSkuID] is null) and [ShopID]=@ShopID ;";
            sql += $"delete from  {Common.Param.ServerDataBaseName}[RaldalinStock] where [ErpProductID]=@ErpProductID and [ErpStorageID]=@ErpStorageID and [EcShopSkuID]=@EcShopSkuID and [ShopID]=@ShopID ;";
            sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinStock] ( [ErpProductID], [ErpStorageID], [EcShopSkuID], [Qty], [ShopID], [CreateTime], [UpdateTime], [ErpCostPrice]) 
                                           VALUES (@ErpProductID, @ErpStorageID, @EcShopSkuID, @Qty, @ShopID, @CreateTime, @UpdateTime, @ErpCostPrice);";

            return (db.ExecSQL(sql));
        }

        public override bool AddFZRaldalinStock(IDataBase db, string ErpProductID, int ErpStorageID, int sizeID, int colorID, int shopid, string Qty)
        {

            // Colour/size stock save: the delete and insert are keyed by product, storage, shop,
            // size and colour, and no SKU or cost price is written.
            db.AddInParam("ErpProductID", ErpProductID);
            db.AddInParam("ErpStorageID", ErpStorageID);
            db.AddInParam("Qty", Qty);
            db.AddInParam("ShopID", shopid);
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("ErpSizeId", sizeID);
            db.AddInParam("ErpColorId", colorID);
            string sql = $"delete from  {Common.Param.ServerDataBaseName}[RaldalinStock] where [ErpProductID]=@ErpProductID and [ErpStorageID]=@ErpStorageID and [ShopID]=@ShopID and [ErpSizeId]=@ErpSizeId and [ErpColorId]=@ErpColorId;";
            sql += $@"INSERT INTO {Common.Param.ServerDataBaseName}[RaldalinStock] ( [ErpProductID], [ErpStorageID], [Qty], [ShopID], [CreateTime], [UpdateTime],[ErpSizeId],[ErpColorId]) 
                                           VALUES (@ErpProductID, @ErpStorageID, @Qty, @ShopID, @CreateTime, @UpdateTime,@ErpSizeId,@ErpColorId);";
            return (db.ExecSQL(sql));
        }

        /// <summary>
        /// 更新库存和成本价
        /// </summary>
        public override bool UpdateRaldalinStock(IDataBase db, RaldalinStock stock, string Qty, int state, long RaldalinUpdateTime, string msg)
        {
            // The target row is identified only by ID, and the other deletes look up its product,
            // storage, SKU and shop through subqueries on that ID.
            db.AddInParam("ID", stock.ID);
            db.AddInParam("Qty", Qty);
            db.AddInParam("UpdateTime", DateTime.Now);
            db.AddInParam("ErpCostPrice", stock.ErpCostPrice);
            //将sku=null和="0"的数据删除
            string sql = $@"delete from  {Common.Param.ServerDataBaseName}RaldalinStock where 
                        [ErpProductID]=ISNULL((select top 1 ErpProductID from  {Common.Param.ServerDataBaseName}RaldalinStock where Id=@ID),-9999) 
                    and [ErpStorageID]=ISNULL((select top 1 ErpStorageID from  {Common.Param.ServerDataBaseName}RaldalinStock where Id=@ID),-9999) 
                    and ([EcShopSkuID]='0' or [EcShopSkuID] is null)
                    and [ShopID]=(select top 1 ShopID from  {Common.Param.ServerDataBaseName}RaldalinStock where Id=@ID)
                    and ID!=@ID;";
            // Removes duplicate rows with the same SKU as the target, so stock with ID 40 keeps
            // its row while another (P1, W1, S9) row with ID 41 is deleted.
            sql += $@"delete from  {Common.Param.ServerDataBaseName}RaldalinStock where 
                    [ErpProductID]=ISNULL((select top 1 ErpProductID from  {Common.Param.ServerDataBaseName}RaldalinStock where Id=@ID),-9999) 
                and [ErpStorageID]=ISNULL((select top 1 ErpStorageID from  {Common.Param.ServerDataBaseName}RaldalinStock where Id=@ID),-9999) 
                and [EcShopSkuID]=ISNULL((select top 1 EcShopSkuID from  {Common.Param.ServerDataBaseName}RaldalinStock where Id=@ID),'-9999') 
                and [ShopID]=(select top 1 ShopID from  {Common.Param.ServerDataBaseName}RaldalinStock where Id=@ID)
                and ID!=@ID;";
            // Only the target row gets the new quantity, time and the cost price carried on the
            // stock object.
            sql += $"update {Common.Param.ServerDataBaseName}RaldalinStock set Qty=@Qty,UpdateTime=@UpdateTime,ErpCostPrice=@ErpCostPrice where ID=@ID";

            return (db.ExecSQL(sql));
        }

        /// <summary>
        /// 清除库存配置数据
        /// </summary>
        public override bool DeleteRaldalinStock(IDataBase db, int shopID)
        {
            // Removes every stock row of the shop.
            string sql = $"delete {Common.Param.ServerDataBaseName}RaldalinStock where shopID=@shopID";
            db.AddInParam("shopID", shopID);

            return (db.ExecSQL(sql));
        }

        /// <summary>
        /// 更新主动拉取库存记录标志
        /// </summary>
        public override bool UpdateStorageTime(IDataBase db, int shopId, string time)
        {
            // Stores the storage pull time for the shop in its config row.
            var sql = $@"update raldalin_sys_data..RaldalinConfig set StorageTime=@StorageTime where shopID=@shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("StorageTime", time);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 清空所有库存
        /// </summary>
        public override bool deleteAllStock(IDataBase db, int shopId)
        {
            // Removes every stock row of the shop through the table named directly here.
            string sql = $"delete from raldalin_sys_data..RaldalinStock where shopId=@shopID";
            db.AddInParam("shopID", shopId);

            return (db.ExecSQL(sql));
        }

        public override bool deleteStockByErpPId(IDataBase db, int shopId, string erpId)
        {
            // Removes the shop's stock rows for one ERP product.
            string sql = $"delete from raldalin_sys_data..RaldalinStock where shopId=@shopID  and ErpProductID=@ErpProductID";

            db.AddInParam("shopID", shopId);
            db.AddInParam("ErpProductID", erpId);

            return (db.ExecSQL(sql));
        }

        /// <summary>
        /// 触发商品强制更新
        /// </summary>
        public override bool TriggerProductUpdate(IDataBase db, int shopId, string ErpProductID)
        {
            // Appending "_" makes the stored ERP number differ from the ERP value and -1 puts the
            // update time below any real time; each call adds another underscore, so two calls
            // turn "A01" into "A01__".
            string sql = $@"update {Common.Param.ServerDataBaseName}RaldalinProductRelations set ErpProductNo=ErpProductNo+'_',ProductUpdateTime='-1' where shopID='{shopId}'";
            // A blank ERP product ID leaves the filter at shop level, marking every mapping row of
            // the shop.
            if (!string.IsNullOrWhiteSpace(ErpProductID))
            {
                db.AddInParam("ErpProductID", ErpProductID);
                sql += $@" and ErpProductID=@ErpProductID";
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 触发客户强制更新
        /// </summary>
        public override bool TriggerCustomerUpdate(IDataBase db, int shopId)
        {
            // Appends "_" to the ERP number of every customer mapping of the shop, with no
            // per-customer filter.
            string sql = $@"update {Common.Param.ServerDataBaseName}RaldalinCustomerRelations set ErpBtypeNo=ErpBtypeNo+'_' where shopID='{shopId}'";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取同步订单设置
        /// </summary>
        public override List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db, int shopId, int orderType = -1, int orderUsing = -1)
        {
            // The -1 defaults mean no filter, and any value above -1, 0 included, adds its
            // condition.
            var sql = $@"SELECT * from {Common.Param.ServerDataBaseName}RaldalinUpOrderBillConfig WHERE ShopId=@shopId";
            if (orderType > -1)
            {
                sql += " and OrderType=@OrderType";
                db.AddInParam("OrderType", orderType);
            }
            if (orderUsing > -1)
            {
                sql += " and OrderUsing=@OrderUsing";
                db.AddInParam("OrderUsing", orderUsing);
            }
            db.AddInParam("shopId", shopId);
            DataTable dt = db.GetDataTable(sql);
            // Returns null, not an empty list, when nothing matches.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinUpOrderBillConfig>();
            }
            return null;
        }
        public override List<int> SetRaldalinUpOrderBillConfig(IDataBase db, List<RaldalinUpOrderBillConfig> list)
        {
            string sql;
            List<int> listId = new List<int>();
            // The whole list is saved in one transaction that is committed or rolled back after
            // the loop.
            db.BeginTransaction();
            foreach (var model in list)
            {
                // Parameters are re-registered on every pass, so each statement sees the current
                // model's values.
                db.AddInParam("shopID", model.shopID);

                //当单据更新时
                if (model.ID > 0)
                {
                    db.AddInParam("ID", model.ID);
                    db.AddInParam("OrderUsing", model.OrderUsing ? 1 : 0);
                    db.AddInParam("OrderStatus", model.OrderStatus);
                    db.AddInParam("BeginTime", model.BeginTime);
                    db.AddInParam("CreateTime", DateTime.Now);
                    // Existing IDs are updated; an ID is added to the result only when its update
                    // succeeds, and a failed update is omitted without ending the transaction.
                    sql = $@"update {Common.Param.ServerDataBaseName}RaldalinUpOrderBillConfig set OrderUsing=@OrderUsing,OrderStatus=@OrderStatus,BeginTime=@BeginTime,CreateTime=@CreateTime where ShopId=@shopId and ID=@ID";
                    if (db.ExecSQL(sql))
                    {
                        listId.Add(model.ID);
                    }
                }
                //当新增单据设置时
                else if (model.ID == 0 && model.OrderUsing)
                {
                    db.AddInParam("OrderType", model.OrderType);
                    db.AddInParam("OrderCode", model.OrderCode);
                    db.AddInParam("OrderName", model.OrderName);
                    db.AddInParam("OrderStatus", model.OrderStatus);
                    db.AddInParam("BeginTime", model.BeginTime);
                    db.AddInParam("Condition", model.Condition);
                    db.AddInParam("CreateTime", DateTime.Now);
                    sql = $@"INSERT INTO {Common.Param.ServerDataBaseName}RaldalinUpOrderBillConfig (shopID,OrderUsing,OrderType,OrderCode,OrderName,BeginTime,OrderStatus,Condition,CreateTime) VALUES (@shopID,1,@OrderType,@OrderCode,@OrderName,@BeginTime,@OrderStatus,@Condition,@CreateTime);select @@IDENTITY;";
                    // The insert returns the new identity through select @@IDENTITY, and
                    // ToInt32IfNull(-1) makes a missing value -1.
                    int id = db.ExecSQLReturnObj(sql).ToInt32IfNull(-1);
                    listId.Add(id);
                }

            }
            // Any -1 from an insert rolls the whole batch back and returns null; otherwise the IDs
            // saved or updated are returned.
            if (listId.Where(p => p < 0).Any())
            {
                db.RollbackTransaction();
                return null;
            }
            db.CommitTransaction();
            return listId;
        }
        /// <summary>
        /// 获取qct单据设置
        /// </summary>
        public override List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfigByOrderCode(IDataBase db, int shopId, string[] orderCode, int orderType = -1)
        {
            // The order codes are joined by ToJoinSqlString into the IN list; the type filter
            // applies only for values above 0, and an empty result comes back as an empty list.
            var sql = $@"SELECT * from {Common.Param.ServerDataBaseName}RaldalinUpOrderBillConfig WHERE ShopId=@shopId and OrderCode in (" + ObjectExtensions.ToJoinSqlString(orderCode) + ")";
            if (orderType > 0)
            {
                sql += " and OrderType=@OrderType";
                db.AddInParam("OrderType", orderType);
            }
            db.AddInParam("shopId", shopId);
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinUpOrderBillConfig>();
            }
            return new List<RaldalinUpOrderBillConfig>();
        }

        public override List<RaldalinUpOrderBillConfig> GetRaldalinUpOrderBillConfig(IDataBase db, int userId, string[] orderCode, int orderType = -1)
        {
            // Holds the integer value of EnumShopType.PDA as text, used to choose the config row
            // whose shop supplies ShopId.
            string jsonTsingStr = ((int)Model.Enum.EnumShopType.PDA).ToString();
            // The query is assembled inside exec('...'), so @userId, @OrderCode and @OrderType are
            // concatenated into that text; that is why they are registered as strings, since
            // adding an int to quoted text in T-SQL would attempt a numeric conversion.
            var sql = $@"exec('SELECT * from {Common.Param.ServerDataBaseName}RaldalinUpOrderBillConfig WHERE ShopId=(select top 1 ShopId from {Common.Param.ServerDataBaseName}RaldalinConfig where userID='+@userId+' and ecshopType=" + jsonTsingStr + ") and OrderCode in ('+@OrderCode+')";
            if (orderType > 0)
            {
                // The optional type filter closes the quoted fragment after the code list and
                // opens another after the value.
                sql += " and OrderType='+@OrderType+'";
                db.AddInParam("OrderType", orderType.ToString());
            }
            // Closes the last quoted fragment and the exec call, with or without the type filter.
            sql += @"')";
            db.AddInParam("userId", userId.ToString());
            // The joined order-code text is pasted inside in(...) of the executed query.
            db.AddInParam("OrderCode", ObjectExtensions.ToJoinSqlString(orderCode));
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinUpOrderBillConfig>();
            }
            return new List<RaldalinUpOrderBillConfig>();
        }
        /// <summary>
        /// 设置单据上传高级配置
        /// </summary>
        public override bool SetUpSeniorConfing(IDataBase db, int shopId, int id, UpOrderSetup orderSetup)
        {
            // The setup object is stored as JSON in Condition, and CreateTime is refreshed to the
            // save time.
            db.AddInParam("shopID", shopId);
            db.AddInParam("ID", id);
            db.AddInParam("Condition", orderSetup.GetJsonByObj());
            db.AddInParam("CreateTime", DateTime.Now);
            var sql = $@"update {Common.Param.ServerDataBaseName}RaldalinUpOrderBillConfig set Condition=@Condition,CreateTime=@CreateTime where ShopId=@shopId and ID=@ID";
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取单据配置（高级配置）
        /// </summary>
        public override UpOrderSetup GetUpOrderSetupByOrderCode(IDataBase db, int shopId, string orderCode, int orderType)
        {
            // Reads back the JSON saved by SetUpSeniorConfing for one order code and type.
            var sql = $@"SELECT Condition from  {Common.Param.ServerDataBaseName}RaldalinUpOrderBillConfig WHERE ShopId='{shopId}' and OrderCode =@OrderCode  and OrderType=@OrderType";
            db.AddInParam("OrderCode", orderCode);
            db.AddInParam("OrderType", orderType);
            var result = db.GetString(sql);
            // No row or an empty Condition yields a default UpOrderSetup instead of null.
            if (string.IsNullOrEmpty(result))
            {
                return new UpOrderSetup();
            }
            return result.ParseFormJson<UpOrderSetup>();
        }
        /// <summary>
        /// 该订单是否存在
        /// </summary>
        public override string IsExitByWMSNumber(IDataBase db, string wmsBillNo, int shopId, int orderType)
        {
            var tableName = "RaldalinUpInOrder";
            // Type 2 reads the out-order table; every other value uses the in-order table.
            if (orderType == 2)
            {
                tableName = "RaldalinUpOutOrder";
            }
            var sql = $"select CallBackErpNewOrderNo from {Common.Param.ServerDataBaseName}{tableName} where CallBackOrderNo like @Number and ShopId={shopId};";
            // ClearParam drops values registered earlier on this IDataBase, so only @Number
            // reaches the query.
            db.ClearParam();
            // The number is matched as a substring, so "WMS1" also finds "WMS10".
            db.AddInParam("Number", $"%{wmsBillNo}%");
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Returns the first matching row's first column, the callback ERP order number, or
                // "" when none.
                return dt.Rows[0][0].ToString();
            }
            return "";
        }

        public override RaldalinUpOrderBase GetUploadOrder(IDataBase db, string erpOrderNo, int shopId, int vchType, int orderType)
        {
            var tableName = "[RaldalinUpInOrder]";
            if (orderType == 2)
            {
                tableName = "[RaldalinUpOutOrder]";
            }
            // Matches the number against either the ERP or the third-party order number; vchType
            // is compared as quoted text and rows with IsSync below 0 are left out.
            var sql = $"select top  1 * from {Common.Param.ServerDataBaseName}{tableName} where (ErpOrderNo=@ErpOrderNo or ThirdOrderNo=@ErpOrderNo) and ShopId={shopId} and ErpOrderType='{vchType}'  and IsSync>=0";
            db.ClearParam();
            db.AddInParam("ErpOrderNo", erpOrderNo);

            return (db.GetEntity<RaldalinUpOrderBase>(sql));
        }

        public override List<RaldalinUpOrderBase> GetUploadOrderList(IDataBase db, string erpOrderNo, int shopId, int vchType, int orderType)
        {
            var tableName = "[RaldalinUpInOrder]";
            if (orderType == 2)
            {
                tableName = "[RaldalinUpOutOrder]";
            }
            // Prefix match: "SO1" finds "SO1", "SO1-2" and "SO10"; negative IsSync rows are left
            // out as in GetUploadOrder.
            var sql = $"select * from {Common.Param.ServerDataBaseName}{tableName} where ErpOrderNo like @ErpOrderNo and ShopId={shopId} and ErpOrderType='{vchType}'  and IsSync>=0";
            // Earlier parameters are cleared so only @ErpOrderNo is sent with this query.
            db.ClearParam();
            db.AddInParam("ErpOrderNo", $"{erpOrderNo}%");

            return db.GetEntityList<RaldalinUpOrderBase>(sql);
        }

        public override List<RaldalinUpOrderItem> GetRaldalinUpOrderItem(IDataBase db, int ShopId, string erpOrderNo, string erpOrderType)
        {
            // Unlike the methods just above, this one does not clear earlier parameters before
            // registering its own.
            db.AddInParam("ErpOrderNo", erpOrderNo);
            db.AddInParam("ErpOrderType", erpOrderType);
            // Returns the item lines of one uploaded order, matched exactly on order number and
            // order type within the shop.
            return db.GetEntityList<RaldalinUpOrderItem>($"select * from  {Common.Param.ServerDataBaseName}RaldalinUpOrderItem where ShopId={ShopId} and ErpOrderNo=@ErpOrderNo and ErpOrderType=@ErpOrderType");
        }
    }
}
