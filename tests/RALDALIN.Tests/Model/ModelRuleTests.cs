/*
 * Exercises model rules through their public surface: JSON parsing of callback detail lines, an
 * enum setting read from extension config, JSON round trips of the category types, and the reading
 * of a four-sheet order workbook by ExcelHelper. The workbook tests build an in-memory HSSF (.xls)
 * book with a header row on each sheet and one data row on a chosen sheet. They then serialise it
 * and read it back through the generic GetExcelData call, whose Item3 and Item4 hold the rows of
 * the third and fourth sheets.
 */
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Excel;
using RALDALIN.Client.Model.LANMENEX;
using Xunit;

namespace RALDALIN.Tests.Model
{
    public class ModelRuleTests
    {
        [Fact]
        public void CallBackDetail_FromJson_NormalisesDiscountAndTaxAndFallsBackOnPrices()
        {
            // The first line sends discount 85, expected back as 0.85, and tax 0.13, expected back
            // as 13. The second line omits discount, tax and all derived price fields, so the
            // parser must supply them.
            var param = "{\"detail\":[{\"discount\":\"85\",\"tax\":\"0.13\",\"price\":\"10\",\"total\":\"20\"},{\"price\":\"10\",\"assPrice\":\"40\",\"total\":\"20\"}]}"
                .ParseFormJson<ParamCallBack>();

            var percent = param.detail[0];
            Assert.Equal(0.85m, percent.discount.ToDecimalIfNull());
            Assert.Equal(13m, percent.tax.ToDecimalIfNull());
            // The first line keeps disPrice null, so copying price into the discounted price does
            // not happen on every line.
            Assert.Null(percent.disPrice);

            var plain = param.detail[1];
            // Defaults are 1 for discount and 0 for tax. Then price 10 fills disPrice and
            // taxedPrice, assPrice 40 fills mDisPrice, and total 20 fills disMoney and taxedMoney.
            Assert.Equal("1", plain.discount);
            Assert.Equal("0", plain.tax);
            Assert.Equal("10", plain.disPrice);
            Assert.Equal("40", plain.mDisPrice);
            Assert.Equal("20", plain.disMoney);
            Assert.Equal("10", plain.taxedPrice);
            Assert.Equal("20", plain.taxedMoney);
        }

        [Fact]
        public void DownLoadOrderType_IsReadByNameFromExtInfo_AndFallsBackOnMissingOrBadValues()
        {
            var cfg = new RaldalinConfig();
            // With no ExtInfo the default is SalesWarehousingReceipt. The value is matched by enum
            // member name, and an unknown name falls back to that same default instead of
            // throwing.
            Assert.Equal(DownLoadOrderTypeEnum.SalesWarehousingReceipt, cfg.DownLoadOrderType);

            cfg.ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = "DownLoadOrderType", KeyValue = "SalesSlip2" } };
            Assert.Equal(DownLoadOrderTypeEnum.SalesSlip2, cfg.DownLoadOrderType);

            cfg.ExtInfo[0].KeyValue = "no such type";
            Assert.Equal(DownLoadOrderTypeEnum.SalesWarehousingReceipt, cfg.DownLoadOrderType);
        }

        [Fact]
        public void CategoryQueryAndInfo_CarryTheirFieldsThroughJson()
        {
            Assert.Equal("001", "{\"parId\":\"001\"}".ParseFormJson<CategoryQueryParam>().parId);

            var json = new CategoryInfo { id = "7", parId = "001", code = "C7", name = "饮料", hasChild = true }.GetJsonByObj();

            // The expected text fixes the property order and the lower-camel names, and it shows
            // that the Chinese name is written as is rather than as escape sequences.
            Assert.Equal("{\"id\":\"7\",\"parId\":\"001\",\"code\":\"C7\",\"name\":\"饮料\",\"hasChild\":true}", json);
        }

        [Fact]
        public void OrderWorkbook_ChildOrderSheetReadsDistrictBeforeStreet_LikeTheOrderSheet()
        {
            var book = new HSSFWorkbook();
            for (int s = 0; s < 4; s++)
                book.CreateSheet("s" + s).CreateRow(0).CreateCell(0).SetCellValue("header");
            var row = book.GetSheetAt(2).CreateRow(1);
            // Row 1 of the third sheet has 49 cells, and only columns 17 and 18 are filled. The
            // district must come from 17 and the street from 18.
            for (int c = 0; c <= 48; c++)
                row.CreateCell(c).SetCellValue(c == 17 ? "西湖区" : c == 18 ? "文新街道" : "");
            var stream = new MemoryStream();
            book.Write(stream);

            // Single shows that the header row at index 0 is not returned as a data row.
            var child = Assert.Single(ExcelHelper.Instance.GetExcelData<ExcelForOrderDto, ExcelForOrderitem, ExcelForOrderchildren, ExcelForChildorderchildren>(new MemoryStream(stream.ToArray())).Item3);
            Assert.Equal("西湖区", child.addDistrict);
            Assert.Equal("文新街道", child.addStreet);
        }

        [Fact]
        public void OrderWorkbook_FourthSheetFillsChildOrderItems()
        {
            var book = new HSSFWorkbook();
            for (int s = 0; s < 4; s++)
            {
                var sheet = book.CreateSheet("s" + s);
                sheet.CreateRow(0).CreateCell(0).SetCellValue("header");
            }
            var item = book.GetSheetAt(3).CreateRow(1);
            // Column index to value: 0 child order id, 1 child item id, 3 sku, 6 owner type, 13
            // product type, 20 quantity, 31 fee total. Every other cell from 0 to 31 is an empty
            // string.
            var values = new Dictionary<int, string> { { 0, "C1" }, { 1, "CI1" }, { 3, "SKU9" }, { 6, "店铺" }, { 13, "赠品" }, { 20, "3" }, { 31, "1.5" } };
            for (int c = 0; c <= 31; c++)
                item.CreateCell(c).SetCellValue(values.TryGetValue(c, out var v) ? v : "");
            var stream = new MemoryStream();
            book.Write(stream);

            var record = ExcelHelper.Instance.GetExcelData<ExcelForOrderDto, ExcelForOrderitem, ExcelForOrderchildren, ExcelForChildorderchildren>(new MemoryStream(stream.ToArray()));

            var child = Assert.Single(record.Item4);
            Assert.Equal("C1", child.childOrderID);
            Assert.Equal("CI1", child.childOrderItemId);
            Assert.Equal("SKU9", child.skuId);
            Assert.Equal("店铺", child.skuOwnerType);
            Assert.Equal("赠品", child.productType);
            Assert.Equal("3", child.qty);
            Assert.Equal("1.5", child.feeTotal);
        }
    }
}
