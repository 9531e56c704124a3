/*
 * Exercises HH V130's partial warehouse returns on a temporary SQLite file whose DitDefFomat table
 * is left empty. Run creates that file, runs one job against it and deletes the file even when the
 * job throws. One test checks how SetBackQty fills an empty copy of a bill line's table with the
 * line's open rest. The other checks RecalculateMoney, which puts a stored bill's rounding gap
 * onto the returned line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using Xunit;
using V130 = RALDALIN.Client.Business.Sync.ERP.Version.HH.V130;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// HH V130 rebuilds the lines of a bill that the warehouse returns in parts: the open rest of
    /// each line, and the rounding gap against the stored bill. The ERP's decimal places are read
    /// from DitDefFomat (empty here, so prices keep 6 places and totals 2).
    /// </summary>
    public class HHV130Tests
    {
        /// <summary>
        /// Returns the job's value; the finally block removes the file whether the job succeeds or
        /// fails.
        /// </summary>
        private static decimal Run(Func<IDataBase, decimal> job)
        {
            string file = Path.Combine(Path.GetTempPath(), "hh130-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            db.ExecSQL("create table DitDefFomat (DitDefName text, DitDefValue int);");
            try
            {
                return job(db);
            }
            finally
            {
                // Releases pooled connections so that the file is no longer held open when it is
                // deleted.
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
                File.Delete(file);
            }
        }

        [Fact]
        public void ARepeatReturnRebuildsTheOpenRestInTheBaseUnitWhenItIsNoWholeCase()
        {
            // 36 pieces (3 cases of 12); 24 came back before, 5 now, so 7 pieces stay open.
            string line = "[{\"Qty\":36.0,\"AssQty\":3.0,\"UnitRate\":12.0,\"unit\":1,\"TaxPrice\":10.0,\"assTaxprice\":120.0,"
                + "\"tax\":0.0,\"discount\":1.0,\"total\":360.0,\"TaxTotal\":0.0,\"tax_total\":360.0,\"discountTotal\":360.0}]";
            // The stored item has 36 on the bill and 24 already returned.
            var item = new RaldalinUpOrderItem { ErpDetailId = "1", Qty = 36, BackQty = 24, OriginalInfo = line };
            // Clone copies only the columns, so the table starts empty and SetBackQty writes the
            // open rest into it.
            DataTable open = line.JsonToDataTable().Clone();

            Run(db =>
            {
                new V130.WMS().SetBackQty(db, 0, open, new List<RaldalinUpOrderItem> { item },
                    new List<ParamCallBackDetail> { new ParamCallBackDetail { erpdetailId = "1", qty = "5" } });
                return 0;
            });

            // 7 pieces is no whole case of 12, so the rest is kept in the base unit: rate 1,
            // AssQty 7 and tax_total 7 × 10 = 70.
            Assert.Equal(1m, Convert.ToDecimal(open.Rows[0]["UnitRate"]));
            Assert.Equal(7m, Convert.ToDecimal(open.Rows[0]["AssQty"]));
            Assert.Equal(70m, Convert.ToDecimal(open.Rows[0]["tax_total"]));
            // Saving adds BackQty to the stored 24, so the item carries only this return's 5.
            Assert.Equal(5m, item.BackQty);
        }

        [Fact]
        public void TheRoundingGapOfABillWithoutTaxTotalsIsTakenOnItsDiscountedTotal()
        {
            var stored = new DataTable();
            foreach (var c in new[] { "PtypeId", "unit", "Qty", "Tax_total", "discounttotal", "total", "price", "PStutas" })
                stored.Columns.Add(c, c == "PtypeId" ? typeof(string) : typeof(decimal));
            // The stored line is 2 at 10.005 = 20.01, with Tax_total 0.
            stored.Rows.Add("P1", 0, 2, 0, 20.01m, 20.01m, 10.005m, 0);
            var back = new DataTable();
            back.Columns.Add("PtypeId");
            back.Columns.Add("unit", typeof(int));
            back.Columns.Add("ColRowNo", typeof(int));
            foreach (var c in new[] { "qty", "assqty", "tax_total", "discountTotal", "total", "tax", "disCount", "price", "discountprice",
                "TaxPrice", "TaxTotal", "AssPrice", "AssDiscountPrice", "AssTaxPrice", "Fctotal" })
                back.Columns.Add(c, typeof(decimal));
            // The returned line is qty 2, assqty 2, tax_total 0, discountTotal 20, total 20, tax 0
            // and disCount 1.
            DataRow row = back.Rows.Add("P1", 0, 1, 2m, 2m, 0m, 20m, 20m, 0m, 1m);

            decimal receivable = Run(db => new V130.WMS().RecalculateMoney(db, 0, stored, back, 20m, V130.WMS.SalenVchtype));

            // The bill has no tax totals, so the 0.01 gap goes onto the discounted total: 20
            // becomes 20.01, and the receivable follows.
            Assert.Equal(20.01m, receivable);
            Assert.Equal(20.01m, row["discountTotal"]);
        }
    }
}
