/*
 * Tests NoticeSQLiteHelper, a SQLite store of pushed notices with base-info and bill detail rows
 * and a map from shop id to database name, and also HHDecryptHelper's AES decryption. TestStore
 * overrides dbName so the class works on its own file, and NewStore creates the App_Data folder
 * first. Notices are tied to shops only through the database name: a notice saved for a database
 * is read back under whichever shop the map currently gives that name to. Each test uses its own
 * shop id and database name, because all of them share one file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.HH;
using Xunit;

namespace RALDALIN.Tests.SDK.HH
{
    public class NoticeSQLiteHelperTests
    {
        /// <summary>The notice store on a file of its own under the App_Data folder the store uses.</summary>
        private class TestStore : NoticeSQLiteHelper
        {
            /// <summary>
            /// Static, so every store built in one test run opens the same file; the distinct shop
            /// ids keep the tests apart.
            /// </summary>
            public static readonly string File = "hsdk1-" + Guid.NewGuid().ToString("N") + ".db";
            public override string dbName { get { return File; } }
        }

        private static TestStore NewStore()
        {
            Directory.CreateDirectory(WebConfigHelper.GetAppDataConfigPath());
            return new TestStore();
        }

        private static HH_Notice_BaseInfo Item(string typeId)
        {
            // Every item is an add of a ptype at a fixed time and only TypeId varies. A null
            // TypeId is what the rollback test uses to make one detail fail.
            return new HH_Notice_BaseInfo { OperatorType = EHHOperatorType.add, OperatorTime = "2026-01-01 10:00:00", CMode = "ptype", TypeId = typeId };
        }

        private static HH_Notice BaseNotice(string database, params HH_Notice_BaseInfo[] items)
        {
            return new HH_Notice { PushType = EHHPushModel.@base, DatabaseName = database, DataJson = "{}", RawUrl = "/push", RawBody = "body", BaseInfoList = items.ToList() };
        }

        [Fact]
        public void SavedBaseInfo_IsPendingForTheMappedShop_UntilConsumed()
        {
            var store = NewStore();
            Assert.True(store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = 501, DatabaseName = "dbA" }));
            var id = store.SaveNotice(BaseNotice("dbA", Item("P1"), Item("P2")));

            // A query by shopId returns the unconsumed items of notices whose database name maps
            // to that shop. They come in insert order, and each carries its NoticeId and the shop
            // id.
            var pending = store.GetNoticeBaseInfo(new HHNoticeQuery { shopId = 501 });
            Assert.Equal(new[] { "P1", "P2" }, pending.Select(x => x.TypeId));
            Assert.All(pending, x => Assert.Equal(id, x.NoticeId));
            Assert.Equal(501, pending[0].ShopId);

            // Consuming sets IsConsume to 1 and stores the message. After that the shop query
            // leaves the items out, while a query by NoticeId still lists them.
            Assert.True(store.ConsumeNoticeBaseInfoList(pending, "done"));

            Assert.Empty(store.GetNoticeBaseInfo(new HHNoticeQuery { shopId = 501 }));
            var consumed = store.GetNoticeBaseInfo(new HHNoticeQuery { NoticeId = id });
            Assert.All(consumed, x => { Assert.Equal(1, x.IsConsume); Assert.Equal("done", x.ConsumeMsg); });
        }

        [Fact]
        public void BillNotice_IsListedPerShopPage_WithItsBillRows()
        {
            var store = NewStore();
            store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = 502, DatabaseName = "dbB" });
            var id = store.SaveNotice(new HH_Notice
            {
                PushType = EHHPushModel.bill, DatabaseName = "dbB", DataJson = "{}", RawUrl = "/push", RawBody = "body",
                BillList = new List<HH_Notice_Bill> { new HH_Notice_Bill { OperatorType = EHHOperatorType.mod, OperatorTime = "t", Vchtype = 11, Vchcode = 900, Draft = 1 } }
            });

            // rowCount is the total across all pages, here a single notice, and data holds the
            // rows of page 1.
            var page = store.GetNotice(new HHNoticeQuery { shopId = 502, pageIndex = 1, pageSize = 10 });

            Assert.Equal(1, page.rowCount);
            Assert.Equal(id, page.data.Single().Id);
            Assert.Equal(EHHPushModel.bill, page.data.Single().PushType);
            // Bill rows are read by NoticeId, separately from the notice page.
            Assert.Equal(900, store.GetNoticeBill(new HHNoticeQuery { NoticeId = id }).Single().Vchcode);
        }

        [Fact]
        public void ADetailThatCannotBeStored_RollsBackTheWholeNotice()
        {
            var store = NewStore();
            store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = 503, DatabaseName = "dbC" });

            // The second item has no TypeId, so SaveNotice returns 0. The page query then finds no
            // notice header for the shop either, so nothing is kept.
            Assert.Equal(0, store.SaveNotice(BaseNotice("dbC", Item("P1"), Item(null))));

            Assert.Equal(0, store.GetNotice(new HHNoticeQuery { shopId = 503, pageIndex = 1, pageSize = 10 }).rowCount);
        }

        [Fact]
        public void ShopMapping_ChangesOnlyWhenTheNameDiffers()
        {
            var store = NewStore();
            Assert.True(store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = 504, DatabaseName = "dbD" }));
            // Same shop with a name differing only in case counts as unchanged and gives false. A
            // really different name gives true.
            Assert.False(store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = 504, DatabaseName = "DBD" }));
            Assert.True(store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = 504, DatabaseName = "dbE" }));
        }

        [Fact]
        public void AShopMovedToAnotherShopsDatabase_TakesItsNoticesOver()
        {
            var store = NewStore();
            store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = 505, DatabaseName = "dbG" });
            store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = 506, DatabaseName = "dbH" });
            // Remapping 506 onto dbG returns true. Afterwards a notice for dbG reaches 506 and no
            // longer reaches 505.
            Assert.True(store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = 506, DatabaseName = "dbG" }));
            store.SaveNotice(BaseNotice("dbG", Item("P1")));

            Assert.Empty(store.GetNoticeBaseInfo(new HHNoticeQuery { shopId = 505 }));
            Assert.Equal("P1", store.GetNoticeBaseInfo(new HHNoticeQuery { shopId = 506 }).Single().TypeId);
        }

        [Fact]
        public void DeleteNotice_RemovesTheNoticeAndItsDetails()
        {
            var store = NewStore();
            var id = store.SaveNotice(BaseNotice("dbF", Item("P9")));
            Assert.Single(store.GetNoticeBaseInfo(new HHNoticeQuery { NoticeId = id }));

            // DeleteNotice takes an array of ids. Afterwards neither the detail rows nor the
            // notice itself can be found by that id.
            Assert.True(store.DeleteNotice(new[] { id }));

            Assert.Empty(store.GetNoticeBaseInfo(new HHNoticeQuery { NoticeId = id }));
            Assert.Equal(0, store.GetNotice(new HHNoticeQuery { NoticeId = id, pageIndex = 1, pageSize = 10 }).rowCount);
        }
    }

    /// <summary>
    /// Each test encrypts with RijndaelManaged in CBC mode with PKCS7 padding, using 16-byte UTF-8
    /// keys and IVs, and base64-encodes the result. It then checks that the helper turns this back
    /// into the plain text.
    /// </summary>
    public class HHDecryptHelperTests
    {
        [Fact]
        public void DecryptByAES_ReadsCbcPkcs7Base64_AndGivesBackWhatItCannotRead()
        {
            const string key = "0123456789abcdef", iv = "fedcba9876543210";
            string cipher;
            using (var aes = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, Key = Encoding.UTF8.GetBytes(key), IV = Encoding.UTF8.GetBytes(iv) })
            {
                var plain = Encoding.UTF8.GetBytes("{\"push\":\"单据\"}");
                cipher = Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }

            Assert.Equal("{\"push\":\"单据\"}", HHDecryptHelper.DecryptByAES(cipher, key, iv));
            // Text that is not valid base64 comes back unchanged instead of raising an error.
            Assert.Equal("not-base64!", HHDecryptHelper.DecryptByAES("not-base64!", key, iv));
        }

        [Fact]
        public void IxsaVanDecryptByAES_ReadsAPushEncryptedWithTheDistributionErpKey()
        {
            // IxsaVanDecryptByAES takes no key or IV. The test encrypts with the fixed key and IV
            // strings it expects the helper to use.
            using (var aes = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, Key = Encoding.UTF8.GetBytes("IXSAVAN_AESKEY16"), IV = Encoding.UTF8.GetBytes("IXSAVAN_AES_IV16") })
            {
                var plain = Encoding.UTF8.GetBytes("{\"mode\":\"1\"}");
                Assert.Equal("{\"mode\":\"1\"}", HHDecryptHelper.IxsaVanDecryptByAES(Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length))));
            }
        }
    }
}
