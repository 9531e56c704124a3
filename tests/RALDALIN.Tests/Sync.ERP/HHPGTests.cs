/*
 * Builds a PostgreSQL schema shaped like the HH ERP's tables and runs the HHPG V150 adapters
 * against it. ErpDb drops and recreates the schema on every call and seeds a few products, units,
 * prices and mappings. Each database test adds the tables it needs, then drops the schema at its
 * end. One test points the adapter at a local loopback server through the shop's Web.config.
 * Private subclasses expose protected adapter methods so that they can be called directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Tests.Infrastructure.DataBase;
using RALDALIN.Tests.Sync.Data;
using Xunit;
using HHPG = RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// HHPG is the HH ERP on PostgreSQL. Its product lookup for order import reads the mapped
    /// products with their tax rate (the product's own, else the ERP's SysDefTax) and units; run
    /// here against the PostgreSQL server, on the ERP's table names inside a schema of its own.
    /// </summary>
    public class HHPGTests
    {
        /// <summary>
        /// Both the connection string and ErpDb use this name, so every test works in the same
        /// schema and starts it afresh.
        /// </summary>
        private const string Schema = "h15_hhpg";

        /// <summary>
        /// Search Path makes the adapters' unqualified table names, and the tests' own alter and
        /// create statements, land in the schema.
        /// </summary>
        private static string ConStr => DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL)
            + "Search Path=" + Schema + ";";

        /// <summary>
        /// Seeds SysDefTax 13; P1 with DefaultTax 0, P2 with 6 and P3 with 0; shop 7 maps skus 1
        /// and 2 to prec 101 and 102, while sku 3 belongs to shop 8; P1 has a barcode, a base unit
        /// box and a case of 12 priced 96.
        /// </summary>
        private static IDataBase ErpDb()
        {
            IDataBase db = DataFactory.CreateDataBaseByShopId(ConStr, "", FactoryDBType.PostgreSQL, 0);
            db.ExecSQL("drop schema if exists " + Schema + " cascade; create schema " + Schema + ";"
                + "create table " + Schema + ".sysdata (SubName varchar(50), SubValue varchar(50));"
                + "create table " + Schema + ".ptype (ptypeid varchar(25), prec int, pfullname varchar(60), PjobManCode int, costMode int, DefaultTax numeric, pgManCode int default 0);"
                + "create table " + Schema + ".RaldalinProductRelations (shopID int, EcShopSkuID varchar(30), EcShopProductID varchar(30), ErpProductID varchar(30));"
                + "create table " + Schema + ".xw_PtypeBarCode (PTypeId varchar(25), UnitID int, BarCode varchar(30));"
                + "create table " + Schema + ".xw_PtypeUnit (PTypeId varchar(25), Ordid int, Unit1 varchar(10), URate numeric, IsBase int);"
                + "create table " + Schema + ".xw_P_PtypePrice (ptypeid varchar(25), UnitId int, PRtypeid varchar(10), price numeric);"
                + "insert into " + Schema + ".sysdata values ('SysDefTax', '13');"
                + "insert into " + Schema + ".ptype (ptypeid, prec, pfullname, PjobManCode, costMode, DefaultTax) values ('P1', 101, 'Tea', 0, 0, 0), ('P2', 102, 'Cup', 0, 0, 6), ('P3', 103, 'Pot', 0, 0, 0);"
                + "insert into " + Schema + ".RaldalinProductRelations values (7, '1', '11', '101'), (7, '2', '12', '102'), (8, '3', '13', '103');"
                + "insert into " + Schema + ".xw_PtypeBarCode values ('P1', 0, '690001');"
                + "insert into " + Schema + ".xw_PtypeUnit values ('P1', 0, 'box', 1, 1), ('P1', 1, 'case', 12, 0), ('P2', 0, 'pc', 1, 1);"
                + "insert into " + Schema + ".xw_P_PtypePrice values ('P1', 1, '0001', 96);");
            return db;
        }

        [Fact]
        public void MappedProductsComeWithTheirTaxAndUnits()
        {
            IDataBase db = ErpDb();

            // All three skus are asked for under shop 7, but sku 3 is mapped only for shop 8, so
            // P3 is not expected back.
            var query = new HHPG.Product().GetProductByEcshopSkuIds(db, new QueryPtypeParam { shopID = 7, skuIds = new List<string> { "1", "2", "3" } });

            var tax = query.ptype.Rows.Cast<System.Data.DataRow>().ToDictionary(r => r["ptypeid"].ToString(), r => System.Convert.ToDecimal(r["tax"]));
            // P1's own tax is 0, so it falls back to SysDefTax 13; P2 keeps its own 6.
            Assert.Equal(new Dictionary<string, decimal> { { "P1", 13m }, { "P2", 6m } }, tax);
            Assert.Equal("690001", query.ptype.Select("ptypeid='P1'")[0]["barCode"]);
            // Two units of P1 plus one of P2.
            Assert.Equal(3, query.ptypeUnits.Rows.Count);
            // The 96 stored for P1's unit 1 under price type '0001' comes back as the case's
            // RetailPrice.
            Assert.Equal(96m, System.Convert.ToDecimal(query.ptypeUnits.Select("Unit1='case'")[0]["RetailPrice"]));
            // If an assert fails first, the schema stays until the next ErpDb call drops it.
            db.ExecSQL("drop schema " + Schema + " cascade;");
        }

        [Fact]
        public void AShopWithoutCustomFieldsGetsAnEmptyList()
        {
            const int shopId = 91806;
            // The loopback server answers with a code-0 result holding only billType and no field
            // data.
            using (var server = new Loopback("{\"code\":0,\"message\":\"\",\"result\":{\"billType\":1}}"))
            {
                // The shop's own Web.config names the platform server the adapter asks.
                string path = WebConfigHelper.GetWebConfigPath(shopId.ToString());
                // The shop's config folder may not exist yet, so it is created before the file is
                // written.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"apiurl\" value=\"" + server.Url + "\"/></appSettings></configuration>");

                // No database is passed; the adapter reads the server address from the apiurl
                // written above.
                var fields = new HHPG.Config().GetCustomFieldData(null, 1, new RaldalinConfig { shopID = shopId, appKey = "key1", appSecret = "sec1", AccessToken = "tok1" });

                Assert.Empty(fields);
                // The empty list must come from the server's reply, so exactly one request is
                // expected.
                Assert.Single(server.Requests);
            }
        }

        /// <summary>
        /// Choosing several ERP products or customers for a shop stores each of them in the
        /// shop's selection table.
        /// </summary>
        [Fact]
        public void EveryChosenProductAndCustomerIsStored()
        {
            IDataBase db = ErpDb();
            // Adds the user-code column and the two selection tables, plus three customers in
            // btype.
            db.ExecSQL("alter table ptype add pusercode varchar(26);"
                + "create table RaldalinProductSelect (erpProductId varchar(25), erpProductNo varchar(26), ErpProductName varchar(60), shopId int);"
                + "create table btype (btypeid varchar(25), busercode varchar(26), bfullname varchar(60));"
                + "create table RaldalinCustomerSelect (erpCustomerId varchar(25), erpCustomerNo varchar(26), ErpCustomerName varchar(60), shopId int);"
                + "insert into btype values ('B1', 'C1', 'Ann'), ('B2', 'C2', 'Bob'), ('B3', 'C3', 'Cy');");

            // Ids are given as comma-separated lists; P2 and B3 are left out and must not appear.
            Assert.True(new HHPG.Product2().AddRaldalinSyncProduct(db, 7, "P1,P3"));
            Assert.True(new HHPG.Customer2().AddRaldalinSyncCustomer(db, 7, "B1,B2"));

            // string_agg is ordered, so the result does not depend on insert order.
            Assert.Equal("P1,P3", db.GetString("select string_agg(erpProductId, ',' order by erpProductId) from RaldalinProductSelect where shopId=7"));
            Assert.Equal("B1,B2", db.GetString("select string_agg(erpCustomerId, ',' order by erpCustomerId) from RaldalinCustomerSelect where shopId=7"));
            db.ExecSQL("drop schema " + Schema + " cascade;");
        }

        /// <summary>
        /// In the bill-confirm mode the shop's order payments are checked against the ERP: the
        /// payments returned are downloaded, the ones left behind are excluded. A payment whose
        /// sales bill is posted but not yet collected is returned; one whose bill is collected, or
        /// that names no order, stays.
        /// </summary>
        [Fact]
        public void OnlyPaymentsOfUncollectedBillsAreDownloaded()
        {
            const int shopId = 9181;
            IDataBase db = ErpDb();
            // Bills 1 and 2 are numbered EC9181_O1 and EC9181_O2; BakGathering links bill 2 to
            // gathering 50, which makes O2 the collected one.
            db.ExecSQL("create table dlyndx (Vchcode int, Number varchar(40), draft int, vchtype int);"
                + "create table BakDly (Vchcode int, usedtype varchar(2), Vchtype int, atypeid varchar(25));"
                + "create table BakGathering (vchcode int, GatheringVchCode int);"
                + "create table GatheringDly (vchcode int, GatheringVchCode int);"
                + "insert into dlyndx values (1, 'EC9181_O1', 2, 11), (2, 'EC9181_O2', 2, 11);"
                + "insert into BakGathering values (2, 50);");
            // Registers the shop with HHPG on PostgreSQL and this connection string, because the
            // adapter below receives only the shop id.
            SyncDatabaseTests.WriteShopSettings(shopId, "HHPG", "PostgreSQL", "", ConStr);
            // Payment A's order O1 matches bill EC9181_O1, which has no collection row.
            var open = new PayListItemResult { payNo = "A", bizNo = new List<string> { "O1" } };
            var collected = new PayListItemResult { payNo = "B", bizNo = new List<string> { "O2" } };
            var noOrder = new PayListItemResult { payNo = "C" };
            var pays = new List<PayListItemResult> { open, collected, noOrder };

            // The result holds the payments to download; the asserts show they are also removed
            // from the list passed in.
            var download = new HHPG.ABill().clearOrderExistPayInfo(pays, new RaldalinConfig { shopID = shopId });

            Assert.Equal(new[] { open }, download);
            // The input list keeps only the collected payment and the one without an order, in
            // their original order.
            Assert.Equal(new[] { collected, noOrder }, pays);
            db.ExecSQL("drop schema " + Schema + " cascade;");
        }

        private class ErpOrder : HHPG.Order
        {
            /// <summary>
            /// Asks with stock "K1" and 0 for the remaining argument.
            /// </summary>
            public decimal Cost(IDataBase db, string ptypeId, decimal qty) => GetPtypeCostPrice(db, ptypeId, qty, "K1", 0);
        }

        /// <summary>
        /// A line's cost is what the ERP's procedure z_getonepcosttotal hands back in its in/out
        /// parameters.
        /// </summary>
        [Fact]
        public void ALinesCostComesFromTheErpProcedure()
        {
            IDataBase db = ErpDb();
            db.ExecSQL("create procedure z_getonepcosttotal(inout po_returnvalue int, p_szptypeid text, p_szktypeid text, p_nucode int, p_dqty numeric, p_jobnumber text,"
                + " p_prodate text, p_costmode int, p_goodsorderid int, p_szgoodsbatchid text, inout p_dcosttotal numeric) as $$ begin po_returnvalue := 0; p_dcosttotal := p_dqty * 12; end $$ language plpgsql;");

            // 3 × 12 = 36.
            Assert.Equal(36m, new ErpOrder().Cost(db, "P1", 3));
            db.ExecSQL("drop schema " + Schema + " cascade;");
        }

        private class ErpProduct : HHPG.Product
        {
            public ImportProductResult Add(IDataBase db, RaldalinConfig cfg, Sku sku) => AddProductToERP(db, cfg, sku);
        }

        /// <summary>
        /// Downloading a shop product that the ERP lacks creates it through the ERP's function
        /// p_hh_BasicInsertP, which PostgreSQL binds by parameter name, then writes its unit and
        /// barcode.
        /// </summary>
        [Fact]
        public void ADownloadedProductIsCreatedInTheErp()
        {
            IDataBase db = ErpDb();
            // The parameter names are quoted when the function is created, so their mixed case is
            // kept for binding by name.
            var texts = new[] { "p_Parid", "p_FullName", "p_UserCode", "p_Name", "p_NamePy", "p_Replace", "p_Type", "p_Standard", "p_Area", "p_Comment", "p_SideUnit", "p_Pgholunit", "p_PPTypeid", "p_DefBtypeID" };
            var ints = new[] { "p_CostMode", "p_property", "p_LifeDay", "p_IsStop", "p_pgManCode", "p_snManCode", "p_PJobManCode", "p_Pgholunitrate", "p_KWManCode", "p_IsWeight", "p_PoolDiscount", "p_DefaultTax", "p_AllowModifyPrice", "p_SourceWayZZ", "p_SourceWayWG", "p_SourceWayWW", "p_uErueMode" };
            // Adds the columns that the product creation path writes to ptype, units, barcodes and
            // prices.
            db.ExecSQL("alter table ptype add pusercode varchar(26), add soncount int default 0, add isstop int default 0, add deleted int default 0;"
                + "alter table xw_PtypeUnit add Comment varchar(10), add keyid varchar(40);"
                + "alter table xw_PtypeBarCode add Ordid int, add keyid varchar(40), add kwtypeid varchar(25);"
                + "alter table xw_P_PtypePrice add UpDateDt varchar(30), add KeyId varchar(40);"
                + "create function p_hh_BasicInsertP(" + string.Join(",", texts.Select(n => "\"" + n + "\" text").Concat(ints.Select(n => "\"" + n + "\" int")))
                + ", out po_returnvalue int, out p_rlttypeid text, out p_errorvalue text) as $$ begin"
                + " insert into ptype (ptypeid, prec, pusercode, pfullname) values ('P9', 109, \"p_UserCode\", \"p_FullName\");"
                + " po_returnvalue := 0; p_rlttypeid := 'P9'; p_errorvalue := ''; end $$ language plpgsql;");
            // One base unit, "pc", with rate 1 and barcode 690009.
            var sku = new Sku { skuNo = "K-9", skuName = "Kettle", price = "30", units = new List<Unit> { new Unit { name = "pc", rate = "1", baseUnit = "1", barCode = "690009" } } };

            var result = new ErpProduct().Add(db, new RaldalinConfig { ExtInfo = new List<RaldalinExtConfig>() }, sku);

            Assert.True(result.IsSuccess, result.message);
            // 109 is the prec of the row that the function inserts.
            Assert.Equal("109", result.prec);
            // The barcode row carries P9, the id the function hands back in p_rlttypeid.
            Assert.Equal("P9", db.GetString("select PTypeId from xw_PtypeBarCode where BarCode='690009'"));
            db.ExecSQL("drop schema " + Schema + " cascade;");
        }
    }
}
