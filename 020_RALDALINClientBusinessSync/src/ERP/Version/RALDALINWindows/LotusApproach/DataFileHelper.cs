/*
 * Lists the .json files in a per-shop subfolder under the shop's configured ERP file path, oldest
 * creation time first. getSaleBill and getStock pass their own subfolder name, "order" or "stock",
 * to getFiles and turn the array into a list.
 */
using System.Linq;
using System.IO;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.LotusApproach
{
    public class DataFileHelper
    {
        public static FileInfo[] getFiles(int shopId, string path)
        {
            // The base folder comes from the shop's "erpFilePath" setting, and the subfolder is
            // joined with a backslash; DirectoryInfo.GetFiles throws if that folder is missing.
            DirectoryInfo dicInfo = new DirectoryInfo(WebConfigHelper.GetappSettings(shopId.ToString(), "erpFilePath") + "\\" + path);
            // The extension is lowercased, so ".JSON" also matches; the anonymous CreationTime
            // field holds the file name, but the sort uses the file's real CreationTime,
            // ascending.
            var orderByDescFiles = dicInfo.GetFiles().Where(x => x.Extension.ToLower() == ".json")
                .Select(f => new
                {
                    f = f,
                    CreationTime = f.Name
                }).OrderBy(m => m.f.CreationTime)
                .Select(m => m.f)
                .ToArray();
            return orderByDescFiles;
        }

        /// <summary>
        /// 销售单
        /// </summary>
        public static List<FileInfo> getSaleBill(int shopId)
        {
            FileInfo[] files = getFiles(shopId, "order");
            if (files == null)
            {
                return new List<FileInfo>();
            }
            return files.ToList();
        }

        /// <summary>
        /// 库存
        /// </summary>
        public static List<FileInfo> getStock(int shopId)
        {
            FileInfo[] files = getFiles(shopId, "stock");
            if (files == null)
            {
                return new List<FileInfo>();
            }
            return files.ToList();
        }
    }
}
