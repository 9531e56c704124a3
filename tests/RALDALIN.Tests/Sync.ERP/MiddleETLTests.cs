using System;
using System.IO;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Tests.Infrastructure.DataBase;
using Xunit;
using LaLaGou = RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LaLaGou;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The MiddleETL adapters page the ERP's middle-table procedures bill type by bill type and keep
    /// only bills whose type code the version maps and that have detail lines.
    /// </summary>
    public class MiddleETLTests
    {
        [Fact]
        public void OrderExtractKeepsMappedBillsWithLinesAcrossBillTypes()
        {
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(Settings.MyHost, Settings.MyUser, Settings.MyPassword, Settings.MyDb, FactoryDBType.MySql), "", FactoryDBType.MySql);
            // The index procedure returns one page of a bill type plus its total count. The detail
            // procedure finds lines by searching orderNos for each id wrapped in single quotes, so
            // the adapter must pass the ids quoted that way.
            db.ExecSQL(@"drop table if exists h17_etl_orders; drop table if exists h17_etl_lines;
                create table h17_etl_orders (ErpOrderId varchar(20), ErpOrderNo varchar(20), OrderTypeCode varchar(10), RedWord varchar(1), kind varchar(20));
                create table h17_etl_lines (ErpOrderId varchar(20), ErpOrderNo varchar(20), ErpProductId varchar(20), Qty decimal(18,2));
                insert into h17_etl_orders values ('PO1','PO1','34','F','采购单'), ('SO1','SO1','11','F','销售单'), ('SO2','SO2','99','F','销售单'), ('SO3','SO3','45','F','销售单');
                insert into h17_etl_lines values ('PO1','PO1','P1',2), ('SO1','SO1','P1',1), ('SO1','SO1','P2',4), ('SO2','SO2','P1',1);
                create or replace procedure RALDALIN_Extract_OrderIndexList(in shopId int, in bsType varchar(20), in sTime varchar(30), in eTime varchar(30), in pageIndex int, in pageSize int)
                begin
                  declare skipRows int default (pageIndex - 1) * pageSize;
                  select ErpOrderId, ErpOrderNo, OrderTypeCode, RedWord from h17_etl_orders where kind = bsType order by ErpOrderId limit skipRows, pageSize;
                  select count(*) from h17_etl_orders where kind = bsType;
                end;
                create or replace procedure RALDALIN_Extract_OrderDetailList(in bsType varchar(20), in orderNos varchar(1000))
                begin
                  select * from h17_etl_lines where locate(concat('''', ErpOrderId, ''''), orderNos) > 0;
                end;");
            // An empty appSettings file is written so that the shop's settings path exists when
            // the adapter reads it.
            const int shopId = 9172;
            var config = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n  </appSettings>\n</configuration>\n");

            // Each bill type is paged on its own, so a page size of 1 still gives one bill per
            // type: PO1 from purchases and SO1 from sales, in the order the types are queried.
            var page = new LaLaGou.ExtractOrder().GetSalesWarehousingReceiptList(db, new ExtractQueryPageParam { shopId = shopId, pageIndex = 1, pageSize = 1 });

            Assert.Equal(new[] { "PO1", "SO1" }, page.data.Select(o => o.ErpOrderNo).ToArray());
            // Type code 34 is expected to map to the purchase order type.
            Assert.Equal(((int)EnumUpOrderType.purchase).ToString(), page.data[0].UploadExtractOrder.OrderTypeCode);
            // SO1 has two lines, P1 and P2.
            Assert.Equal(2, page.data[1].UploadExtractOrder.OrderDetail.Count);
        }
    }
}
