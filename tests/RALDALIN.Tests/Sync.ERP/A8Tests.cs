using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.APIParam;
using Xunit;
using A8 = RALDALIN.Client.Business.Sync.ERP.Version.A8;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// A WMS callback line names its unit and unit rate; the A8 WMS adapter finds the ERP unit row
    /// of the product by name and rate, then by rate alone, then by name alone.
    /// </summary>
    public class A8Tests
    {
        private static DataTable Units()
        {
            var t = new DataTable();
            t.Columns.Add("ptypeid");
            t.Columns.Add("UnitName");
            t.Columns.Add("UnitRate", typeof(decimal));
            t.Rows.Add("P1", "个", 1m);
            t.Rows.Add("P1", "箱", 12m);
            t.Rows.Add("P1", "盒", 6m);
            return t;
        }

        private static List<ParamCallBackDetail> Line(string unit, string rate)
        {
            return new List<ParamCallBackDetail> { new ParamCallBackDetail { skuName = "S1", assUnit = unit, unitRate = rate } };
        }

        [Theory]
        [InlineData("箱", "12", "箱")]
        [InlineData("件", "6", "盒")]
        [InlineData("个", "24", "个")]
        public void CallbackLineFindsItsErpUnit(string unit, string rate, string expected)
        {
            DataRow row = new A8.V993.WMS().GetUnit("P1", Units(), Line(unit, rate));
            Assert.Equal(expected, row["UnitName"]);
        }

        [Theory]
        [InlineData("P2", "个", "1")]
        [InlineData("P1", "件", "24")]
        public void LineWithoutAnErpUnitIsRefused(string ptypeid, string unit, string rate)
        {
            var ex = Assert.Throws<WMSException>(() => new A8.V993.WMS().GetUnit(ptypeid, Units(), Line(unit, rate)));
            Assert.Equal(-2, ex.ErrorCode);
        }
    }
}
