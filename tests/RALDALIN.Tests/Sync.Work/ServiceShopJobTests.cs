using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Receiver;
using RALDALIN.Client.Service;
using RALDALIN.PlatformServer;
using RALDALIN.SDK.HH;
using RALDALIN.Tests.Sync.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RALDALIN.Tests.Sync.Work
{
    /// <summary>
    /// The services for a shop configured under App_Data/User/&lt;shop&gt;/Web.config whose sync
    /// database is an SQLite file made from the shipped scripts (DBScriptInitHelper.SetDB) with one
    /// RaldalinConfig row: the sync service's start tick (002) runs the shop's jobs, and the
    /// receiver (008) opens the shop's database by its engine.
    /// </summary>
    public class ServiceShopJobTests
    {
        private static IDataBase NewSqliteShop(int shopId, string erpType, params string[] extraSettings)
        {
            SyncDatabaseTests.ShipScripts();
            var dbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shop-" + shopId + ".db");
            if (File.Exists(dbFile)) File.Delete(dbFile);
            File.WriteAllBytes(dbFile, new byte[0]);
            SyncDatabaseTests.WriteShopSettings(shopId, erpType, "Sqlite", "", DataFactory.GetConnStr(dbFile, "", "", "", FactoryDBType.Sqlite));
            SyncDatabaseTests.InitDatabase(shopId, dbFile, "", "", "");
            foreach (var setting in extraSettings)
            {
                WebConfigHelper.SetShopAppSetting(shopId, setting.Split('=')[0], setting.Split('=')[1]);
            }
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            db.AddInParam("shopID", shopId);
            db.ExecSQL("insert into RaldalinConfig(shopID, shopName, Authority, extCfg, ecshopType, isSyncOrder, isSyncProduct, isSyncCustomer, isSyncBuy)"
                + " values (@shopID, 'sqlite shop', '{}', '{}', 0, 0, 0, 0, 0)");
            return db;
        }

        [Fact]
        public void SyncServiceStartTick_RunsTheNoticeJobOfAConfiguredSqliteShop()
        {
            // HHErp: its notice job needs no ERP server. IsSetting=1 is what makes the service take the
            // shop at all.
            const int shopId = 93101;
            NewSqliteShop(shopId, "HHErp", "IsSetting=1");
            var store = new HHSQLiteHelper();
            store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = shopId, DatabaseName = "hh93101" });
            var notice = NoticeConsumeWorkTests.Push(store, "hh93101", NoticeConsumeWorkTests.Item("XX", "X-93101"));

            // What the service's start does for each configured shop: the clocks are reset and the
            // first tick (SyncInvoke with isSyncSql) starts the shop's due jobs on the thread pool.
            // The service class is reached by name: it derives from ServiceBase, which the tests
            // don't reference.
            SyncTimeConfig.initTime();
            var service = typeof(SyncTimeConfig).Assembly.GetType("RALDALIN.Client.Service.RALDALINService");
            service.GetMethod("SyncInvoke", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Activator.CreateInstance(service), new object[] { shopId.ToString(), true });

            HH_Notice_BaseInfo item = null;
            for (int i = 0; i < 100 && (item == null || item.IsConsume != 1); i++)
            {
                Thread.Sleep(100);
                item = store.GetNoticeBaseInfo(new HHNoticeQuery { NoticeId = notice })[0];
            }
            Assert.Equal(1, item.IsConsume);
            Assert.Equal("暂不支持此基础信息类型同步", item.ConsumeMsg);
        }

        [Fact]
        public void ExtractServiceStartTick_UploadsTheStagedBillsOfARaldalinWindowsShopToThePlatform()
        {
            // RALDALINWindows.PELLATRO stages the ERP's bills in the shop's SQLite database; this
            // slot's ERP pull is marked done, so the job reads only what is staged. The SDK finds
            // the platform stand-in through the shop's own "apiurl" setting.
            const int shopId = 93103;
            var dir = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "accounts.json"), "{\"users\":[{\"ID\":1,\"RaldalinUserEcshop\":[{\"ID\":" + shopId + ",\"DesensitizeData\":{\"result\":[\"w\"],\"blackList\":[\"b\"]}}]}]}");
            int port = Loopback.FreePort();
            using (var server = new PlatformApiServer(port, Path.Combine(dir, "accounts.json")))
            {
                var db = NewSqliteShop(shopId, "JiRun", "Version=RALDALINWindows.PELLATRO", "apiurl=" + server.Url);
                db.ExecSQL($@"update RaldalinConfig set Authority='{{""isExtractOrder"":""1""}}', appSecret='s', AccessToken='t' where shopID={shopId};
                    insert into RaldalinExtConfig(KEYWORD, KEYVALUE, KEYDESC, SHOPID) values ('ErpProductShareRule', '{{""IsCheckAll"":true}}', 'share rule', {shopId});
                    insert into RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, WarehouseId) values ('1', 'B-1', 1, '销售', 'C1', 'buyer', '{DateTime.Now:yyyy-MM-dd}', '{DateTime.Now:yyyy-MM-dd HH:mm:ss}', '{DateTime.Now:yyyy-MM-dd HH:mm:ss}', 'F', '7');
                    insert into RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, Qty, SaleQty, TaxMoney, UsedType) values ('1', 'B-1', 'P1', 'P1', 'goods', 3, 3, 30, 1);");
                ETLSyncTimesHelper.setInfo(shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
                // No keyword lists kept from an earlier run: the job fetches the shop's from the platform.
                var keywords = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "extractKeywords", shopId + "-marskeywords.raldalin");
                if (File.Exists(keywords)) File.Delete(keywords);

                // The extract service's start (startTimer) queues the first tick, SyncInvoke with
                // isSyncSql, which starts the shop's due jobs on the thread pool.
                RALDALIN.Client.Extract.SyncTimeConfig.initTime();
                var service = typeof(RALDALIN.Client.Extract.SyncTimeConfig).Assembly.GetType("RALDALIN.Client.Extract.RALDALINService");
                service.GetMethod("SyncInvoke", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Activator.CreateInstance(service), new object[] { shopId.ToString(), true });

                string isSync = null;
                for (int i = 0; i < 100 && string.IsNullOrEmpty(isSync); i++)
                {
                    Thread.Sleep(100);
                    isSync = db.GetString($"select IsSync from RaldalinExtractOrder where ShopId={shopId} and ErpOrderNo='B-1'");
                }
                Assert.Equal("0", isSync);
                var upload = File.ReadAllLines(server.RequestsPath).Select(JObject.Parse).Single(r => (string)r["method"] == "ExTract.AddExtractOrderLog");
                Assert.Equal(shopId.ToString(), (string)upload["fields"]["ecshop"]);
                Assert.Equal(new[] { "b" }, JObject.Parse(File.ReadAllText(keywords))["blackList"].ToObject<string[]>());

                // The start tick also starts the full extract, which counts itself in a queue file
                // beside the tests; it is let finish and the file removed.
                var queue = Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Parent.Parent.FullName, "fullRedoQueue.raldalin");
                Func<string> count = () => { try { return File.ReadAllText(queue); } catch (IOException) { return null; } };
                for (int i = 0; i < 100 && File.Exists(queue) && count() != "0"; i++) Thread.Sleep(100);
                File.Delete(queue);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void OrderDownload_AnOrderThatFailsToSplitLeavesTheOrdersAfterItInTheBatch()
        {
            // Splitting is on; order A has a child but no item list of its own, so its split throws.
            var cfg = new RaldalinConfig { shopID = 93104, ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = EnumIdentification.isOpenSplitOrder.ToString(), KeyValue = "true" } } };
            var child = new OrderChildrensResult { childOrderID = "A-1", childOrderChildrens = new List<ChildOrderItemsResult> { new ChildOrderItemsResult { orderItemID = "1" } } };
            var orders = new List<OrderIndexResult> { new OrderIndexResult { orderID = "A", orderChildrens = new List<OrderChildrensResult> { child } }, new OrderIndexResult { orderID = "B" } };

            Assert.Equal(new[] { "B" }, SplitOrderHelper.GetChildOrderList(orders, cfg).Select(o => o.orderID));
        }

        [Fact]
        public void ReceiverStopSyncMessage_TurnsTheSqliteShopsSyncOff()
        {
            const int shopId = 93102;
            var db = NewSqliteShop(shopId, "JiRun");
            db.ExecSQL($"update RaldalinConfig set isSyncOrder=1, isSyncProduct=2, isSyncBuy=1 where shopID={shopId}");

            new msRecive().OnMessageHandler(new RALDALIN.Socket.Message.Message { tp = "sys.stopsync", ctx = "x1", t = shopId.ToString() }, null);

            Assert.Equal(0, db.GetInt32($"select isSyncOrder + isSyncProduct + isSyncBuy from RaldalinConfig where shopID={shopId}"));
        }
    }
}
