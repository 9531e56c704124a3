using System.Data;
using RALDALIN.Client.Model.APIResult;
using Xunit;
using MY = RALDALIN.Client.Business.Sync.ERP.Version.MY;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// A MY sale return writes one size/colour row for each returned line, tied to its bill line
    /// by the bill's VchCode and the 1-based line number PHRows, as a return bill (VchType 45).
    /// </summary>
    public class MYTests
    {
        [Fact]
        public void ReturnedLineGetsItsSizeAndColourRow()
        {
            DataTable dt = MY.OrderMYHelper.Instance.GetTvpBillDataDetailTable();
            var line = new returnedItemsResult { returnedQty = "3", returnedTotal = "30", returnedPrice = "10" };

            new MY.V31.Order().GetaddReturnedOrderDetail2(null, dt, 1, 500, line, "4", "7", "27", "9");

            DataRow row = dt.Rows[0];
            Assert.Equal(2, row["PHRows"]);
            Assert.Equal("500", row["Vchcode"]);
            Assert.Equal(45, row["Vchtype"]);
            Assert.Equal(4, row["SizeID"]);
            Assert.Equal(7, row["ColorID"]);
            Assert.Equal(3m, row["Qty"]);
            Assert.Equal(27m, row["Tax_Total"]);
            Assert.Equal(30m, row["DiscountTotal"]);
        }
    }
}
