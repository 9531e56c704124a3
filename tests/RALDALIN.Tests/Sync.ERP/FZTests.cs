using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Tests.Infrastructure.DataBase;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The FZ upload handlers turn the ERP's bill codes into the upload types the shop sees, and
    /// pass a code they don't know through unchanged.
    /// </summary>
    public class FZTests
    {
        [Theory]
        [InlineData("7", EnumUpOrderType.Order)]
        [InlineData("45", EnumUpOrderType.TransferContainerAndNoMove)]
        [InlineData("9", EnumUpOrderType.OtherPostBill)]
        public void KnownErpBillCodeMapsToItsUploadTypeAndBack(string erpCode, EnumUpOrderType upType)
        {
            Assert.Equal(((int)upType).ToString(), OrderFZHelper.UpOrderCode(erpCode));
            Assert.Equal(erpCode, OrderFZHelper.GetErpVchType(upType));
        }

        [Fact]
        public void UnknownErpBillCodeIsKept()
        {
            Assert.Equal("999", OrderFZHelper.UpOrderCode("999"));
            Assert.Equal("999", OrderFZHelper.UpOrderName("999"));
            Assert.Equal("", OrderFZHelper.GetErpVchType(EnumUpOrderType.CGDD));
        }

        /// <summary>
        /// FZNET10's income statement, on MariaDB, for a period whose account procedure returns no
        /// rows gives the two roots with nothing under them.
        /// </summary>
        [Fact]
        public void IncomeStatementOfAPeriodWithoutAccountRowsIsEmpty()
        {
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(Settings.MyHost, Settings.MyUser, Settings.MyPassword, Settings.MyDb, FactoryDBType.MySql), "", FactoryDBType.MySql);
            db.ExecSQL(@"drop procedure if exists FZGetAtypeInfo;
                create procedure FZGetAtypeInfo(cMode varchar(10), szParId varchar(10), szPeriod varchar(10), StartDate varchar(20), EndDate varchar(20), BranchId varchar(10), OperatorId varchar(10), DisplayLayer int)
                select '' as atypeid, '' as fullname, 0 as leveal, 0 as total, 0 as yue from dual where 1=0;");

            var tree = new RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10.Report().GetIncomeStatement(db, new RaldalinConfig(), new ReportGetIncomeStatement { startTime = "2024-01-01", endTime = "2024-01-31" });

            Assert.Equal(new[] { "00003:0:0", "00004:0:0" }, tree.Select(t => t.atypeId + ":" + t.total.ToString("0") + ":" + (t.children?.Count ?? 0)).ToArray());
        }
    }
}
