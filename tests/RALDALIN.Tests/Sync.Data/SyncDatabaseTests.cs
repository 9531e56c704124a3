/*
 * Every test follows the same order: ship the schema scripts once per process, write the shop's
 * Web.config, let DBScriptInitHelper build the schema, then get the connection from DataBaseHelper
 * and the DALs from FactoryQCTDB by shop id. The SQLite tests start from a fresh empty file named
 * after their shop id. The PostgreSQL tests share one existing database, so each uses its own shop
 * id, and most first delete or reset the rows they are about to write. ShipScripts,
 * WriteShopSettings and InitDatabase are internal, so other test classes can call them.
 */
using System;
using System.IO;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using Xunit;

namespace RALDALIN.Tests.Sync.Data
{
    /// <summary>
    /// A shop's settings (App_Data/User/&lt;shop&gt;/Web.config) name the engine; the sync database is
    /// created by DBScriptInitHelper from the shipped scripts, then the DALs FactoryQCTDB picks for
    /// the shop write and read back a relation and a job batch row.
    /// PostgreSQL: RALDALIN_PG_HOST (default localhost), RALDALIN_PG_USER / RALDALIN_PG_PASSWORD
    /// (default raldalin / raldalin), RALDALIN_PG_DB (default raldalin_sync, must exist).
    /// </summary>
    public class SyncDatabaseTests
    {
        /// <summary>
        /// The test output folder, where the SQLite database files are created.
        /// </summary>
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The App_Data folder the program reads schema scripts and per-shop settings from.
        /// </summary>
        private static readonly string AppData = WebConfigHelper.GetAppDataConfigPath();

        /// <summary>
        /// An empty variable counts as unset, so a variable that is set but blank still gets the
        /// default.
        /// </summary>
        private static string Env(string name, string def)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? def : v;
        }

        /// <summary>
        /// Copies the shipped schema scripts into the App_Data folder the program reads them from.
        /// </summary>
        internal static void ShipScripts()
        {
            // Test classes run in parallel, and a script being copied can't be read.
            lock (ScriptsLock)
            {
                // The flag makes the copy happen once per process. Later callers take the lock,
                // see the flag and return.
                if (!scriptsShipped)
                {
                    CopyScripts();
                    scriptsShipped = true;
                }
            }
        }

        private static readonly object ScriptsLock = new object();
        /// <summary>
        /// Read and written only while holding ScriptsLock.
        /// </summary>
        private static bool scriptsShipped;

        private static void CopyScripts()
        {
            var dir = new DirectoryInfo(BaseDir);
            string scripts = null;
            // Walks up from the output folder until a folder containing the sync project's script
            // directory is found. If none is found, scripts stays null and the assert fails the
            // test.
            while (dir != null && scripts == null)
            {
                var candidate = Path.Combine(dir.FullName, "020_RALDALINClientBusinessSync", "src", "MyDBHelper", "App_Data");
                if (Directory.Exists(candidate)) scripts = candidate;
                dir = dir.Parent;
            }
            Assert.NotNull(scripts);
            Directory.CreateDirectory(AppData);
            foreach (var f in Directory.GetFiles(scripts, "*.sql"))
            {
                // Only *.sql files are copied, with overwrite on, so a rerun replaces copies left
                // from an earlier run.
                File.Copy(f, Path.Combine(AppData, Path.GetFileName(f)), true);
            }
        }

        internal static void WriteShopSettings(int shopId, string erpType, string dbType, string dbName, string connStr)
        {
            var dir = Path.Combine(AppData, "User", shopId.ToString());
            Directory.CreateDirectory(dir);
            // The program reads the same settings under several spellings (erpType/erptype/ErpType,
            // erpDBType/erpdbType/erpdbtype).
            var keys = new[] { "erpType", "erptype", "ErpType" }.Select(k => Tuple.Create(k, erpType))
                .Concat(new[] { "erpDBType", "erpdbType", "erpdbtype" }.Select(k => Tuple.Create(k, dbType)))
                .Concat(new[] { Tuple.Create("dbname", dbName), Tuple.Create("Version", erpType + ".Base") });
            // Values are inserted as they are, so they must not hold characters XML needs escaped,
            // such as a double quote or an ampersand.
            var xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n"
                + string.Concat(keys.Select(k => $"    <add key=\"{k.Item1}\" value=\"{k.Item2}\" />\n"))
                + "  </appSettings>\n  <connectionStrings>\n"
                + $"    <add name=\"SyncToolDB\" connectionString=\"{connStr}\" />\n"
                + "  </connectionStrings>\n</configuration>\n";
            File.WriteAllText(Path.Combine(dir, "Web.config"), xml);
        }

