/*
 * Checks the FZDRP helpers in four ways: ERP bill codes map to upload type numbers and back,
 * unknown codes pass through, a callback line's amounts are rebuilt from a cached decimal setting,
 * and a return bill's index is built on a throwaway SQLite file. The tax test needs its cache
 * entry set before the helper is called. The return test creates its database file first and
 * deletes it before asserting on the in-memory result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The FZDRP upload handlers send the ERP's bill codes (PF101, JH001, ...) as upload types and
    /// look the ERP code up again from the type when a bill comes back.
    /// </summary>
    public class FZDRPTests
    {
        [Theory]
        [InlineData("PF101", EnumUpOrderType.Act_Sell_Bill)]
        [InlineData("JH001", EnumUpOrderType.Act_PurchaseIn_Bill)]
        [InlineData("YC301", EnumUpOrderType.Act_Transfer_Out_Bill)]
        public void BillCodeTravelsAsItsUploadType(string erpCode, EnumUpOrderType upType)
        {
            // The upload code is the enum's integer value written as text, so the helper's result
            // is compared against that string, not the enum name.
            Assert.Equal(((int)upType).ToString(), OrderFZDRPHelper.UploadBillCode(erpCode));
            Assert.Equal(erpCode, OrderFZDRPHelper.GetErpVchType(upType));
        }

        [Fact]
        public void UnknownBillCodeIsSentAsItIs()
        {
            // An unknown code comes back as the same text, and a type with no ERP code (CGDD) maps
            // to an empty string.
            Assert.Equal("XX999", OrderFZDRPHelper.UpOrderCode("XX999"));
            Assert.Equal("", OrderFZDRPHelper.GetErpVchType(EnumUpOrderType.CGDD));
        }

        [Fact]
        public void CallbackCancellingAPricedLineKeepsItsNetPrice()
        {
            // The cache key carries the same 4204 that is passed to GetBackTaxHelper below, so
            // this entry, with DitPrice set to 2, must be in place before that call.
            CacheManager.SetCache("DitDefFomat_4204", new Dictionary<string, object> { { "DitPrice", 2 }, { "DitPriceType", "A" } }, 60);
            var table = new DataTable();
            foreach (var name in new[] { "Qty", "StdPrice", "StdTotal", "Discount", "Price", "Total" }) { table.Columns.Add(name, typeof(decimal)); }
            // One line of 2 at 10 for 20, with discount 1, so Price equals StdPrice.
            table.Rows.Add(2m, 10m, 20m, 1m, 10m, 20m);

            // A callback qty of "0" cancels the line: quantity and total drop to 0 while the
            // untaxed price stays at 10.
            var fd = FZDRPOrderTaxHelper.GetBackTaxHelper(null, 4204, new ParamCallBackDetail { qty = "0" }, table.Rows[0]);

            Assert.Equal(0m, fd.Qty);
            Assert.Equal(0m, fd.Total);
            Assert.Equal(10m, fd.TaxNoPrice);
        }

        [Fact]
        public void ReturnBillHeaderIsBuiltOnTheBillLayout()
        {
            // A fresh file name per run keeps runs from sharing a database.
            string file = Path.Combine(Path.GetTempPath(), "fzdrp-return-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            db.ExecSQL("create table DlyNdx (number text, VchType text);");
            var returned = new returnedOrderListResult { returnedOrderID = "R1", returnedFee = "30", returnedItems = new List<returnedItemsResult> { new returnedItemsResult { returnedQty = "2" } } };

            // The returned fee 30 and returned qty 2 are expected to land in the index row's Total
            // and Qty.
            var index = new RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58.Order().GetAddReturnedOrderIndex(db, 1, new RaldalinConfig { shopID = 1 }, new RaldalinConfigErp { BTypeId = "B1" }, returned);

            // Pooled SQLite connections keep the file open, so they are released first, or
            // File.Delete can fail.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(file);
            Assert.Equal(2m, index.Rows[0]["Qty"]);
            Assert.Equal(30m, index.Rows[0]["Total"]);
        }
    }
}
