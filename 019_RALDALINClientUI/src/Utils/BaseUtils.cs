/*
 * Declares a generic delegate that takes a file path and a typed list and returns ExcelData.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.UI.Utils
{
    public delegate ExcelData BuildErrorExcelDelegate<T>(string filePath, List<T> list);
}
