using System.Collections.Generic;
using System.Reflection;
using RALDALIN.Client.Model;
using Xunit;
using SUDA = RALDALIN.Client.Business.Sync.ERP.Version.SUDA;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// SUDA's delivery-order extraction (KCBDD) reads each bill's real type from its own type
    /// code and maps it to the upload type; bills without lines are dropped, and lines of a red
    /// (reversing) bill swap used type 1 and 2.
    /// </summary>
    public class SUDATests
    {
        [Fact]
        public void DeliveryBillsTakeTheirOwnTypeAndRedLinesSwap()
        {
            // Head 1 is a red bill with its own delivery type code. Head 2 is a sales head whose
            // line does not match its order number.
            var heads = new List<RaldalinUploadExtractOrder>
            {
                new RaldalinUploadExtractOrder { ErpOrderId = "1", ErpOrderNo = "N1", OrderTypeCode = "QTCKD", RedWord = "T" },
                new RaldalinUploadExtractOrder { ErpOrderId = "2", ErpOrderNo = "N2", OrderTypeCode = "XSKD" },
            };
            // The red bill's lines arrive as used type 1 and then 2, with one negative quantity,
            // so the swap and the quantity total can both be checked.
            var lines = new List<RaldalinUploadExtractOrderItem>
            {
                new RaldalinUploadExtractOrderItem { ErpOrderId = "1", ErpOrderNo = "N1", RedWord = "T", UsedType = 1, Qty = -2 },
                new RaldalinUploadExtractOrderItem { ErpOrderId = "1", ErpOrderNo = "N1", RedWord = "T", UsedType = 2, Qty = 1 },
                new RaldalinUploadExtractOrderItem { ErpOrderId = "2", ErpOrderNo = "X", UsedType = 1 },
            };
            // GetSalesOrderList is private, so it is reached through reflection. After a rename or
            // a signature change GetMethod returns null, and Invoke then throws
            // NullReferenceException instead of failing an assertion.
            var method = typeof(SUDA.Base.ExtractOrder).GetMethod("GetSalesOrderList", BindingFlags.NonPublic | BindingFlags.Instance);

            // The first argument is null, so this path must not dereference it. Heads and lines
            // are passed in already loaded.
            var bills = (List<RaldalinExtractOrder>)method.Invoke(new SUDA.Base.ExtractOrder(),
                new object[] { null, 7, SUDA.SDOrderIndexHelper.SDBusinessType.KCBDD, heads, lines });

            // Head 2 is dropped. Its only line carries ErpOrderId "2" but ErpOrderNo "X", so a
            // line has to match both id and number to belong to a bill.
            var bill = Assert.Single(bills);
            // The type code comes from the head's own code QTCKD, not from the KCBDD business type
            // the extraction was asked for.
            Assert.Equal("30050567", bill.OrderTypeCode);
            // Used types 1 and 2 come back as 2 and 1, so a red bill swaps them and lines keep
            // their input order.
            Assert.Equal(new[] { 2, 1 }, bill.UploadExtractOrder.OrderDetail.ConvertAll(l => l.UsedType));
            // The expected 3 is the sum of the quantities without their sign, |-2| + |1| = 3. A
            // plain sum of the red bill's quantities would give -1.
            Assert.Equal(3m, bill.UploadExtractOrder.OrderItems);
        }

        /// <summary>A delivery bill of the unmapped delivery type keeps that ERP type's own name.</summary>
        [Fact]
        public void UnmappedDeliveryBillTakesItsOwnTypeName()
        {
            var heads = new List<RaldalinUploadExtractOrder> { new RaldalinUploadExtractOrder { ErpOrderId = "3", ErpOrderNo = "N3", OrderTypeCode = "KCBDD" } };
            var lines = new List<RaldalinUploadExtractOrderItem> { new RaldalinUploadExtractOrderItem { ErpOrderId = "3", ErpOrderNo = "N3", UsedType = 1, Qty = 1 } };
            var method = typeof(SUDA.Base.ExtractOrder).GetMethod("GetSalesOrderList", BindingFlags.NonPublic | BindingFlags.Instance);

            var bills = (List<RaldalinExtractOrder>)method.Invoke(new SUDA.Base.ExtractOrder(),
                new object[] { null, 7, SUDA.SDOrderIndexHelper.SDBusinessType.KCBDD, heads, lines });

            // The head's own code equals the requested KCBDD type. With no mapping for it, the
            // upload type code is the literal the extraction assigns.
            Assert.Equal("81", Assert.Single(bills).UploadExtractOrder.OrderTypeCode);
            // The type name is that ERP type's own name, compared as an exact string.
            Assert.Equal("配送出库订单", bills[0].UploadExtractOrder.OrderType);
        }

        /// <summary>An order that the index procedure returns as two header rows becomes one bill.</summary>
        [Fact]
        public void OrderOfTwoHeaderRowsBecomesOneBill()
        {
            // Both rows carry the same ErpOrderId and ErpOrderNo, the shape the index procedure
            // can return for one order.
            var heads = new List<RaldalinUploadExtractOrder>
            {
                new RaldalinUploadExtractOrder { ErpOrderId = "4", ErpOrderNo = "N4", OrderTypeCode = "XSKD" },
                new RaldalinUploadExtractOrder { ErpOrderId = "4", ErpOrderNo = "N4", OrderTypeCode = "XSKD" },
            };
            var lines = new List<RaldalinUploadExtractOrderItem> { new RaldalinUploadExtractOrderItem { ErpOrderId = "4", ErpOrderNo = "N4", UsedType = 1, Qty = 1 } };
            var method = typeof(SUDA.Base.ExtractOrder).GetMethod("GetSalesOrderList", BindingFlags.NonPublic | BindingFlags.Instance);

            var bills = (List<RaldalinExtractOrder>)method.Invoke(new SUDA.Base.ExtractOrder(),
                new object[] { null, 7, SUDA.SDOrderIndexHelper.SDBusinessType.XSKD, heads, lines });

            // Only the count is asserted. Two header rows with the same id and number must not
            // turn into two bills.
            Assert.Single(bills);
        }
    }
}
