/*
 * Records a per-shop, per-query-type flag on disk as the presence of an empty marker file next to
 * the shop's Web.config. setQueryStatus creates or deletes that file depending on page progress.
 * getQueryStatus reports unFinished for as long as the file exists.
 */
using System;
using System.IO;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETLSelfDefined
{
    /// <summary>
    /// 记录pc端查询的状态，状态信息保持在磁盘，这样做是为了防止服务短期内重启之后数据丢失的情况
    /// </summary>
    public class QueryStatusHelper
    {
        /// <summary>
        /// 使用临时文件标记查询的状态，查询完成就删除对应文件
        /// </summary>
        public static void setQueryStatus(int maxPageCount, int curPageCount, EnumQueryType queryType, string shopId)
        {
            var path = getFilePath(queryType, shopId);
            // With maxPageCount 5, a curPageCount of 3 deletes the marker, while 5 or more creates
            // it. Create overwrites any existing file, and Close releases the handle at once so
            // the file can be deleted later.
            if (curPageCount < maxPageCount)
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            else
                File.Create(path).Close();
        }

        /// <summary>
        /// 得到单据的查询状态
        /// </summary>
        /// <param name="queryType"></param>
        /// <returns></returns>
        public static EnumQueryStatus getQueryStatus( EnumQueryType queryType, string shopId)
        {
            // Only the file's existence is checked, never its contents.
            return File.Exists(getFilePath(queryType, shopId)) ? EnumQueryStatus.unFinished : EnumQueryStatus.finished;
        }

        /// <summary>
        /// 得到状态文件路径
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static string getFilePath(EnumQueryType type, string shopId)
        {
            var fileName = type.ToString() + ".q";
            // The file name is the enum member's name plus .q, placed where Web.config sits in the
            // shop's config path. Replace is case-sensitive and swaps every occurrence of
            // Web.config in the path.
            return WebConfigHelper.GetWebConfigPath(shopId).Replace("Web.config", fileName);
        }
    }
}
