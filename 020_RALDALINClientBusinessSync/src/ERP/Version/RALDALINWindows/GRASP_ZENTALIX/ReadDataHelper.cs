/*
 * Finds exported spreadsheets under the shop's configured erpFilePath folder and turns them into
 * typed row lists. Each public reader calls getTargetFiles with a file-name prefix, throws when
 * nothing matches, and reads rows through NPOIExcelHelper.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX
{
    internal class ReadDataHelper
    {
        public static List<StockInfoItem> GetStockInfoList(string shopId)
        {
            var fileList = getTargetFiles(shopId, "库存状况");
            if (fileList.Count <= 0)
            {
                throw new Exception("未检测到导入数据");
            }
            var list = new List<StockInfoItem>();
            foreach (var file in fileList)
            {
                // Also captures the cell at row index 2, column index 1 into titles; its first
                // value becomes the warehouse name for every row of that file.
                var sheetRowLocations = new List<NPOIExcelHelper.CellLocation>() { new NPOIExcelHelper.CellLocation() { rowIndex = 2, columnIndex = 1 } };
                List<string> titles = new List<string>();
                var items = NPOIExcelHelper.ReadToDataSet(file.FullName, 8, 0, 1, 0, out titles, sheetRowLocations).Tables[0].ToEntitiyList<StockInfoItem>(true);
                var warehouseName = titles.FirstOrDefault() ?? "";


                // A file whose warehouse name is already in the list is skipped, so of several
                // files for one warehouse only the first one enumerated is kept.
                if (list.Count(n => n.warehouseName == warehouseName) <= 0)
                {
                    items?.ForEach(ite =>
                    {
                        ite.warehouseName = warehouseName;
                    });
                    list.AddRange(items);
                }
            }
            return list;
        }

        public static List<BillReportDetailItem> GetOrderList(string shopId)
        {
            var fileList = getTargetFiles(shopId, "库存明细账本");
            if (fileList.Count <= 0)
            {
                throw new Exception("未检测到导入数据");
            }
            var list = new List<BillReportDetailItem>();
            foreach (var file in fileList)
            {
                // Rows from every matching file are appended with no de-duplication.
                var items = NPOIExcelHelper.ReadToDataSet(file.FullName, 14, 0, 1, 0).Tables[0].ToEntitiyList<BillReportDetailItem>(true);
                list.AddRange(items);
            }

            return list;
        }






        //-----------------基础数据搜索

        /// <summary>
        /// 获取ERP用户信息
        /// </summary>
        /// <returns></returns>
        public static List<ErpUserInfo> GetErpUsers(string shopId)
        {
            var fileList = getTargetFiles(shopId, "单位信息列表");
            if (fileList.Count <= 0)
            {
                throw new Exception("未检测到导入数据");
            }
            // Only the first matching file is read.
            return NPOIExcelHelper.ReadToDataSet(fileList.First().FullName, 6, 0, 1, 0).Tables[0].ToEntitiyList<ErpUserInfo>(true);
        }






        /// <summary>
        /// Searches the folder and all its subfolders for .xlsx files whose names start with
        /// targetName; result order follows the file system enumeration.
        /// </summary>
        private static List<FileInfo> getTargetFiles(string shopId, string targetName)
        {
            var dirPath = WebConfigHelper.GetappSettings(shopId, "erpFilePath");
            DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
            var fileList = dirInfo.GetFiles(targetName + "*.xlsx", SearchOption.AllDirectories).ToList();
            return fileList;
        }



    }
}