        internal static void InitDatabase(int shopId, string server, string user, string password, string dbName)
        {
            string lastMessage = null;
            bool lastOk = false;
            var init = new DBScriptInitHelper(shopId, null);
            // ExecSqlEvent fires for each step, and only the last message and flag are kept for
            // the check below.
            init.ExecSqlEvent += (msg, ok) => { lastMessage = msg; lastOk = ok; };
            init.SetDB(true, server, user, password, dbName);
            // SetDB ends with an empty message on success; a failed check reports its text.
            Assert.True(lastOk && lastMessage == "", lastMessage);
        }

        [Fact]
        public void Sqlite_shop_writes_and_reads_back_relation_and_jobbatch()
        {
            const int shopId = 92001;
            ShipScripts();
            var dbFile = Path.Combine(BaseDir, "sync-" + shopId + ".db");
            // Deleting and recreating an empty file makes each run start without tables from an
            // earlier run.
            if (File.Exists(dbFile)) File.Delete(dbFile);
            File.WriteAllBytes(dbFile, new byte[0]);
            // For SQLite the connection string comes from the file path alone, and the dbname
            // setting is empty.
            WriteShopSettings(shopId, "JiRun", "Sqlite", "", DataFactory.GetConnStr(dbFile, "", "", "", FactoryDBType.Sqlite));
            InitDatabase(shopId, dbFile, "", "", "");

            // GetDB builds the connection from the Web.config just written for this shop.
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            Assert.NotNull(db);
            var dal = FactoryQCTDB.GetRaldalinDal(shopId);
            // The asserted type shows FactoryQCTDB chose the SQLite DAL for a shop whose settings
            // name Sqlite.
            Assert.IsType<global::RALDALIN.Client.Business.Sync.RALDALIN.Sqlite.RaldalinDal>(dal);

            var relation = new RaldalinSupplierRelations
            {
                shopID = shopId,
                EcShopSupplierID = "S-77",
                EcShopSupplierNo = "S77",
                EcShopSupplierName = "supplier 77",
                ErpBtypeID = "B-5",
                ErpBtypeNo = "B5",
                ErpBtypeName = "erp supplier 5",
            };
            Assert.True(dal.SetSupplierRelations(db, relation, "1"));
            // CheckEcShopSupplier answers with the string "1" when the shop supplier is bound and
            // "0" when it is not.
            Assert.Equal("1", dal.CheckEcShopSupplier(db, "S-77", shopId));
            // Binding the same ERP supplier to another shop supplier replaces the old mapping.
            relation.EcShopSupplierID = "S-78";
            Assert.True(dal.SetSupplierRelations(db, relation, "1"));
            Assert.Equal("0", dal.CheckEcShopSupplier(db, "S-77", shopId));
            Assert.Equal("1", dal.CheckEcShopSupplier(db, "S-78", shopId));

            var jobDal = FactoryQCTDB.GetRaldalinExtractOrderJobbatchDal(shopId);
            Assert.IsType<global::RALDALIN.Client.Business.Sync.RALDALIN.Sqlite.RaldalinExtractOrderJobbatchDal>(jobDal);
            var begin = new DateTime(2024, 3, 1, 8, 0, 0);
            // Insert returns the number of rows written, 1 here.
            Assert.Equal(1, jobDal.Insert(db, new RaldalinExtractOrderJobbatch { ShopId = shopId, BeginTime = begin, EndTime = begin.AddHours(1), DataCount = 12, SuccessCount = 10, FailCount = 2 }));
            // A batch that fetched nothing is not the last job.
            Assert.Equal(1, jobDal.Insert(db, new RaldalinExtractOrderJobbatch { ShopId = shopId, BeginTime = begin.AddHours(2), EndTime = begin.AddHours(3), DataCount = 0 }));
            var last = jobDal.GetLastJob(db, shopId);
            Assert.NotNull(last);
            // The second batch has DataCount 0, so GetLastJob returns the first one: DataCount 12
            // and the first begin time.
            Assert.Equal(12, last.DataCount);
            Assert.Equal(begin, last.BeginTime);
            // A shop with no batches gets null, not an empty object.
            Assert.Null(jobDal.GetLastJob(db, shopId + 1));
        }

