using System;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using RALDALIN.Client.Infrastructure.Excel;
using Xunit;

namespace RALDALIN.Tests.Infrastructure
{
    /// <summary>
    /// The ERPs' stock and ledger exports (.xls or .xlsx) are read into tables by NPOIExcelHelper.
    /// </summary>
    public class ExcelTests
    {
        private static string[] Codes(DataTable table)
        {
            // DataTable column lookup falls back to a case-insensitive match, so "CODE" finds the
            // "code" header.
            return table.Rows.Cast<DataRow>().Select(r => (string)r["CODE"]).ToArray();
        }

        [Fact]
        public void ReadToDataSet_ReadsAnXlsFile()
        {
            // HSSFWorkbook writes the binary .xls format.
            IWorkbook workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            sheet.CreateRow(0).CreateCell(0).SetCellValue("code");
            sheet.CreateRow(1).CreateCell(0).SetCellValue("A");
            // A unique temp name keeps runs from colliding on the same file.
            string file = Path.Combine(Path.GetTempPath(), "excel-" + Guid.NewGuid().ToString("N") + ".xls");
            using (var fs = new FileStream(file, FileMode.Create))
            {
                workbook.Write(fs);
            }

            DataSet data = NPOIExcelHelper.ReadToDataSet(file);

            // The file is deleted before asserting, so a failing assertion does not leave it
            // behind.
            File.Delete(file);
            Assert.Equal(new[] { "A" }, Codes(data.Tables[0]));
        }

        [Fact]
        public void ReadToDataTable_ReadsEveryRowBelowAHeaderThatIsNotOnTheFirstRow()
        {
            // The sheet's first row is its header row, 1: row 0 is not in the file.
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            sheet.CreateRow(1).CreateCell(0).SetCellValue("code");
            sheet.CreateRow(2).CreateCell(0).SetCellValue("A");
            sheet.CreateRow(3).CreateCell(0).SetCellValue("B");

            // Header row index 1 is passed explicitly, so rows 2 and 3 become the data rows.
            DataTable table = NPOIExcelHelper.ReadToDataTable(workbook, 0, 1, 0, 0, 0);

            Assert.Equal(new[] { "A", "B" }, Codes(table));
        }
    }
}
