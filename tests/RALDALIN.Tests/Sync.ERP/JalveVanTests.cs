/*
 * Exercises the JalveVan ERP adapter in three ways: tax arithmetic through GetBackTaxHelper, the
 * T+ login against a local Loopback server, and a payment import whose existence check is
 * overridden. Loopback replays its queued answers in order and records each request. The login
 * tests read the API URL, user, password and account number from ExtInfo keywords, so each test
 * builds that list before calling GetYYSDK. The payment test must create its PostgreSQL schema and
 * write and edit the shop's settings file before addErpPay runs, because the shop reaches
 * addErpPay only as shopID in the config.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Tests.Infrastructure.DataBase;
using RALDALIN.Tests.Sync.Data;
using Xunit;
using JalveVan = RALDALIN.Client.Business.Sync.ERP.Version.JalveVan;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// JalveVan: a line's taxed and net prices by the shop's tax type, and the older T+ login that takes
    /// over a session still open (EXSM0004) by logging in again and reports any other refusal, and a
    /// payment already in the ERP that is not imported again.
    /// </summary>
    public class JalveVanTests
    {
        /// <summary>
        /// With a 0.13 rate, type 0 keeps 113 as both taxed and net, type 1 treats 100 as net and
        /// adds 13 to give 113 taxed, and type 2 treats 113 as taxed and removes the tax to give
        /// 100 net (113 / 1.13).
        /// </summary>
        [Theory]
        [InlineData(0, 113, 113, 113)]
        [InlineData(1, 100, 113, 100)]
        [InlineData(2, 113, 113, 100)]
        public void LineTaxFollowsTheShopsTaxType(int taxType, decimal amount, decimal taxed, decimal net)
        {
            // The case's amount fills both of the last two argument positions, so the tax type
            // alone changes the outcome between cases.
            var line = JalveVan.JalveVanOrderTaxHelper.GetBackTaxHelper(new RaldalinConfig { OrderTaxType = taxType }, 0.13m, amount, amount);

            Assert.Equal(taxed, line.TaxedMoney);
            Assert.Equal(taxed, line.TaxedPrice);
            Assert.Equal(net, line.disPrice);
        }

        [Fact]
        public void AnOpenLoginIsTakenOverByLoggingInAgain()
        {
            // The answers are queued in call order: first a 400 whose code EXSM0004 reports a
            // session still open, then a 200 carrying the new token t2.
            using (var server = new Loopback().Answer(400, "{\"code\":\"EXSM0004\",\"message\":\"online\"}").Answer(200, "{\"access_token\":\"t2\"}"))
            {
                var cfg = new RaldalinConfig { ExtInfo = new List<RaldalinExtConfig>() };
                foreach (var kv in new[] { new[] { "TPlusAPIUrl", server.Url }, new[] { "TPlusUser", "u1" }, new[] { "TPlusPsw", "p1" }, new[] { "TPlusAccountNumber", "001" } })
                    cfg.ExtInfo.Add(new RaldalinExtConfig { KeyWord = kv[0], KeyValue = kv[1] });

                // The token t2 can only come from the second queued answer, so a passing test
                // shows the adapter made a second login after EXSM0004.
                var sdk = new JalveVan.V120.Order().GetYYSDK(null, cfg);

                Assert.Equal("t2", sdk.Token);
                // Exactly two requests are expected, first to /Authorization and then to
                // /Authorization/ReLogin, with no third attempt.
                Assert.Equal(new[] { "/Authorization", "/Authorization/ReLogin" }, server.Requests.Select(r => r.Path).ToArray());
                // The TPlusAccountNumber value from ExtInfo must appear in the first login body
                // under the key AccountNumber.
                Assert.Contains("\"AccountNumber\":\"001\"", server.Requests[0].Body);
            }
        }

        [Fact]
        public void ARefusedLoginIsReportedAndNotKept()
        {
            // This replay matches the one above except that the error code is EXSM0001, which is
            // not the open-session code, so the first call is expected to fail instead of logging
            // in again.
            using (var server = new Loopback().Answer(400, "{\"code\":\"EXSM0001\",\"message\":\"wrong password\"}").Answer(200, "{\"access_token\":\"t2\"}"))
            {
                var cfg = new RaldalinConfig { ExtInfo = new List<RaldalinExtConfig>() };
                foreach (var kv in new[] { new[] { "TPlusAPIUrl", server.Url }, new[] { "TPlusUser", "u1" }, new[] { "TPlusPsw", "p1" }, new[] { "TPlusAccountNumber", "001" } })
                    cfg.ExtInfo.Add(new RaldalinExtConfig { KeyWord = kv[0], KeyValue = kv[1] });
                var buy = new JalveVan.V120.Buy();

                // The RestException carries the message field of the error JSON as its Message.
                Assert.Equal("wrong password", Assert.Throws<RALDALIN.SDK.JalveVan.RestException>(() => buy.GetYYSDK(null, cfg)).Message);
                // A second call consumes the queued 200 and returns t2, which shows that the
                // refused login left nothing behind that blocks a later login.
                Assert.Equal("t2", buy.GetYYSDK(null, cfg).Token);
            }
        }

        /// <summary>
        /// Overrides the ERP lookup so that any bill code is reported as existing, with one row
        /// whose id is 1.
        /// </summary>
        private class PaidBefore : JalveVan.V160.ABill
        {
            public override DataTable ExistsBill(IDataBase db, string billCode)
            {
                var bills = new DataTable();
                bills.Columns.Add("id");
                bills.Rows.Add("1");
                return bills;
            }
        }

        /// <summary>
        /// A payment the ERP already holds counts as existing and goes no further, also when the
        /// shop's ERP settings are complete.
        /// </summary>
        [Fact]
        public void APaymentAlreadyInTheErpIsNotImportedAgain()
        {
            const int shopId = 91836;
            const string schema = "h36_jalvevan";
            // Search Path keeps the test's tables in their own schema, and the schema is dropped
            // first so a rerun starts with no leftover tables.
            string conStr = DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL) + "Search Path=" + schema + ";";
            IDataBase db = DataFactory.CreateDataBaseByShopId(conStr, "", FactoryDBType.PostgreSQL, 0);
            // These rows are the shop's ERP settings: an AccessToken in RaldalinExtConfig, and
            // partner 5, whose Id matches Brec in the config below.
            db.ExecSQL("drop schema if exists " + schema + " cascade; create schema " + schema + ";"
                + "create table " + schema + ".RaldalinExtConfig (ShopId int, KeyWord varchar(50), KeyValue varchar(50));"
                + "create table " + schema + ".AA_Partner (Id int, Code varchar(20), Name varchar(50), disabled int, PartnerType varchar(5));"
                + "insert into " + schema + ".RaldalinExtConfig values (" + shopId + ", 'AccessToken', 't1');"
                + "insert into " + schema + ".AA_Partner values (5, 'C5', 'Ann', 0, '228');");
            SyncDatabaseTests.WriteShopSettings(shopId, "JalveVan", "PostgreSQL", "", conStr);
            string path = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            // The written settings name JalveVan.Base, and this edit replaces it with
            // JalveVan.V160, the version that PaidBefore derives from.
            File.WriteAllText(path, File.ReadAllText(path).Replace("JalveVan.Base", "JalveVan.V160"));

            // Brec "5" is the same value as the Id of the partner row inserted above.
            var cfg = new RaldalinConfig { shopID = shopId, Brec = "5", ExtInfo = new List<RaldalinExtConfig>() };
            // addErpPay is expected to return "2" because ExistsBill reports PAY1 as already
            // present.
            Assert.Equal("2", new PaidBefore().addErpPay(cfg, 0, new PayListItemResult { payNo = "PAY1" }));
            // The schema is dropped only when the assertion passes; if it fails, the drop if
            // exists at the start of the next run removes the schema.
            db.ExecSQL("drop schema " + schema + " cascade;");
        }
    }
}
