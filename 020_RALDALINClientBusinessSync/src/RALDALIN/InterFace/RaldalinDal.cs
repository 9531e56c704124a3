/*
 * Reads and writes per-shop sync data in a SQL Server database through an IDataBase object, which
 * collects named parameters with AddInParam before it runs a statement with ExecSQL or a query
 * helper. One group of methods keeps a list of selected customers: a paged read, inserts copied
 * from btype, and deletes. Another group replaces relation rows that pair a shop store with an ERP
 * customer, counts sync rows per shop, and clears relation and fail tables. The rest read @@DBTS
 * as a hex literal and read and write the shop's RaldalinConfig row. Every statement is limited to
 * the given shop, and every method is virtual except AddRaldalinSyncCustomer and ColumnToOjbect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract partial class RaldalinDal
    {
        /// <summary>
        /// Returns one page of the shop's selected customers whose ErpCustomerName contains
        /// keyword. shopId is formatted into the SQL and keyword goes in as a parameter. A null
        /// keyword becomes an empty string, so the pattern is '%%' and every non-null name matches.
        /// The paging values passed in are copied back into the result next to the totals.
        /// </summary>
        public virtual QueryListResult<BtypeInfo> GetRaldalinSyncCustomerList(IDataBase db, int shopId,int pageIndex, int pageSize, string keyword)
        {
            // The aliases rename the selection columns to BtypeID, BUserCode and BFullName, and
            // ToEntitiyList then reads the rows under those names.
            string sql = string.Format(@"select ID, erpCustomerId as BtypeID, erpCustomerNo as BUserCode, ErpCustomerName as BFullName, shopId from RaldalinCustomerSelect where shopId = {0} and ErpCustomerName like '%' + @keyword + '%'",shopId);
            int recordTotal = 0;
            int pageTotal = 0;
            db.AddInParam("keyword", keyword ?? string.Empty);
            // PageSize is set before GetResultToTable. The query goes in as the derived table y,
            // with y.BtypeID as AddSelect's second argument, and recordTotal and pageTotal come
            // back as out values.
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y", "y.BtypeID");
            DataTable dt = db.GetResultToTable(pageIndex, out recordTotal, out pageTotal);
            return new QueryListResult<BtypeInfo>()
            { 
                list = dt.ToEntitiyList<BtypeInfo>(),
                count = recordTotal,
                pagecount = pageTotal,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// Copies btype rows into the shop's selection list when their btypeid appears in the
        /// comma-separated bIds. Wrapping both sides in commas matches whole ids only. For example,
        /// bIds "12,5" becomes ",12,5,". Btypeid 5 gives ",5,", which is found. Btypeid 1 gives
        /// ",1,", which is not found, because in ",12,5," the ",1" is followed by "2".
        /// </summary>
        public bool AddRaldalinSyncCustomer(IDataBase db, int shopId,string bIds)
        {
            string sql = @"insert into RaldalinCustomerSelect (erpCustomerId, erpCustomerNo, ErpCustomerName, shopId)  select btypeid, busercode, bfullname,{0} from btype where CHARINDEX(',' + btypeid + ',', ',' + @bIds + ',') > 0";
            sql = string.Format(sql, shopId);
            // A null bIds becomes an empty string, so the search text is ",,".
            db.AddInParam("bIds", bIds ?? string.Empty);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Removes selected customers of this shop whose erpCustomerId is in bIds. It uses the same
        /// comma-wrapped CHARINDEX match as AddRaldalinSyncCustomer, so "3" does not match an id of
        /// 13.
        /// </summary>
        public virtual bool DeleteRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            string sql = @"delete RaldalinCustomerSelect where shopId = {0} and CHARINDEX(','+erpCustomerId+',',','+@bIds+',') > 0;";
            sql = string.Format(sql, shopId);
            db.AddInParam("bIds", bIds ?? string.Empty);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Overload without ids, which clears the shop's whole selection list.
        /// </summary>
        public virtual bool DeleteRaldalinSyncCustomer(IDataBase db, int shopId)
        {
            string sql = string.Format(@"delete RaldalinCustomerSelect where shopId={0};", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 触发客户增量更新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual bool TriggerCustomerUpdate(IDataBase db, int shopId)
        {
            // Appends one underscore to ErpBtypeNo on every relation row of the shop. Each call
            // adds another, so "C001" becomes "C001_" and then "C001__". shopId is quoted here,
            // unlike in the other statements.
            var sql = string.Format("update RaldalinCustomerRelations set ErpBtypeNo=ErpBtypeNo+'_' where shopID='{0}'", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Replaces relation rows for the given store/customer pairs: RemoveCustomerRelations first
        /// deletes existing rows with the same ErpBtypeID and EcShopStoreID, and then every pair is
        /// inserted again. Adding the same pair twice therefore leaves one row per call, not two.
        /// The table name gets the prefix QCTDBFullName from FactoryQCTDB for this shop. The method
        /// returns true when it finishes, and errors from ExecSQL come out as exceptions.
        /// </summary>
        public virtual bool AddCustomerRelations(IDataBase db, int shopId, List<RaldalinCustomerRelations> raldalinCustomers)
        {
            ERPVersionDBNameSpace dbSpace = FactoryQCTDB.GetDBSpaceName(shopId.ToString());
            RemoveCustomerRelations(db, shopId, raldalinCustomers);
            StringBuilder sql = new StringBuilder(@"insert into " + dbSpace.QCTDBFullName + @"RaldalinCustomerRelations (EcShopStoreID, EcShopStoreNo, EcShopStoreName, ErpBtypeID, ErpBtypeNo,
                                      ErpBtypeName, CreateTime, shopID, YsTotal, YfTotal, IsEcDelete) values");
            List<string> valuesSql = new List<string>();
            // One timestamp string is taken before the loop, so every row inserted in this call
            // gets the same CreateTime, written as a literal.
            string currentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            for (int i = 0; i < raldalinCustomers.Count; i++)
            {
                RaldalinCustomerRelations model = raldalinCustomers[i];
                // Each parameter name ends with the row index, so row 2 uses @EcShopStoreID2 and
                // so on. Names stay unique across all batches of the call.
                db.AddInParam(string.Format("EcShopStoreID{0}", i), model.EcShopStoreID);
                db.AddInParam(string.Format("EcShopStoreNo{0}", i), model.EcShopStoreNo);
                db.AddInParam(string.Format("EcShopStoreName{0}", i), model.EcShopStoreName);
                db.AddInParam(string.Format("ErpBtypeID{0}", i), model.ErpBtypeID);
                db.AddInParam(string.Format("ErpBtypeNo{0}", i), model.ErpBtypeNo);
                db.AddInParam(string.Format("ErpBtypeName{0}", i), model.ErpBtypeName);
                // Every placeholder {0} to {5} receives i, so each tuple refers to its own row's
                // six parameters. YsTotal, YfTotal and IsEcDelete are set to the constant 0.
                valuesSql.Add(string.Format(@"
(@EcShopStoreID{0},@EcShopStoreNo{1},@EcShopStoreName{2},@ErpBtypeID{3},@ErpBtypeNo{4},@ErpBtypeName{5},'{6}',{7},0,0,0)", i, i, i, i, i, i, currentTime, shopId));
                // Every 300 tuples, and the last ones, go out as one multi-row insert: 1800
                // parameters stay under SQL Server's 2100 per statement. The result of ExecSQL is
                // ignored; a failed insert throws.
                if (valuesSql.Count == 300 || i == raldalinCustomers.Count - 1)
                {
                    // With 650 rows, statements go out at i = 299 (300 rows), at i = 599 (300
                    // rows) and at i = 649 (the last 50).
                    db.ExecSQL(sql.ToString() + string.Join(",", valuesSql));
                    // Clearing the list makes the next statement start with only the rows added
                    // after this one.
                    valuesSql.Clear();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the existing relation rows whose (ErpBtypeID, EcShopStoreID) pair appears in
        /// raldalinCustomers. The lookup selects only by ERP id, and the pair check runs in memory.
        /// For example, with input (B1,S1) and stored rows (B1,S1) with ID 7 and (B1,S2) with ID 8,
        /// only ID 7 is deleted. The method returns true whether or not anything matched.
        /// </summary>
        public virtual bool RemoveCustomerRelations(IDataBase db, int shopId, List<RaldalinCustomerRelations> raldalinCustomers)
        {
            ERPVersionDBNameSpace dbSpace = FactoryQCTDB.GetDBSpaceName(shopId.ToString());
            string raldalinDbName = dbSpace.QCTDBFullName;
            List<string> listErpIdsParams = new List<string>();
            int i = 0;
            // The prefix comes from db, so the placeholders written into the IN list, such as
            // "@erpIds0", use the same syntax as the parameters that AddInParam registers without
            // a prefix.
            string paramProfix = db.GetParameterPrefix();
            // The lambda captures i, and i is incremented after each item, so the ids get erpIds0,
            // erpIds1 and so on, in list order.
            raldalinCustomers.ForEach(N =>
                {
                    db.AddInParam(string.Format("erpIds{0}", i), N.ErpBtypeID);
                    listErpIdsParams.Add(string.Format("{0}erpIds{1}", paramProfix,i));
                    i++;
                });
            string sql2 = string.Format(@"select ID,EcShopStoreID,ErpBtypeID from {0}RaldalinCustomerRelations where ErpBtypeID in ({1}) and shopId={2}", raldalinDbName, string.Join(",", listErpIdsParams), shopId);
            var listResult = db.GetEntityList<RaldalinCustomerRelations>(sql2);
            List<int> removeIds = new List<int>();
            if (listResult != null && listResult.Any())
            {
                foreach (var item in listResult)
                {
                    // A stored row is kept for deletion only when both its ERP id and its store id
                    // match at least one input item.
                    if (raldalinCustomers.Count(m => m.ErpBtypeID == item.ErpBtypeID && m.EcShopStoreID == item.EcShopStoreID) > 0)
                    {
                        removeIds.Add(item.ID);
                    }
                }
            }
            if (removeIds.Any())
            {
                // The IDs are integers read from the database and joined into one IN list, so a
                // single delete removes all matches.
                db.ExecSQL(" delete from " + raldalinDbName + "RaldalinCustomerRelations where id in (" + string.Join(",", removeIds) + ")");
            }
            return true;
        }

        /// <summary>
        /// Returns one row with seven per-shop counts, under the aliases PriceCount, CutomerCount,
        /// productCount, StorageCount, SupplierCount, EmployeeCount and StockCount. Callers read
        /// the counts by these exact names.
        /// </summary>
        public virtual DataRow GetSyncCount(IDataBase db, int shopId)
        {
            string qtcSql = string.Format(@"
                    select 
                    (select COUNT(0) from  RaldalinPriceTrace where ShopID={0}) as PriceCount,
                    (select COUNT(0) from RaldalinCustomerRelations where shopID={0}) as CutomerCount,
                    (select COUNT(0) from RaldalinProductRelations where shopID={0}) as productCount,
                    (select COUNT(0)  from RaldalinStorageRelations where shopID={0}) as StorageCount,
                    (select COUNT(0) from RaldalinSupplierRelations where shopID={0}) as SupplierCount,
                    (select COUNT(0)  from RaldalinEmployeeRelations where shopID={0}) as EmployeeCount,
                    (select  COUNT(0) from RaldalinStock where ShopID={0}) as StockCount", shopId);
            return db.GetDataRow(qtcSql);
        }

        /// <summary>
        /// In one batch, turns off the shop's three customer sync flags and deletes its customer
        /// relation and customer fail rows. After this, a later sync run starts with no customer
        /// state for the shop.
        /// </summary>
        public virtual bool DeleteRaldalinCustomer(IDataBase db, int shopId)
        {
            string sql = string.Format(@"
               update RaldalinConfig set isSyncCustomer=0,isSyncDeleteCustomer=0,isSyncUpdateCustomer=0 where shopID={0};
                delete from RaldalinCustomerRelations where shopID={0};
                delete from RaldalinCustomerFail where ShopID={0};",shopId);
            return db.ExecSQL(sql);
        }

        public virtual bool TryDeleteRaldalinCustomer(IDataBase db, int shopId)
        {
            // The batch runs only when RaldalinCustomerRelations exists as a user table, so it is a
            // no-op on a database that never had that table.
            var sql = string.Format(@"
                    IF  EXISTS ( SELECT *
                                     FROM   sysobjects
                                     WHERE  id = OBJECT_ID('[RaldalinCustomerRelations]') AND OBJECTPROPERTY(id, 'IsUserTable') = 1 ) 
                    begin
                            update RaldalinConfig set isSyncCustomer=0,isSyncDeleteCustomer=0,isSyncUpdateCustomer=0 where shopID={0};
                            delete from RaldalinCustomerRelations where shopID={1};
                            delete from RaldalinCustomerFail where ShopID={2};
                    end
                ", shopId, shopId, shopId);
            // Apart from the table-existence check, this does the same work as
            // DeleteRaldalinCustomer.
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears the shop's employee fail rows, employee relations, salesman relations and
        /// salesman upload log in one batch. No config flags are changed, unlike the customer
        /// cleanup.
        /// </summary>
        public virtual bool DeleteRaldalinEmployee(IDataBase db, int shopId)
        {
            string sql = string.Format(@"
                delete from RaldalinEmployeeFail where shopID={0};
                delete from RaldalinEmployeeRelations where ShopID={0};
                delete from RaldalinEmployeeSalesManRelations where ShopID={0};
                delete from RaldalinCustomerSalesManRelationUploadLog where ShopID={0};", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears the shop's supplier fail rows and supplier relations. Supplier sync flags in
        /// RaldalinConfig are left as they are.
        /// </summary>
        public virtual bool DeleteRaldalinSupplier(IDataBase db, int shopId)
        {
            string sql = string.Format(@"
                delete from RaldalinSupplierFail where shopID={0};
                delete from RaldalinSupplierRelations where ShopID={0};",shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears the shop's storage fail rows and storage relations. Storage sync flags in
        /// RaldalinConfig are left as they are.
        /// </summary>
        public virtual bool DeleteRaldalinStorage(IDataBase db, int shopId)
        {
            string sql = string.Format(@"
                delete from RaldalinStorageFail where shopID={0};
                delete from RaldalinStorageRelations where ShopID={0};", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 将byte[]格式的dbts转换为string格式
        /// </summary>
        /// <returns></returns>
        public virtual string ConvertToTimeSpanString(object objTs)
        {
            // BitConverter.ToString writes the bytes as dash-separated hex pairs. Removing the
            // dashes and adding "0x" gives a SQL hex literal, so the bytes 00 1A FF become
            // "0x001AFF". If objTs is not a byte array, dbts is null and BitConverter.ToString
            // throws ArgumentNullException.
            byte[] dbts = objTs as byte[];
            return "0x" + System.BitConverter.ToString(dbts).Replace("-", "");
        }

        /// <summary>
        ///获取DB dbts
        /// </summary>
        /// <returns></returns>
        public virtual string GetDBTS(IDataBase db, string table = "")
        {
            // Without a table name, the current database's @@DBTS is read directly.
            string sqlStr = "SELECT @@DBTS";
            if (!string.IsNullOrEmpty(table))
            {
                // With a table name the same @@DBTS value is read once per row, and top 1 keeps it
                // to one row; an empty table returns no row, so ISNULL falls back to @@DBTS.
                sqlStr = "SELECT ISNULL((SELECT top 1 @@DBTS from  " + table + "), @@DBTS)";
            }
            // GetBytes returns the value as an object, and ConvertToTimeSpanString turns it into
            // the hex literal string.
            return ConvertToTimeSpanString(db.GetBytes(sqlStr));
        }

        public virtual RaldalinConfig GetRaldalinConfig(IDataBase db, string shopID)
        {
            // A null db fails at once with ArgumentNullException rather than failing later inside
            // AddInParam.
            if(db == null)
                throw new ArgumentNullException("db");
            db.AddInParam("shopID", shopID);

            string sql = "select * from RaldalinConfig where shopID=@shopID";

            // ColumnToOjbect is passed as the converter that ToEntity calls with a column name and
            // its string value.
            return db.GetDataTable(sql).ToEntity<RaldalinConfig>(ColumnToOjbect);
        }

        protected RaldalinConfigExtcfg ColumnToOjbect(string fileName, string json)
        {
            // Only the extCfg column is parsed, from JSON into RaldalinConfigExtcfg; every other
            // column gets null from this method.
            if (fileName != "extCfg")
                return null;
            return json.ParseFormJson<RaldalinConfigExtcfg>();
        }

        public virtual bool updatePriceTraceIndexPage(IDataBase db, int shopId, int indexPage)
        {
            // Stores the page index for the price trace of this shop's config row.
            string sql = "update RaldalinConfig set PriceTraceIndexPage=@PriceTraceIndexPage where shopID=@shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("PriceTraceIndexPage", indexPage);
            return db.ExecSQL(sql);
        }

        public virtual bool UpdatePriceTraceTime(IDataBase db, int shopId, string time)
        {
            string sql = "update RaldalinConfig set PriceTraceTime=@PriceTraceTime where shopID=@shopID;";
            // An empty, null or "0" time also deletes the shop's RaldalinPriceTrace rows in the
            // same batch, so a reset of the time also drops the traced prices.
            if (string.IsNullOrEmpty(time) || time == "0")
            { 
                sql += "DELETE from RaldalinPriceTrace where ShopID=@shopID;";
            }
            db.AddInParam("shopID", shopId);
            // time is passed unchanged, so a null or "0" is written to PriceTraceTime as given.
            db.AddInParam("PriceTraceTime", time);
            return db.ExecSQL(sql);
        }

        public virtual bool UpdateConfigAuthority(IDataBase db, int shopId, string authority)
        {
            // Changes only Authority on the shop's config row.
            string sql = @"update RaldalinConfig set Authority=@Authority 
                        where shopID=@shopID";
            db.AddInParam("shopID", shopId);
            db.AddInParam("Authority", authority);
            return db.ExecSQL(sql);
        }

        public virtual bool addConfig(IDataBase db, RaldalinConfig model)
        {
            string sql;
            if (db.GetInt32(string.Format("select count(0) from RaldalinConfig where shopId={0}", model.shopID)) > 0)
            {
                sql = @"update RaldalinConfig set 
                        userID=@userID,userName=@userName,shopID=@shopID,shopName=@shopName,ecshopType=@ecshopType,shopUrl=@shopUrl,
                        appKey=@appKey,appSecret=@appSecret,AccessToken=@AccessToken,ErpCode=@ErpCode,ErpName=@ErpName,Authority=@Authority                     
                        where shopID=@shopID";
            }
            else
            {
                sql = @"insert into RaldalinConfig (
                    userID,userName,shopID,shopName,ecshopType,shopUrl,appKey,appSecret,AccessToken,ErpCode,ErpName,extCfg,Authority
                    ) values(
                    @userID,@userName,@shopID,@shopName,@ecshopType,@shopUrl,@appKey,@appSecret,@AccessToken,@ErpCode,@ErpName,@extCfg,@Authority);";
            }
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
            return db.ExecSQL(sql);
        }

        public virtual bool UpdateConfig(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // Writes the Erec to Srec fields, all sync flags, InitProduct, InitStock, IsUpgrade,
            // Authority, the three price types, orderState and extCfg for one shop. Connection
            // fields such as appKey, appSecret and AccessToken are not touched; addConfig writes
            // those.
            string sql = @"UPDATE [RaldalinConfig]  set [Erec] = @Erec,[Brec] = @Brec,[Krec] = @Krec,[Drec] = @Drec,[Srec] = @Srec,
                              isSyncOrder=@isSyncOrder,isSyncOrderCallBack=@isSyncOrderCallBack,isSyncStock=@isSyncStock,extCfg=@extCfg,
                              isSyncProduct=@isSyncProduct,InitProduct=@InitProduct,InitStock=@InitStock,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,IsUpgrade=@IsUpgrade,Authority=@Authority,isSyncUpdateProduct=@isSyncUpdateProduct,
                              isSyncDeleteProduct=@isSyncDeleteProduct,isSyncProductStatus=@isSyncProductStatus,isSyncUpdateStorage=@isSyncUpdateStorage,isSyncDeleteStorage=@isSyncDeleteStorage,
                              isSyncUpdateCustomer=@isSyncUpdateCustomer,isSyncDeleteCustomer=@isSyncDeleteCustomer,isSyncWaveOrder=@isSyncWaveOrder,isSyncBuy=@isSyncBuy,
                              isSyncSupplier=@isSyncSupplier,isSyncUpdateSupplier=@isSyncUpdateSupplier,isSyncDeleteSupplier=@isSyncDeleteSupplier,
                              isSyncEmployee=@isSyncEmployee,isSyncDeleteEmployee=@isSyncDeleteEmployee,isSyncUpdateEmployee=@isSyncUpdateEmployee,
                              PriceType=@PriceType,MktPriceType=@MktPriceType,CostPriceType=@CostPriceType,isSyncProductPrice=@isSyncProductPrice,
                              isSyncProductBasePrice=@isSyncProductBasePrice,orderState=@orderState
                           WHERE([shopID] = @shopID);";
            db.AddInParam("Erec", raldalinConfig.Erec);
            db.AddInParam("Brec", raldalinConfig.Brec);
            db.AddInParam("Krec", raldalinConfig.Krec);
            db.AddInParam("Drec", raldalinConfig.Drec);
            db.AddInParam("Srec", raldalinConfig.Srec);
            db.AddInParam("isSyncOrder", raldalinConfig.isSyncOrder);
            db.AddInParam("isSyncOrderCallBack", raldalinConfig.isSyncOrderCallBack);
            db.AddInParam("isSyncStock", raldalinConfig.isSyncStock);
            db.AddInParam("shopID", raldalinConfig.shopID);
            // extCfg is stored as JSON text, and GetRaldalinConfig reads it back through
            // ColumnToOjbect.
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
        /// 更简的参数更新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        public virtual bool updateSyncConfig(IDataBase db,RaldalinConfig raldalinConfig)
        {
            // Writes only extCfg and the sync flags. It leaves Erec to Srec, InitProduct,
            // InitStock, IsUpgrade, Authority, PriceType, MktPriceType, CostPriceType and
            // orderState as stored, which UpdateConfig would overwrite.
            string sql = @"UPDATE [RaldalinConfig]  set
                              isSyncOrder=@isSyncOrder,
                              isSyncOrderCallBack=@isSyncOrderCallBack,isSyncStock=@isSyncStock,extCfg=@extCfg,
                              isSyncProduct=@isSyncProduct,isSyncStorage=@isSyncStorage,
                              isSyncCustomer=@isSyncCustomer,isSyncUpdateProduct=@isSyncUpdateProduct,
                              isSyncDeleteProduct=@isSyncDeleteProduct,isSyncProductStatus=@isSyncProductStatus,isSyncUpdateStorage=@isSyncUpdateStorage,isSyncDeleteStorage=@isSyncDeleteStorage,
                              isSyncUpdateCustomer=@isSyncUpdateCustomer,isSyncDeleteCustomer=@isSyncDeleteCustomer,isSyncWaveOrder=@isSyncWaveOrder,isSyncBuy=@isSyncBuy,
                              isSyncSupplier=@isSyncSupplier,isSyncUpdateSupplier=@isSyncUpdateSupplier,isSyncDeleteSupplier=@isSyncDeleteSupplier,
                              isSyncEmployee=@isSyncEmployee,isSyncDeleteEmployee=@isSyncDeleteEmployee,isSyncUpdateEmployee=@isSyncUpdateEmployee,
                              isSyncProductPrice=@isSyncProductPrice,isSyncProductBasePrice=@isSyncProductBasePrice
                           WHERE([shopID] = @shopID);";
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
    }
}
