/*
 * Keeps per-shop compensation (redo) state in files under App_Data folders derived from the
 * application base directory. A redo request is a .qctredo file holding a parameter string.
 * CreateRedoFile adds it, GetNeedRedoShopIds reads pending requests, WriteRedoStatusFile appends
 * progress to a .qctredoStatus log, and DeleteRedoFile removes the request, which
 * ReadRedoStatusFile then reports as finished. Full order redo progress is a JSON FullRedoStatus
 * per shop with a capped history, and a shared counter file limits how many full redo tasks are
 * queued. Per-shop extract settings are stored AES-encrypted, and static lock objects serialise
 * each file family within the process.
 */
using RALDALIN.Client.Model;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.BelvaLix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using System.Text;
namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    /// <summary>
    /// 补偿管理帮助类
    /// </summary>
    public class ExtractRedoHelper
    {

        /// <summary>
        /// Returns the trimmed text of each pending .qctredo request and skips empty files. An
        /// empty shopId matches every shop through the * wildcard, any other value matches only
        /// &lt;shopId&gt;.qctredo, and a missing folder yields an empty list.
        /// </summary>
        public static List<string> GetNeedRedoShopIds(string shopId = "")
        {
            var uploadDir = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "UserRedo");
            var list = new List<string>();
            if (FileHelper.ExistDirectory(uploadDir))
            {
                var fName = "*";
                if (shopId != "")
                {
                    fName = shopId;
                }
                var files = Directory.GetFiles(uploadDir, fName + ".qctredo");
                foreach (var f in files)
                {
                    var info = File.ReadAllText(f).Trim();
                    if (!string.IsNullOrEmpty(info))
                    {
                        list.Add(info);
                    }
                }
            }
            return list;
        }
        static readonly object _sync = new object();
        /// <summary>
        /// 删除补偿文件
        /// </summary>
        /// <returns></returns>
        public static bool DeleteRedoFile(int shopid)
        {
            lock (_syncRedo)
            {
                var raldalinFile = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "UserRedo", string.Format("{0}.qctredo", shopid));
                File.Delete(raldalinFile);
                return true;
            }
        }


        static readonly object _syncRedo = new object();
        /// <summary>
        /// 创建补偿文件
        /// </summary>
        /// <param name="shopid">店铺</param>
        /// <param name="paramString">补偿内容</param>
        /// <returns></returns>
        public static bool CreateRedoFile(int shopid, string paramString)
        {
            lock (_syncRedo)
            {
                var basedir = AppDomain.CurrentDomain.BaseDirectory;
                var raldalinFile = Path.Combine(Directory.GetParent(basedir).FullName, "App_Data", "UserRedo", string.Format("{0}.qctredo", shopid));
                var raldalinStatusFile = Path.Combine(Directory.GetParent(basedir).FullName, "App_Data", "UserRedo", string.Format("{0}.qctredoStatus", shopid));
                // An existing request blocks a new one, so a shop has at most one pending redo and
                // its parameters are not overwritten.
                if (File.Exists(raldalinFile))
                {
                    return false;
                }
                var redoFile = new FileInfo(raldalinFile);
                if (!redoFile.Directory.Exists)
                {
                    redoFile.Directory.Create();
                }
                File.WriteAllText(raldalinFile, paramString);
                // Blanking an existing status log keeps the new request from showing progress
                // lines left by the previous run.
                if (File.Exists(raldalinStatusFile))
                {
                    File.WriteAllText(raldalinStatusFile, "");
                }
                return true;
            }
        }
        /// <summary>
        /// Appends one CRLF-terminated line of the form '&lt;yyyy-MM-dd HH:mm:ss&gt; [shopId]
        /// message', and isFirst truncates the log first so a new run starts clean. Example: shopId
        /// 7 with message 'done' adds '&lt;time&gt; [7]   done'.
        /// </summary>
        public static void WriteRedoStatusFile(int shopId, string message, bool isFirst = false)
        {
            lock (_syncRedoStatus)
            {
                var raldalinFile = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "UserRedo", string.Format("{0}.qctredoStatus", shopId));
                var redoFile = new FileInfo(raldalinFile);
                if (!redoFile.Directory.Exists)
                {
                    redoFile.Directory.Create();
                }
                if (isFirst)
                {
                    File.WriteAllText(raldalinFile, "");
                }
                message = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}]   {2}\r\n", DateTime.Now, shopId, message);
                File.AppendAllText(raldalinFile, message);
            }
        }


        /// <summary>
        /// Shared by WriteRedoStatusFile and ReadRedoStatusFile so that reading and appending the
        /// status log do not overlap within this process.
        /// </summary>
        static readonly object _syncRedoStatus = new object();
        /// <summary>
        /// There are three outcomes. A pending request with no log yet returns a placeholder saying
        /// the task should start in about 30 seconds, with isFinished left false. An existing log
        /// is returned in full. When no request file remains, isFinished is true, and the result is
        /// an empty string if no log exists either.
        /// </summary>
        public static string ReadRedoStatusFile(int shopId, out bool isFinished)
        {
            isFinished = false;
            lock (_syncRedoStatus)
            {
                var basedir = AppDomain.CurrentDomain.BaseDirectory;
                var raldalinFile = new FileInfo(Path.Combine(Directory.GetParent(basedir).FullName, "App_Data", "UserRedo", string.Format("{0}.qctredoStatus", shopId)));
                var redofile = new FileInfo(Path.Combine(Directory.GetParent(basedir).FullName, "App_Data", "UserRedo", string.Format("{0}.qctredo", shopId)));
                string info = "";
                if (!raldalinFile.Exists && redofile.Exists)
                {
                    return string.Format("{0:yyyy-MM-dd HH:mm:ss}： [{1}]任务预计在30秒后启动...", DateTime.Now, shopId);
                }
                if (raldalinFile.Exists)
                {
                    info = File.ReadAllText(raldalinFile.FullName);
                }
                if (!redofile.Exists)
                {
                    isFinished = true;
                }
                return info;
            }
        }
        /// <summary>
        /// 写入全量补偿运行状态
        /// </summary>
        public static void WriteFullRedoFile(int shopId, FullRedoStatus obj)
        {
            lock (_syncFullRedoStatus)
            {
                var StatusFilePath = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "userFullRedo", string.Format("{0}.fRedo", shopId));
                var statusFile = new FileInfo(StatusFilePath);
                if (!statusFile.Directory.Exists)
                {
                    statusFile.Directory.Create();
                }
                File.WriteAllText(StatusFilePath, obj.GetJsonByObj());
            }
        }
        static readonly object _syncFullRedoStatus = new object();

        /// <summary>
        /// 获取全量补偿运行情况
        /// </summary>
        /// <returns></returns>
        public static FullRedoStatus GetFullRedoStatus(int shopId)
        {
            lock (_syncFullRedoStatus)
            {
                var statusFile = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "userFullRedo", string.Format("{0}.fRedo", shopId));
                var fi = new FileInfo(statusFile);
                if (!fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }
                if (!fi.Exists)
                {
                    return new FullRedoStatus() { isFinished = true };
                }
                var status = File.ReadAllText(statusFile).ParseFormJson<FullRedoStatus>();
                return status;
            }
        }

        /// <summary>
        /// 写入全量补偿运行历史
        /// </summary>
        public static void WriteFullRedoHistory(string shopId, FullRedoStatus history)
        {
            var historyFile = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "userFullRedo", string.Format("{0}.fhistory", shopId));
            var fhFile = new FileInfo(historyFile);
            if (!fhFile.Directory.Exists)
            {
                fhFile.Directory.Create();
            }
            var histories = new List<FullRedoStatus>() { history };
            if (!fhFile.Exists)
            {
                fhFile.Create().Close();
            }
            else
            {
                var str = File.ReadAllText(historyFile);
                histories = str.ParseFormJson<List<FullRedoStatus>>();
                histories.Add(history);
            }
            if (histories.Count > 100)
            {
                histories.RemoveAt(0);
            }

            File.WriteAllText(historyFile, histories.GetJsonByObj());
        }

        /// <summary>
        /// 获取订单开始抽取时间
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static DateTime? GetExtractFullOrderStartExecTime(int shopId, out bool isExecEnd)
        {
            var status = GetFullRedoStatus(shopId);
            isExecEnd= status.isExecEnd;
            if (!status.isFinished)
            {
                if (isExecEnd)
                {
                    return null;
                }
            }
            return status.exStartTime.ToDateTimeNullable();
        }
        /// <summary>
        /// 更新全量订单补偿任务执行时间
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="time"></param>
        public static void SetExtractFullOrderTime(int shopId, DateTime time)
        {
            var status = GetFullRedoStatus(shopId);
            status.exStartTime = time.ToDateTimeStr();
            WriteFullRedoFile(shopId, status);
        }
        /// <summary>
        /// Only the first pending request for the shop is inspected, and the file is deleted only
        /// when its JSON redoType is 1, so requests of other types stay queued.
        /// </summary>
        public static void removeHandleOrderRedo(int shopId)
        {
            var tranarr = GetNeedRedoShopIds(shopId.ToString());
            if (tranarr.Any())
            {
                if (tranarr.FirstOrDefault<string>().ParseFormJson<ErpExtractRedoParam>().redoType == 1)
                {
                    DeleteRedoFile(shopId);
                }
            }
        }
        /// <summary>
        /// 检查抽取全量订单数量，如果达到10，不允许在添加订单任务
        /// </summary>
        /// <param name="isAdd"></param>
        /// <param name="isWait"></param>
        /// <param name="isError"></param>
        static void CheckFullRedoQueue(bool isAdd, out bool isWait, out bool isError)
        {
            var filePath = Path.Combine(new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Parent.Parent.FullName, "fullRedoQueue.raldalin");
            try
            {
                using (FileStream stram = new FileStream(filePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.None))
                {
                    byte[] buffer = new byte[stram.Length];
                    stram.Read(buffer, 0, buffer.Length);
                    var num = 0;
                    int.TryParse(Encoding.UTF8.GetString(buffer, 0, buffer.Length), out num);
                    if (num >= 10 && isAdd)
                    {
                        isWait = true;
                        isError = false;
                        return;
                    }
                    stram.SetLength(0);
                    if (isAdd)
                    {
                        num++;
                    }
                    else
                    {
                        num--;
                    }
                    isWait = false;
                    isError = false;
                    var numbers = Encoding.UTF8.GetBytes(num.ToString());
                    stram.Write(numbers, 0, numbers.Length);
                }
            }
            catch
            {
                isError = true;
                isWait = false;
            }
        }

        /// <summary>
        /// 订单全量补偿写入队列
        /// </summary>
        /// <returns></returns>
        public static bool WriteFullRedoToQueue()
        {
            while (true)
            {
                bool isWait, isError;
                CheckFullRedoQueue(true, out isWait, out isError);
                if (isWait)
                {
                    return false;
                }
                System.Threading.Thread.Sleep(100);
                if (!isError) break;
            }
            return true;
        }
        /// <summary>
        /// Retries the decrement every 100 ms until it succeeds, and also pauses 100 ms after a
        /// successful write.
        /// </summary>
        public static void RemoveFullRedoQueue()
        {
            while (true)
            {
                bool isWait, isError;
                CheckFullRedoQueue(false, out isWait, out isError);

                System.Threading.Thread.Sleep(100);
                if (!isError) break;
            }
        }

        /// <summary>
        /// Serialises cfg to JSON and encrypts it with AES in CBC mode using the shop's appSecret
        /// and appKey; ReadExtractConfig needs the same two values to read it back.
        /// </summary>
        public static void WriteExtractConfig(shopExtractConfig cfg, RaldalinConfig raldalinCfg)
        {

            var filePath = GetExtractCfgPath(raldalinCfg.shopID);
            var str = cfg.GetJsonByObj();
            str = EncryptHelper.EncryptAES(str, raldalinCfg.appSecret, raldalinCfg.appKey, CipherMode.CBC);
            File.WriteAllText(filePath, str);
        }
        /// <summary>
        /// Returns null when the file is missing, empty or holds the literal text null; otherwise
        /// the content is decrypted before it is parsed from JSON.
        /// </summary>
        public static shopExtractConfig ReadExtractConfig(RaldalinConfig raldalinCfg)
        {
            var path = GetExtractCfgPath(raldalinCfg.shopID);
            if (!File.Exists(path))
            {
                return null;
            }
            var cfgStr = File.ReadAllText(path, Encoding.UTF8);
            if (string.IsNullOrEmpty(cfgStr) || cfgStr == "null")
            {
                return null;
            }
            cfgStr = EncryptHelper.DecryptAES(cfgStr, raldalinCfg.appSecret, raldalinCfg.appKey, CipherMode.CBC);
            return cfgStr.ParseFormJson<shopExtractConfig>();
        }


        private static string GetExtractCfgPath(int shopId)
        {
            var basedir = AppDomain.CurrentDomain.BaseDirectory;
            var dir = Directory.GetParent(basedir).Parent.FullName;
            // One folder per shop: App_Data/User/<shopId>/extract.config, beside the shop's settings.
            return Path.Combine(dir, "App_Data", "User", string.Format("{0}", shopId), "extract.config");
        }

    }
}