        [Fact]
        public void Sqlite_unshare_trigger_flags_the_stock_of_the_named_products()
        {
            const int shopId = 92006;
            ShipScripts();
            var dbFile = Path.Combine(BaseDir, "sync-" + shopId + ".db");
            if (File.Exists(dbFile)) File.Delete(dbFile);
            File.WriteAllBytes(dbFile, new byte[0]);
            WriteShopSettings(shopId, "JiRun", "Sqlite", "", DataFactory.GetConnStr(dbFile, "", "", "", FactoryDBType.Sqlite));
            InitDatabase(shopId, dbFile, "", "", "");

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            // Two stock rows for this shop, both with ShareStatus and IsSync set to 0.
            db.ExecSQL($"insert into RaldalinExtractStock(ShopId,ErpProductId,ErpProductName,ShareStatus,IsSync) values({shopId},'P1','tea',0,0),({shopId},'P2','rice',0,0)");
            // Choosing a product to share again sends its stock back for re-extraction.
            FactoryQCTDB.GetRaldalinExtractProduct(shopId.ToString()).TriggerExtractUnShareStock(db, shopId, new System.Collections.Generic.List<string> { "tea" });
            // The trigger matched the product named tea, set IsSync to -1 on P1, and left P2 at 0.
            Assert.Equal(-1, db.GetInt32($"select IsSync from RaldalinExtractStock where ShopId={shopId} and ErpProductId='P1'"));
            Assert.Equal(0, db.GetInt32($"select IsSync from RaldalinExtractStock where ShopId={shopId} and ErpProductId='P2'"));
        }

        [Fact]
        public void PostgreSql_shop_writes_and_reads_back_relation_and_jobbatch()
        {
            const int shopId = 92002;
            ShipScripts();
            string host = Env("RALDALIN_PG_HOST", "localhost"), user = Env("RALDALIN_PG_USER", "raldalin"),
                password = Env("RALDALIN_PG_PASSWORD", "raldalin"), dbName = Env("RALDALIN_PG_DB", "raldalin_sync");
            // For PostgreSQL the database name goes both into the dbname setting and into the
            // connection string, and the database must already exist.
            WriteShopSettings(shopId, "PostgreSQL", "PostgreSQL", dbName, DataFactory.GetPGSQLConnStr(host, user, password, dbName));
            InitDatabase(shopId, host, user, password, dbName);

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            Assert.NotNull(db);
            // Removes this shop's rows from earlier runs, because the database outlives the test.
            db.ExecSQL($"delete from RaldalinCustomerRelations where shopID={shopId}; delete from RaldalinOrderJobbatch where shopID={shopId};");
            var dal = FactoryQCTDB.GetRaldalinDal(shopId);
            Assert.IsType<global::RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL.RaldalinDal>(dal);

            var relation = new RaldalinCustomerRelations
            {
                shopID = shopId,
                EcShopStoreID = 4711,
                EcShopStoreNo = "ST4711",
                EcShopStoreName = "store 4711",
                ErpBtypeID = "C-9",
                ErpBtypeNo = "C9",
                ErpBtypeName = "erp customer 9",
            };
            Assert.True(dal.SetStoreRelations(db, relation, "1"));
            // SetStoreRelations writes the generated ID back onto the relation object it was
            // given.
            Assert.True(relation.ID > 0);
            var row = dal.CheckEcShopStore(db, "4711", shopId);
            Assert.NotNull(row);
            Assert.Equal("C-9", row["ErpBtypeID"].ToString());
            // The row found by store id is the same one just inserted, with the same Id.
            Assert.Equal(relation.ID.ToString(), row["Id"].ToString());
            // A relation without an ERP id is refused and nothing is written.
            Assert.False(dal.SetStoreRelations(db, new RaldalinCustomerRelations { shopID = shopId, EcShopStoreID = 4712 }, "1"));
            Assert.Null(dal.CheckEcShopStore(db, "4712", shopId));

            var jobDal = FactoryQCTDB.GetRaldalinOrderJobbatchDal(shopId);
            Assert.IsType<global::RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL.RaldalinOrderJobbatchDal>(jobDal);
            var begin = new DateTime(2024, 3, 1, 8, 0, 0);
            int id = jobDal.Add(db, shopId, begin, begin.AddHours(1), 7);
            Assert.True(id > 0);
            // Each Add returns the new id. The later batch gets a larger id, but with DataCount 0
            // GetLastJob must skip it and return the first batch, which has 7 rows.
            Assert.True(jobDal.Add(db, shopId, begin.AddHours(2), begin.AddHours(3), 0) > id);
            var last = jobDal.GetLastJob(db, shopId);
            Assert.NotNull(last);
            Assert.Equal(id, last.ID);
            Assert.Equal(7, last.DataCount);
            Assert.Equal(begin, last.BeginTime);
        }

