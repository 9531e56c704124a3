/*
 * Runs UI handlers and the open API against a shop whose sync database is a PostgreSQL schema.
 * PgShop is the class fixture. It ships the scripts, recreates the schema, writes shop settings
 * that point into the schema, builds the tables and inserts the shop's config row; on disposal it
 * drops the schema. xUnit builds one PgShop for the test class, so all of the tests share its
 * tables and rows. Each test writes rows directly or through a DAL, calls a handler through
 * UiSite.Run under the shop's id, and checks fragments of the JSON reply or reads tables back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.API;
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
        /// <summary>
        /// Id + 1 is used as another shop's id, so that lists have rows to filter out.
        /// </summary>
        internal const int Id = 93501;
        private const string Schema = "h19t_ui";
        internal readonly IDataBase Db;
        /// <summary>
        /// This connection has no Search Path, so it works on the database as a whole, which
        /// creating and dropping the schema needs.
        /// </summary>
        private readonly IDataBase admin = DataFactory.CreateDataBase(DataFactory.GetPGSQLConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb), "", FactoryDBType.PostgreSQL);

        public PgShop()
        {
            UiSite.Shop(93500);   // ships the sync database's scripts to App_Data
            admin.ExecSQL($"drop schema if exists {Schema} cascade; create schema {Schema};");
            // The same server string, with Search Path, goes into the connection string and into
            // dbServer, so each connection the shop opens lands in the schema.
            var server = Settings.PgHost + ";Search Path=" + Schema;
            SyncDatabaseTests.WriteShopSettings(Id, "PostgreSQL", "PostgreSQL", Settings.PgDb, DataFactory.GetPGSQLConnStr(server, Settings.PgUser, Settings.PgPassword, Settings.PgDb));
            foreach (var setting in new[] { Tuple.Create("dbServer", server), Tuple.Create("dbUser", Settings.PgUser), Tuple.Create("dbPsw", Settings.PgPassword) })
                WebConfigHelper.SetShopAppSetting(Id, setting.Item1, setting.Item2);
            // The scripts shipped by UiSite.Shop above must already be in place, or there is
            // nothing to build the tables from.
            SyncDatabaseTests.InitDatabase(Id, server, Settings.PgUser, Settings.PgPassword, Settings.PgDb);
            // The database is opened by shop id, as the handlers open it, so the rows written here
            // are the ones they read.
            Db = DataBaseHelper.GetDB(Id.ToString());
            // The braces are doubled because of string interpolation, so Authority and extCfg
            // receive {}.
            Db.ExecSQL($"insert into RaldalinConfig(shopID, shopName, Authority, extCfg, ecshopType) values ({Id}, 'pg shop', '{{}}', '{{}}', 0)");
        }

        /// <summary>
        /// Cascade removes every table the scripts created along with the schema.
        /// </summary>
        public void Dispose() => admin.ExecSQL($"drop schema if exists {Schema} cascade");
    }

    public class PgShopHandlerTests : IClassFixture<PgShop>
    {
        private readonly PgShop shop;
        public PgShopHandlerTests(PgShop shop) { this.shop = shop; }

        [Fact]
        public void RefundBill_lists_the_shops_download_jobs()
        {
            // The second job belongs to shop Id + 1, so a list filtered to this shop holds only
            // the first, and currentNum is expected to be 1.
            shop.Db.ExecSQL($"insert into RaldalinRefundBillJobbatch(BeginTime, EndTime, DataCount, ShopId) values('2024-05-01 08:00', '2024-05-01 09:00', 3, {PgShop.Id}), ('2024-05-01 08:00', '2024-05-01 09:00', 4, {PgShop.Id + 1})");
            var json = UiSite.Run(new P.RefundBill.ajax(), "/UI/RefundBill/ajax.ashx", "mth=joblist", PgShop.Id);
            Assert.Contains("\"currentNum\":1,", json);
        }

        /// <summary>
        /// The open API's utility bill (LANMENEX.ABill.UtilityBill) keeps the bill as it came under its
        /// own type: a cash expense bill as cashutility, any other as utility.
        /// </summary>
        [Theory]
        [InlineData("现金费用单", "cashutility")]
        [InlineData("费用单", "utility")]
        public void Utility_bill_keeps_its_origin_under_its_own_type(string typeName, string billType)
        {
            var owner = new RaldalinUserResult { ID = 96, appId = "0123456789abcdef", appsercet = "fedcba9876543210fedcba9876543210",
                RaldalinUserEcshop = new List<RaldalinUserEcshopResult> { new RaldalinUserEcshopResult { ID = PgShop.Id } } };
            // UrlEncode escapes the data's own = and &, which keeps the split at 420 from breaking
            // the JSON apart. The bill number carries billType, so each case reads back its own
            // row.
            var query = $"method=LANMENEX.ABill.UtilityBill&accessToken=token-93501&ecshop={PgShop.Id}&data=" + HttpUtility.UrlEncode($"{{\"utilityNo\":\"U-{billType}\",\"typeName\":\"{typeName}\"}}");
            // The sign is computed over key=value pairs with lower-cased keys and URL-decoded
            // values, keyed by the owner's secret, so the API's own sign check accepts the
            // request.
            var sign = SignHelper.Sign(query.Split('&').Select(p => p.Split('=')).Select(p => p[0].ToLower() + "=" + HttpUtility.UrlDecode(p[1])).ToArray(), owner.appsercet);
            // The finally restores PostgreSQL.Base even if the call throws, so later tests in the
            // class see the base version.
            WebConfigHelper.SetShopAppSetting(PgShop.Id, "Version", "HHPG.V150");   // a version with ABill, whose import says it lacks utility bills
            try
            {
                // prepare links the token to the owner before the request, since the API resolves
                // the caller by accessToken.
                UiSite.Run(new global::RALDALIN.Client.UI.API.API(), "/API/API.ashx", query + "&Sign=" + sign, null,
                    prepare: () => new APIBase().Set("token-93501", owner));
            }
            finally { WebConfigHelper.SetShopAppSetting(PgShop.Id, "Version", "PostgreSQL.Base"); }
            Assert.Equal(billType, shop.Db.GetString($"select BillType from RaldalinOtherBillOrigin where ShopId={PgShop.Id} and BillNo='U-{billType}'"));
        }

        /// <summary>
        /// The order import logs two failed orders as 002's pass does, the first again on the next
        /// pass: the fail list counts both, the first once, with the ERP's reason and both tries.
        /// </summary>
        [Fact]
        public void Failed_orders_are_logged_once_each_and_listed_with_their_reason()
        {
            // The same order object is logged again at 442 with 2 in place of 1, the next pass
            // that the summary describes.
            var first = new global::RALDALIN.Client.Model.APIResult.OrderIndexResult { orderID = "T-36a" };
            var logDal = new global::RALDALIN.Client.Business.Sync.RALDALIN.RALDALINOrderLogDal();
            logDal.addLog(PgShop.Id, 1, first, "no such procedure", 2);
            logDal.addLog(PgShop.Id, 1, new global::RALDALIN.Client.Model.APIResult.OrderIndexResult { orderID = "T-36b" }, "no such procedure", 2);
            logDal.addLog(PgShop.Id, 2, first, "no such procedure", 2);

            // The keyword T-36 is shared by both order ids and by no row of the other tests.
            var json = UiSite.Run(new P.Order.ajax(), "/UI/Order/ajax.ashx", "mth=faillist&keyword=T-36", PgShop.Id);
            // A total of 2 shows that T-36a's second log did not add a row, and a syncCount of 2
            // shows that both tries were counted.
            Assert.Contains("\"total\":2,", json);
            Assert.Contains("\"desc\":\"no such procedure\"", json);
            Assert.Contains("\"syncCount\":2", json);
        }

        /// <summary>
        /// Each list of the shop's synced records shows a row put into its tables (their SQL compares
        /// number and time columns with text parameters and plain literals), and the mini program's
        /// statistics count the failed order log and the stock row inside their time window.
        /// </summary>
        [Fact]
        public void Lists_show_the_rows_put_into_their_tables()
        {
            const int s = PgShop.Id;
            const string order = "{\"orderItems\":[{\"skuNo\":\"S1\",\"maxQty\":\"2\"}]}";
            // O-1 succeeds and O-4 is an original order. O-2 and the first stock row fall inside
            // the statistics window asked for at 480, while O-3 and the second stock row fall a
            // month after it. '{{}}' is stored as {}.
            shop.Db.ExecSQL($@"insert into RaldalinNewOrder(shopId, orderID, erpOrderNo, isSync) values({s}, 'O-1', 'E-1', 1);
                insert into RALDALINOrderLog(shopId, orderID, ErpOrderId, status, content, createTime, updateTime) values({s}, 'O-1', 'E-1', 1, '{order}', now(), now()),
                    ({s}, 'O-2', '', 0, '{order}', '2024-05-02', '2024-05-02'), ({s}, 'O-3', '', 0, '{order}', '2024-06-02', '2024-06-02');
                insert into RaldalinOriginalOrder(shopId, orderID, OriginalInfo, OrderState) values({s}, 'O-4', '{order}', 1);
                insert into RaldalinReturnedOrderJobbatch(shopID, BeginTime, EndTime, DataCount, successCount, failCount) values({s}, '2024-05-01 08:00', '2024-05-01 09:00', 5, 4, 1);
                insert into RaldalinBuyJobbatch(shopID, BeginTime, EndTime, DataCount, failCount, successCount, existCount) values({s}, '2024-05-01 08:00', '2024-05-01 09:00', 6, 1, 2, 3);
                insert into RaldalinNewABill(shopId, payNo, ErpPayNO, message) values({s}, 'PAY-1', 'EP-1', 'paid');
                insert into QCTABillLog(shopId, payNo, status, content, createTime, updateTime) values({s}, 'PAY-1', 1, '{{}}', now(), now());
                insert into RaldalinUploadBill(shopId, OrderNo, BillType, IsSync) values({s}, 'UB-1', 1, 1);
                insert into RaldalinUpInOrder(shopId, ErpOrderNo, IsSync, UpdateTime) values({s}, 'IN-1', -1, now());
                insert into RaldalinExtractStock(shopId, updateTime) values({s}, '2024-05-03'), ({s}, '2024-06-03');");
            // This binds every list call to shop s.
            Func<IHttpHandler, string, string, string> list = (handler, page, query) => UiSite.Run(handler, page, query, s);

            Assert.Contains("\"orderno\":\"O-1\"", list(new P.Order.ajax(), "/UI/Order/ajax.ashx", "mth=successlist"));
            Assert.Contains("\"orderno\":\"O-4\"", list(new P.Order.ajax(), "/UI/Order/ajax.ashx", "mth=GetOriginOrderList"));
            // successful is read from successCount, which is 4 out of 5 here.
            Assert.Contains("\"successful\":4", list(new P.ReturnedOrder.ajax(), "/UI/ReturnedOrder/ajax.ashx", "mth=returnedorderjoblist"));
            Assert.Contains("\"existCount\":3", list(new P.Buy.ajax(), "/UI/Buy/ajax.ashx", "mth=joblist"));
            // The bill's title is taken from its message column, which is 'paid'.
            Assert.Contains("\"title\":\"paid\"", list(new P.ABill.ajax(), "/UI/ABill/ajax.ashx", "mth=successlist"));
            // The row with BillType 1 is expected under billType=SaleBill.
            Assert.Contains("\"OrderNo\":\"UB-1\"", list(new global::RALDALIN.Client.UI.Upload.SELDAZO.SELDAZO(), "/Upload/SELDAZO/SELDAZO.ashx", "mth=SuccessList&billType=SaleBill"));
            // O-1 here has IsSync -1, and it is expected in the in-order fail list.
            Assert.Contains("\"ErpOrderNo\":\"IN-1\"", list(new P.UpOrder.ajax(), "/UI/UpOrder/ajax.ashx", "mth=getinorderfaillist"));
            // The mini program API takes its arguments as a JSON body and the handler method as
            // the x-target-method header, with an empty query string.
            var statistics = UiSite.Run(new global::RALDALIN.Client.UI.MiniAPI.api(), "/MiniAPI/api.ashx", "", s,
                "{\"startTime\":\"2024-05-01\",\"endTime\":\"2024-05-31\"}", new[] { "x-target-method", "DataQueryHandler.IndexStatistics" });
            // The field name is spelled as the reply spells it. One failed log and one stock row
            // fall within the window.
            Assert.Contains("\"failBilLCount\":1,", statistics);
            Assert.Contains("\"sharedStockRowCount\":1", statistics);
        }
    }
}
