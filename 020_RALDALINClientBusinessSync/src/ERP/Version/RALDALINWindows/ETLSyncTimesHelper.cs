/*
 * Tracks, for each shop and extraction type, whether the ETL extraction for the current time slot
 * of the day has already run. It keeps a JSON list of slot records in a '<type>.qctconfig' file
 * beside the shop's Web.config. getTimeKey names the slot, getSyncExtractState reads the file
 * through getInfo and decides whether a run may start, and setInfo rewrites the file with the
 * slot's latest status and drops old records. One static lock keeps reads and writes in this
 * process from interleaving. C# locks are re-entrant, so getInfo can take the lock again while its
 * caller already holds it.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows
{
    /// <summary>
    /// 定时抽取etl标头类
    /// </summary>
    public class ETLSyncTimesHelper
    {
        /// <summary>
        /// Shared by every read and write path, so a check and a rewrite of the same file cannot
        /// interleave across threads of this process.
        /// </summary>
        private static object obj = new object();
        /// <summary>
        /// Returns false only when the current slot's record has isFinshed equal to 1. A missing or
        /// empty list, no record for the slot, any other status, or a read failure all return true,
        /// so the extraction may run.
        /// </summary>
        public static bool getSyncExtractState(int shopId, EnumETLSyncTimesType type)
        {
            lock (obj)
            {
                try
                {
                    var list = getInfo(shopId, type);
                    if (list == null || list.Count == 0)
                    {
                        return true;
                    }
                    string timeKey = getTimeKey();
                    var item = list.Find(x => x.TimeKey == timeKey);
                    if (item == null)
                    {
                        return true;
                    }
                    if (item.isFinshed == 1)
                    {
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    writelog("读取", ex);
                    return true;
                }
            }
        }
        public static void setInfo(int shopId, EnumETLSyncTimesType type, EnumETLSyncTimesStatus status)
        {
            setInfo(shopId, type, status, "");
        }
        /// <summary>
        /// Updates the current slot's record or adds one. Each entry with a matching TimeKey gets
        /// the new status, a finish time and the message; otherwise a new entry stamped with the
        /// current time is appended. Only entries whose dateTime parses to within the last 15 days
        /// are written back, so unparsable dates are dropped as well.
        /// </summary>
        public static void setInfo(int shopId, EnumETLSyncTimesType type, EnumETLSyncTimesStatus status, string message)
        {
            lock (obj)
            {
                try
                {
                    var list = getInfo(shopId, type);
                    if (list == null)
                    {
                        list = new List<SyncETLTimesModel>();
                    }
                    // Unparsable dateTime values become DateTime's default and sort to the end of
                    // the list.
                    list = list.OrderByDescending(x => x.dateTime.ToDateTimeIfNull(new DateTime())).ToList();

                    string timeKey = getTimeKey();
                    bool isHas = false;
                    foreach (var item in list)
                    {
                        if (item.TimeKey == timeKey)
                        {
                            item.isFinshed = (int)status;
                            item.finshTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            item.message = message;
                            isHas = true;
                        }
                    }
                    if (!isHas)
                    {
                        list.Add(new SyncETLTimesModel()
                        {
                            TimeKey = timeKey,
                            dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            finshTime = "",
                            message = message,
                            isFinshed = (int)status
                        });
                    }
                    //删掉大于15天的
                    var newlist = list.FindAll(x => x.dateTime.ToDateTimeIfNull(new DateTime()) > DateTime.Now.AddDays(-15));
                    FileHelper.WriteText(getFilePath(shopId.ToString(), type), newlist.GetJsonByObj(), Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    // File and JSON failures are logged and swallowed, so a start or finished
                    // status never throws from here.
                    writelog("商品信息", ex);
                }
                finally
                {
                    // An error status is raised as a new Exception carrying the message, whether
                    // or not the write succeeded, so a caller reporting an error gets an exception
                    // back.
                    if (status == EnumETLSyncTimesStatus.error)
                    {
                        throw new Exception(message);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps 'Web.config' in the shop's config path for '&lt;type&gt;.qctconfig', so type bill
        /// gives 'bill.qctconfig' in the same folder; each call also writes the path to the log.
        /// </summary>
        public static string getFilePath(string shopId, EnumETLSyncTimesType type)
        {
            string fileName = type.ToString() + ".qctconfig";
            string filePath = WebConfigHelper.GetWebConfigPath(shopId).Replace("Web.config", fileName);
            writelog(filePath);
            return filePath;
        }

        /// <summary>
        /// Deletes the same file that getFilePath resolves, but without logging it, which removes
        /// every slot record for this shop and type.
        /// </summary>
        public static void removeExtractRedoLogFile(string shopid, EnumETLSyncTimesType type)
        {
            string fileName = type.ToString() + ".qctconfig";
            string configPath = WebConfigHelper.GetWebConfigPath(shopid).Replace("Web.config", fileName);
            if (File.Exists(configPath))
            {
                File.Delete(configPath);
            }
        }

        #region 私有方法
        /// <summary>
        /// Writes every message at Fatal level under one fixed caption, and adds a trace of the
        /// exception when one is given.
        /// </summary>
        private static void writelog(string msg, Exception ex = null)
        {
            var logger = LogHelper.GetLogger();
            logger.Caption = "Winform服务之同步次数错误";
            logger.Content.AppendNewLine(msg);
            if (ex != null)
            {
                logger.WriteTraceLog(ex);
            }
            logger.WriteLog(LogType.Fatal);
        }
        /// <summary>
        /// Returns null for empty or whitespace file text and otherwise the deserialised list;
        /// parse errors are not caught here but by the public callers.
        /// </summary>
        public static List<SyncETLTimesModel> getInfo(int shopId, EnumETLSyncTimesType type)
        {
            lock (obj)
            {
                string json = FileHelper.GetString(getFilePath(shopId.ToString(), type), true);
                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }
                return json.ParseFormJson<List<SyncETLTimesModel>>();
            }
        }
        /// <summary>
        /// Splits the local day into seven slots: T1 00:00–04:59:59, T2 05:00–08:59:59, T3
        /// 09:00–11:59:59, T4 12:00–14:59:59, T5 15:00–16:59:59, T6 17:00–20:59:59, and T7 for any
        /// other moment. For example, 10:30 gives today's date as yyyyMMdd followed by '-T3'. Each
        /// bound is built by formatting today's date with a fixed time and parsing it back.
        /// </summary>
        public static string getTimeKey()
        {
            DateTime startDateTime;
            DateTime endDateTime;
            DateTime now = DateTime.Now;
            startDateTime = (now.ToString("yyyy-MM-dd 00:00:00")).ToDateTimeIfNull(new DateTime());
            endDateTime = (now.ToString("yyyy-MM-dd 04:59:59")).ToDateTimeIfNull(new DateTime());
            if (now >= startDateTime && now <= endDateTime)
            {
                return now.ToString("yyyyMMdd") + "-T1";
            }

            startDateTime = (now.ToString("yyyy-MM-dd 05:00:00")).ToDateTimeIfNull(new DateTime());
            endDateTime = (now.ToString("yyyy-MM-dd 08:59:59")).ToDateTimeIfNull(new DateTime());
            if (now >= startDateTime && now <= endDateTime)
            {
                return now.ToString("yyyyMMdd") + "-T2";
            }

            startDateTime = (now.ToString("yyyy-MM-dd 09:00:00")).ToDateTimeIfNull(new DateTime());
            endDateTime = (now.ToString("yyyy-MM-dd 11:59:59")).ToDateTimeIfNull(new DateTime());
            if (now >= startDateTime && now <= endDateTime)
            {
                return now.ToString("yyyyMMdd") + "-T3";
            }

            startDateTime = (now.ToString("yyyy-MM-dd 12:00:00")).ToDateTimeIfNull(new DateTime());
            endDateTime = (now.ToString("yyyy-MM-dd 14:59:59")).ToDateTimeIfNull(new DateTime());
            if (now >= startDateTime && now <= endDateTime)
            {
                return now.ToString("yyyyMMdd") + "-T4";
            }

            startDateTime = (now.ToString("yyyy-MM-dd 15:00:00")).ToDateTimeIfNull(new DateTime());
            endDateTime = (now.ToString("yyyy-MM-dd 16:59:59")).ToDateTimeIfNull(new DateTime());
            if (now >= startDateTime && now <= endDateTime)
            {
                return now.ToString("yyyyMMdd") + "-T5";
            }

            startDateTime = (now.ToString("yyyy-MM-dd 17:00:00")).ToDateTimeIfNull(new DateTime());
            endDateTime = (now.ToString("yyyy-MM-dd 20:59:59")).ToDateTimeIfNull(new DateTime());
            if (now >= startDateTime && now <= endDateTime)
            {
                return now.ToString("yyyyMMdd") + "-T6";
            }

            return now.ToString("yyyyMMdd") + "-T7";
        }

        #endregion

    }

    /// <summary>
    /// etl 抽取记录表
    /// </summary>
    public class SyncETLTimesModel
    {
        /// <summary>
        /// TimeKey holds a getTimeKey value. dateTime is when the record was created and drives the
        /// 15-day pruning, while finshTime is the last status update. isFinshed holds the integer
        /// value of the last status set.
        /// </summary>
        public string TimeKey { get; set; }
        public string dateTime { get; set; }
        public string finshTime { get; set; }
        public int isFinshed { get; set; }
        public string message { get; set; } = "";
    }
}