        /// <summary>
        /// Shared setup for the PostgreSQL tests below. It clears no table, so each caller removes
        /// its own leftover rows.
        /// </summary>
        private static IDataBase PostgreSqlShop(int shopId)
        {
            ShipScripts();
            string host = Env("RALDALIN_PG_HOST", "localhost"), user = Env("RALDALIN_PG_USER", "raldalin"),
                password = Env("RALDALIN_PG_PASSWORD", "raldalin"), dbName = Env("RALDALIN_PG_DB", "raldalin_sync");
            WriteShopSettings(shopId, "PostgreSQL", "PostgreSQL", dbName, DataFactory.GetPGSQLConnStr(host, user, password, dbName));
            InitDatabase(shopId, host, user, password, dbName);
            return DataBaseHelper.GetDB(shopId.ToString());
        }

        [Fact]
        public void PostgreSql_shop_reads_back_a_saved_ext_config_value()
        {
            const int shopId = 92003;
            var db = PostgreSqlShop(shopId);
            var dal = FactoryQCTDB.GetRaldalinDal(shopId);
            // The value is saved and then read back by shop id and keyword.
            Assert.True(dal.SaveExtConfig(db, new RaldalinExtConfig { ShopId = shopId, KeyWord = "h5key", KeyValue = "on", KeyDesc = "" }));
            Assert.Equal("on", dal.TryGetRaldalinExtConfigValue(db, shopId, "h5key"));
        }

        [Fact]
        public void PostgreSql_buy_bill_link_is_written_to_the_given_shop_only()
        {
            const int shopId = 92004;
            var db = PostgreSqlShop(shopId);
            // The same order id exists for this shop and the next one. Only the row whose shopID
            // was passed may receive the buy bill number.
            db.ExecSQL($"delete from RaldalinNewOrder where orderID='H5-1'; insert into RaldalinNewOrder(orderID, shopID, IsAddBuyBill, ErpBuyBillNo) values ('H5-1', {shopId}, 0, ''), ('H5-1', {shopId + 1}, 0, '');");
            Assert.True(FactoryQCTDB.GetRaldalinOrderDal(shopId).UpdateImportBuyBillRelationByOrderId(db, shopId, "H5-1", "BB-7", true));
            Assert.Equal("BB-7", db.GetString($"select ErpBuyBillNo from RaldalinNewOrder where orderID='H5-1' and shopID={shopId}"));
            Assert.Equal("", db.GetString($"select ErpBuyBillNo from RaldalinNewOrder where orderID='H5-1' and shopID={shopId + 1}"));
        }

        [Fact]
        public void PostgreSql_stock_update_removes_duplicates_of_its_own_shop_only()
        {
            const int shopId = 92036;
            var db = PostgreSqlShop(shopId);
            // Two identical rows for this shop and one for the next shop. Updating the lowest ID
            // must leave one row for this shop and keep the other shop's row.
            db.ExecSQL($"delete from RaldalinStock where ErpProductID='R3-P'; insert into RaldalinStock(ErpProductID, ErpStorageID, EcShopSkuID, ShopID, Qty) values ('R3-P', 5, 'S1', {shopId}, 1), ('R3-P', 5, 'S1', {shopId}, 2), ('R3-P', 5, 'S1', {shopId + 1}, 3);");
            int id = db.GetInt32($"select min(ID) from RaldalinStock where ErpProductID='R3-P' and ShopID={shopId}");
            Assert.True(FactoryQCTDB.GetRaldalinDal(shopId).UpdateRaldalinStock(db, new RaldalinStock { ID = id }, "9", 0, 0, ""));
            Assert.Equal(1, db.GetInt32($"select count(*) from RaldalinStock where ErpProductID='R3-P' and ShopID={shopId}"));
            Assert.Equal(1, db.GetInt32($"select count(*) from RaldalinStock where ErpProductID='R3-P' and ShopID={shopId + 1}"));
        }

        [Fact]
        public void PostgreSql_new_payment_bill_clears_its_failed_bill_logs()
        {
            const int shopId = 92054;
            var db = PostgreSqlShop(shopId);
            db.ExecSQL($"delete from RaldalinNewABill where shopID={shopId}; delete from QCTABillLog where shopID={shopId}; insert into QCTABillLog(shopID, payNo, status) values ({shopId}, 'AB-1', 2);");
            // Adding the relation for payNo AB-1 must remove the shop's bill log row for that pay
            // number inserted above, leaving no log rows for the shop.
            Assert.True(new RaldalinABillDal().addRelation(db, shopId, new global::RALDALIN.Client.Model.APIResult.PayListItemResult { payNo = "AB-1" }, "EAB-1"));
            Assert.Equal(0, db.GetInt32($"select count(*) from QCTABillLog where shopID={shopId}"));
        }
    }
}
