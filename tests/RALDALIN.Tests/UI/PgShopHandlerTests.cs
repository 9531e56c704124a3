using System;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Tests.Infrastructure.DataBase;
using RALDALIN.Tests.Sync.Data;
using Xunit;
using P = RALDALIN.Client.UI.UI;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// A shop whose sync database is PostgreSQL (schema h19t_ui of the test database, made for the run
    /// and dropped after it): the refund bills' job list, whose DAL a SQLite shop lacks.
    /// </summary>
    public sealed class PgShop : IDisposable
    {
        internal const int Id = 93501;
        private const string Schema = "h19t_ui";
        internal readonly IDataBase Db;
        private readonly IDataBase admin = DataFactory.CreateDataBase(DataFactory.GetPGSQLConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb), "", FactoryDBType.PostgreSQL);

        public PgShop()
        {
            UiSite.Shop(93500);   // ships the sync database's scripts to App_Data
            admin.ExecSQL($"drop schema if exists {Schema} cascade; create schema {Schema};");
            var server = Settings.PgHost + ";Search Path=" + Schema;
            SyncDatabaseTests.WriteShopSettings(Id, "PostgreSQL", "PostgreSQL", Settings.PgDb, DataFactory.GetPGSQLConnStr(server, Settings.PgUser, Settings.PgPassword, Settings.PgDb));
            foreach (var setting in new[] { Tuple.Create("dbServer", server), Tuple.Create("dbUser", Settings.PgUser), Tuple.Create("dbPsw", Settings.PgPassword) })
                WebConfigHelper.SetShopAppSetting(Id, setting.Item1, setting.Item2);
            SyncDatabaseTests.InitDatabase(Id, server, Settings.PgUser, Settings.PgPassword, Settings.PgDb);
            Db = DataBaseHelper.GetDB(Id.ToString());
            Db.ExecSQL($"insert into RaldalinConfig(shopID, shopName, Authority, extCfg, ecshopType) values ({Id}, 'pg shop', '{{}}', '{{}}', 0)");
        }

        public void Dispose() => admin.ExecSQL($"drop schema if exists {Schema} cascade");
    }

    public class PgShopHandlerTests : IClassFixture<PgShop>
    {
        private readonly PgShop shop;
        public PgShopHandlerTests(PgShop shop) { this.shop = shop; }

        [Fact]
        public void RefundBill_lists_the_shops_download_jobs()
        {
            shop.Db.ExecSQL($"insert into RaldalinRefundBillJobbatch(BeginTime, EndTime, DataCount, ShopId) values('2024-05-01 08:00', '2024-05-01 09:00', 3, {PgShop.Id}), ('2024-05-01 08:00', '2024-05-01 09:00', 4, {PgShop.Id + 1})");
            var json = UiSite.Run(new P.RefundBill.ajax(), "/UI/RefundBill/ajax.ashx", "mth=joblist", PgShop.Id);
            Assert.Contains("\"currentNum\":1,", json);
        }
    }
}
