/*
 * Carries what ExcelHelper writes: target sheet name, file path, one header row and the data rows
 * as string cells.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Infrastructure.Excel
{
    /// <summary>
    /// 导出excel数据
    /// </summary>
    public class ExcelData
    {
        public string sheetName { get; set; }
        public string filePath { get; set; }
        public List<string> RowHead { get; set; }
        public List<List<string>> RowData { get; set; }
    }
}
