using System.Collections.Generic;
using System.Reflection;
using RALDALIN.Client.Model;
using Xunit;
using K3 = RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// KingdeeK3's bill extraction joins each header to its lines, maps the ERP bill type to the
    /// upload type (unknown types are dropped), takes the warehouse from the first line, and gives
    /// lines without a used type 1 for inbound/transfer/other-in bills and 2 for the rest.
    /// </summary>
    public class KingdeeK3Tests
    {
        [Fact]
        public void BillsTakeTheirTypeLinesAndWarehouse()
        {
            var heads = new List<RaldalinUploadExtractOrder>
            {
                new RaldalinUploadExtractOrder { ErpOrderId = "1", OrderTypeCode = "2" },
                new RaldalinUploadExtractOrder { ErpOrderId = "2", OrderTypeCode = "29" },
                new RaldalinUploadExtractOrder { ErpOrderId = "3", OrderTypeCode = "99" },
            };
            var lines = new List<RaldalinUploadExtractOrderItem>
            {
                new RaldalinUploadExtractOrderItem { ErpOrderId = "1", Qty = 2, WarehouseId = "W1" },
                new RaldalinUploadExtractOrderItem { ErpOrderId = "1", Qty = 3, WarehouseId = "W2", UsedType = 1 },
                new RaldalinUploadExtractOrderItem { ErpOrderId = "2", Qty = 1, WarehouseId = "W3" },
                new RaldalinUploadExtractOrderItem { ErpOrderId = "3", Qty = 1 },
            };
            var method = typeof(K3.V141.ExtractOrder).GetMethod("GetSalesOrderList", BindingFlags.NonPublic | BindingFlags.Instance);

            var bills = (List<RaldalinExtractOrder>)method.Invoke(new K3.V141.ExtractOrder(), new object[] { null, 7, heads, lines });

            Assert.Equal(2, bills.Count);
            Assert.Equal("30050411", bills[0].OrderTypeCode);
            Assert.Equal("W1", bills[0].UploadExtractOrder.WarehouseId);
            Assert.Equal(new[] { 2, 1 }, bills[0].UploadExtractOrder.OrderDetail.ConvertAll(l => l.UsedType));
            Assert.Equal(5m, bills[0].UploadExtractOrder.OrderItems);
            Assert.Equal("30050412", bills[1].OrderTypeCode);
            Assert.Equal(1, bills[1].UploadExtractOrder.OrderDetail[0].UsedType);
        }
    }
}
