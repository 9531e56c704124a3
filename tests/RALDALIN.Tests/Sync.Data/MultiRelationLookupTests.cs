using System.IO;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using Xunit;

namespace RALDALIN.Tests.Sync.Data
{
    /// <summary>
    /// The multi-account lookups that 019's UI/User/MultiAjax and UI/Products/MultiAjax call, on a
    /// SQLite sync database made by DBScriptInitHelper, for a shop without multi accounts.
    /// </summary>
    public class MultiRelationLookupTests
    {
        /// <summary>
        /// Each call gives the shop a new, empty SQLite database, so rows from earlier runs never
        /// remain. These shop ids differ from those in SyncDatabaseTests, which writes files with
        /// the same naming into the same folder.
        /// </summary>
        private static IDataBase SqliteShop(int shopId)
        {
            SyncDatabaseTests.ShipScripts();
            var dbFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "sync-" + shopId + ".db");
            if (File.Exists(dbFile)) File.Delete(dbFile);
            // Initialisation is pointed at an existing empty file.
            File.WriteAllBytes(dbFile, new byte[0]);
            SyncDatabaseTests.WriteShopSettings(shopId, "JiRun", "Sqlite", "", DataFactory.GetConnStr(dbFile, "", "", "", FactoryDBType.Sqlite));
            SyncDatabaseTests.InitDatabase(shopId, dbFile, "", "", "");
            return DataBaseHelper.GetDB(shopId.ToString());
        }

        [Fact]
        public void Store_lookup_reads_the_shops_multi_account_link()
        {
            const int shopId = 92051;
            IDataBase db = SqliteShop(shopId);
            var cfg = new RaldalinConfig { shopID = shopId };
            Assert.True(new global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinMultiCustomerRelationsDal().SetStoreRelationsMulti(db, cfg,
                new RaldalinMultiCustomerRelations { RelationId = 7, dbName = "ledger2", dbInfoId = 2, shopId = shopId, EcShopStoreID = "4711", EcShopStoreNo = "ST4711", EcShopStoreName = "store 4711", ErpBtypeID = "C-9", ErpBtypeNo = "C9", ErpBtypeName = "erp customer 9" }, "1"));

            // The lookup returns the whole link, including which ledger (dbName, dbInfoId) the
            // store maps to.
            var linked = new RaldalinDal().CheckEcShopStore(db, cfg, "4711");
            Assert.NotNull(linked);
            Assert.Equal("C-9", linked.ErpBtypeID);
            Assert.Equal("ledger2", linked.dbName);
            Assert.Equal(2, linked.dbInfoId);
            Assert.Null(new RaldalinDal().CheckEcShopStore(db, cfg, "4712"));
            // Another shop's link is not this shop's.
            Assert.Null(new RaldalinDal().CheckEcShopStore(db, new RaldalinConfig { shopID = shopId + 1 }, "4711"));
        }

        [Fact]
        public void Product_lookup_reads_the_shops_multi_account_link_by_sku_and_owner()
        {
            const int shopId = 92052;
            IDataBase db = SqliteShop(shopId);
            // The parameter must be added before ExecSQL, which binds it to @shopID.
            db.AddInParam("shopID", shopId);
            Assert.True(db.ExecSQL(@"insert into RaldalinMultiProductRelations(RelationId,dbName,dbInfoId,EcShopProductID,EcShopSkuID,EcShopSkuNo,OwnerID,ErpProductID,ErpProductNo,ErpProductName,shopID)
                values(3,'ledger2',2,'100','1001','SKU1001',5,'P-1','P1','erp product 1',@shopID)"));
            var cfg = new RaldalinConfig { shopID = shopId };

            // The SKU id and owner id are passed as strings.
            var linked = new RaldalinDal().CheckEcShopProduct(db, cfg, "1001", "5");
            Assert.NotNull(linked);
            Assert.Equal("P1", linked.ErpProductNo);
            Assert.Equal(2, linked.dbInfoId);
            Assert.Equal(5, linked.OwnerID);
            // The same SKU of another owner, or another SKU, has no link.
            Assert.Null(new RaldalinDal().CheckEcShopProduct(db, cfg, "1001", "6"));
            Assert.Null(new RaldalinDal().CheckEcShopProduct(db, cfg, "1002", "5"));
        }
    }
}
