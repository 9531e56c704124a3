using System;
using System.IO;
using System.Reflection;
using System.Threading;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Receiver;
using RALDALIN.Client.Service;
using RALDALIN.SDK.HH;
using RALDALIN.Tests.Sync.Data;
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
