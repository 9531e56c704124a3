using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Tests.Infrastructure.DataBase;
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
        private const string Schema = "h15_hhpg";

        private static IDataBase ErpDb()
        {
            string conStr = DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL)
                + "Search Path=" + Schema + ";";
            IDataBase db = DataFactory.CreateDataBaseByShopId(conStr, "", FactoryDBType.PostgreSQL, 0);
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

            var query = new HHPG.Product().GetProductByEcshopSkuIds(db, new QueryPtypeParam { shopID = 7, skuIds = new List<string> { "1", "2", "3" } });

            var tax = query.ptype.Rows.Cast<System.Data.DataRow>().ToDictionary(r => r["ptypeid"].ToString(), r => System.Convert.ToDecimal(r["tax"]));
            Assert.Equal(new Dictionary<string, decimal> { { "P1", 13m }, { "P2", 6m } }, tax);
            Assert.Equal("690001", query.ptype.Select("ptypeid='P1'")[0]["barCode"]);
            Assert.Equal(3, query.ptypeUnits.Rows.Count);
            Assert.Equal(96m, System.Convert.ToDecimal(query.ptypeUnits.Select("Unit1='case'")[0]["RetailPrice"]));
            db.ExecSQL("drop schema " + Schema + " cascade;");
        }
    }
}
