using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.SDK.HH;
using Xunit;

namespace RALDALIN.Tests.Sync.Work
{
    /// <summary>
    /// The sync service's notice job: for an HH shop (shop Web.config ErpType=HHErp) whose sync
    /// database is SQLite (erpDBType=Sqlite), SyncNoticeConsume reads the shop's pending pushed
    /// notices from the HH notice store, hands each kind to its handler and marks them consumed.
    /// </summary>
    public class NoticeConsumeWorkTests
    {
        private static readonly string AppData = WebConfigHelper.GetAppDataConfigPath();

        /// <summary>Shop settings and a SQLite sync database holding the shop's config row.</summary>
        private static IDataBase NewHHShop(int shopId)
        {
            // A fresh empty file per shop id keeps tests apart, and deleting it first matters
            // because the CREATE TABLE below would fail on tables left by an earlier run.
            var dbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work-" + shopId + ".db");
            if (File.Exists(dbFile)) File.Delete(dbFile);
            File.WriteAllBytes(dbFile, new byte[0]);
            var dir = Path.Combine(AppData, "User", shopId.ToString());
            Directory.CreateDirectory(dir);
            // GetDB reads this per-shop Web.config, so it must be written before the call below.
            // ErpType and erpDBType select the HH job path on SQLite.
            File.WriteAllText(Path.Combine(dir, "Web.config"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n"
                + "    <add key=\"ErpType\" value=\"HHErp\" />\n    <add key=\"erpDBType\" value=\"Sqlite\" />\n  </appSettings>\n"
                + "  <connectionStrings>\n    <add name=\"SyncToolDB\" connectionString=\""
                + DataFactory.GetConnStr(dbFile, "", "", "", FactoryDBType.Sqlite) + "\" />\n  </connectionStrings>\n</configuration>\n");

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            db.ExecSQL("CREATE TABLE RaldalinConfig(ID INTEGER PRIMARY KEY AUTOINCREMENT, shopID integer, shopName varchar(100), Authority varchar(4000), extCfg varchar(4000), ecshopType integer);"
                + "CREATE TABLE RaldalinExtConfig(ID INTEGER PRIMARY KEY AUTOINCREMENT, KEYDESC varchar(100), KEYVALUE varchar(100), KEYWORD varchar(100), SHOPID integer);");
            // The bound parameter feeds @shopID in the insert that follows.
            db.AddInParam("shopID", shopId);
            db.ExecSQL("insert into RaldalinConfig(shopID, shopName, Authority, extCfg, ecshopType) values (@shopID, 'hh shop', '{}', '{}', 0)");
            return db;
        }

        /// <summary>
        /// CMode picks the handler kind. TypeId is what the assertions look items up by.
        /// </summary>
        internal static HH_Notice_BaseInfo Item(string cmode, string typeId)
        {
            return new HH_Notice_BaseInfo { OperatorType = EHHOperatorType.add, OperatorTime = "2026-01-01 10:00:00", CMode = cmode, TypeId = typeId };
        }

        internal static int Push(HHSQLiteHelper store, string database, params HH_Notice_BaseInfo[] items)
        {
            // Returns the stored notice id, which the tests later use to read back that notice's
            // items.
            return store.SaveNotice(new HH_Notice { PushType = EHHPushModel.@base, DatabaseName = database, DataJson = "{}", RawUrl = "/push", RawBody = "body", BaseInfoList = items.ToList() });
        }

        /// <summary>Runs the job the way the service's ThreadServicesWork does: TimeCallBack(_data).</summary>
        private static void RunJob(IDataBase db, int shopId)
        {
            // Loads the shop's config row the same way the service does, so the job sees the HH
            // shop set up above.
            IServiceWork work = new SyncNoticeConsume(new RaldalinDal().GetRaldalinConfig(db, shopId.ToString()));
            work.TimeCallBack(work._data);
        }

        [Fact]
        public void PendingBaseInfoOfTheShopIsConsumed_UnknownKindsWithAReason()
        {
            const int shopId = 93001;
            var db = NewHHShop(shopId);
            var store = new HHSQLiteHelper();
            // Two shops map to different database names. The job must only take notices pushed
            // under its own shop's name.
            store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = shopId, DatabaseName = "hh93001" });
            store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = shopId + 1, DatabaseName = "hh93002" });
            // "XX" is a kind with no handler: it is still marked consumed, but with a reason,
            // while "D" is consumed with no message.
            var mine = Push(store, "hh93001", Item("D", "D-1"), Item("XX", "X-1"));
            var other = Push(store, "hh93002", Item("D", "D-2"));

            RunJob(db, shopId);

            var consumed = store.GetNoticeBaseInfo(new HHNoticeQuery { NoticeId = mine });
            Assert.All(consumed, x => Assert.Equal(1, x.IsConsume));
            Assert.True(string.IsNullOrEmpty(consumed.Single(x => x.TypeId == "D-1").ConsumeMsg));
            Assert.Equal("暂不支持此基础信息类型同步", consumed.Single(x => x.TypeId == "X-1").ConsumeMsg);
            // Another shop's notices stay pending, and the job's running flag is cleared.
            Assert.Equal(0, store.GetNoticeBaseInfo(new HHNoticeQuery { NoticeId = other }).Single().IsConsume);
            Assert.False(SyncTag.getSyncNoticeConsumeState(shopId));
        }

        [Fact]
        public void ATickWhileTheShopsJobRunsIsDropped()
        {
            const int shopId = 93003;
            var db = NewHHShop(shopId);
            var store = new HHSQLiteHelper();
            store.SaveNoticeShopIdDatabaseName(new HH_Notice_ShopId_DatabaseName { ShopId = shopId, DatabaseName = "hh93003" });
            var id = Push(store, "hh93003", Item("D", "D-3"));

            // With the shop's running flag already set, the job returns without touching the
            // store.
            SyncTag.setSyncNoticeConsumeState(true, shopId);
            RunJob(db, shopId);

            Assert.Equal(0, store.GetNoticeBaseInfo(new HHNoticeQuery { NoticeId = id }).Single().IsConsume);
            // Cleared again so the flag does not stay set for this shop after the test.
            SyncTag.setSyncNoticeConsumeState(false, shopId);
        }
    }
}
