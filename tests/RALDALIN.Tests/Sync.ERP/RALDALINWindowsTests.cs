using System;
using System.IO;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using Xunit;
using PELLATRO = RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The RALDALINWindows adapters stage the ERP's bills in the shop's local SQLite store and hand
    /// on only the bills that were never synced or whose synced row is marked IsSync = -1.
    /// </summary>
    public class RALDALINWindowsTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "h17-etl-" + Guid.NewGuid().ToString("N") + ".db");

        [Fact]
        public void SaleExtractSendsNewAndResyncBillsFromTheSQLiteStage()
        {
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(_file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            db.ExecSQL(@"create table RaldalinExtractOrderOriginal (ErpOrderId text, ErpOrderNo text, OrderTypeCode int, OrderType text, BillUpdateTime text, RedWord text, WarehouseId text);
                create table RaldalinExtractOrderItemsOriginal (ErpOrderId text, ErpOrderNo text, ErpProductId text, Qty numeric, UsedType int);
                create table RALDALINExtractOrder (ID integer primary key, ErpOrderId text, ErpOrderNo text, OrderType text, BillUpdateTime text, IsSync int);
                create table RaldalinExtractOrderShareLog (CREATETIME text);
                create table RaldalinExtractOrderItemShareLog (CREATETIME text);
                create table QCTEXTRACTSTOCKShareLog (CREATETIME text);");
            foreach (var no in new[] { "NEW", "SAME", "REDO" })
            {
                db.ExecSQL($"insert into RaldalinExtractOrderOriginal values ('{no}', 'B-{no}', 1, '销售', '2026-01-05 10:00:00', 'F', '7')");
                db.ExecSQL($"insert into RaldalinExtractOrderItemsOriginal values ('{no}', 'B-{no}', 'P1', 3, 1), ('{no}', 'B-{no}', 'P2', 5, 1)");
            }
            db.ExecSQL("insert into RALDALINExtractOrder (ErpOrderId, ErpOrderNo, OrderType, BillUpdateTime, IsSync) values ('SAME', 'B-SAME', '销售', '2026-01-05 10:00:00', 1), ('REDO', 'B-REDO', '销售', '2026-01-05 10:00:00', -1)");
            const int shopId = 9171;
            // The slot's state file sits in the shop's settings folder, which a configured shop has.
            Directory.CreateDirectory(Path.GetDirectoryName(RALDALIN.Client.Infrastructure.WebConfigHelper.GetWebConfigPath(shopId.ToString())));
            // This time slot's ERP pull is already done, so the job reads only what is staged.
            ETLSyncTimesHelper.setInfo(shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

            var page = new PELLATRO.ExtractOrder().GetSalesWarehousingReceiptList(db, new ExtractQueryPageParam { shopId = shopId, pageIndex = 1, pageSize = 50 });

            Assert.Equal(new[] { "B-NEW", "B-REDO" }, page.data.Select(o => o.ErpOrderNo).OrderBy(n => n).ToArray());
            Assert.All(page.data, o => Assert.Equal(8m, o.UploadExtractOrder.OrderItems));
        }

        public void Dispose()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { File.Delete(_file); } catch (IOException) { }
        }
    }
}
