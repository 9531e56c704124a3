/*
 * Writes log lines to hourly text files inside a per-day folder under the application base
 * directory. The level-named methods forward to the replaceable LogAction delegate. Its default
 * drops entries below the static Level, formats a timestamped line and queues the file write on
 * the thread pool, so callers return before anything is written. AddLgoToTXT serializes writes
 * with a shared lock. Logtest writes the same way without the lock, trims oversized files and
 * swallows every exception.
 */
using System;
using System.IO;
using System.Threading;

namespace RALDALIN.Socket
{
    /// <summary>
    /// 日志类型
    /// </summary>
    public enum SocketLogLevel : int
    {
        /// <summary>
        /// 调试日志
        /// </summary>
        Debug=0,
        /// <summary>
        /// 信息
        /// </summary>
        Info=1,
        /// <summary>
        /// 告警
        /// </summary>
        Warn=2,
        /// <summary>
        /// 异常
        /// </summary>
        Error=3

    }
    public class SocketLog
    {

        /// <summary>
        /// 日志级别
        /// </summary> 
        public static SocketLogLevel Level = SocketLogLevel.Info;

        /// <summary>
        /// 日志操作
        /// </summary>
        public static Action<SocketLogLevel, string, Exception> LogAction = (level, message, ex) =>
        {
            // The comparison uses the enum's integer values, Debug=0 to Error=3; with the default
            // Info, Debug entries are dropped while Info, Warn and Error pass.
            if (level >= Level)
            {
                // The timestamp is taken when the entry is logged, not when the queued write runs.
                // A null exception leaves only a trailing space, while a non-null one appends its
                // ToString text.
                string msg = string.Format("{0} [{1}] {2} {3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), level, message, ex);
                // Queued work items can run in any order, so lines in a file are not guaranteed to
                // follow timestamp order.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    AddLgoToTXT(msg);
                });
            }

        };

        /// <summary>
        /// 警告
        /// </summary>
        /// <param name="message"></param> 
        /// <param name="ex"></param>
        public static void Warn(string message, Exception ex = null)
        {
            LogAction(SocketLogLevel.Warn, message, ex);
        }

        /// <summary>
        /// 错误
        /// </summary>
        /// <param name="message"></param> 
        /// <param name="ex"></param>
        public static void Error(string message, Exception ex = null)
        {
            LogAction(SocketLogLevel.Error, message, ex);
        }

        /// <summary>
        /// 调试
        /// </summary>
        /// <param name="message"></param> 
        /// <param name="ex"></param>
        public static void Debug(string message, Exception ex = null)
        {
            LogAction(SocketLogLevel.Debug, message, ex);
        }

        /// <summary>
        /// 信息
        /// </summary>
        /// <param name="message"></param> 
        /// <param name="ex"></param>
        public static void Info(string message, Exception ex = null)
        {
            LogAction(SocketLogLevel.Info, message, ex);
        }

        /// <summary>
        /// Lock object for AddLgoToTXT; it is public and static, so any other code that locks it
        /// also blocks log writes.
        /// </summary>
        public static object _lc = new object();



        public static void AddLgoToTXT(string logstring)
        {
            lock (_lc)
            {
                // Builds a "log" folder under the base directory holding one subfolder per
                // calendar day, named by its yyyyMMdd stamp.
                string strPath = string.Format("{0}log\\{1}", AppDomain.CurrentDomain.BaseDirectory, DateTime.Now.ToString("yyyyMMdd"));

                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                // Each hour gets its own yyyyMMddHH.txt file inside the day folder, so a day
                // folder holds at most 24 files.
                strPath = string.Format("{0}\\{1}.txt", strPath, DateTime.Now.ToString("yyyyMMddHH"));
                if (!System.IO.File.Exists(strPath))
                {
                    // Creates the empty file and releases it immediately, so the append writer
                    // below opens an existing file.
                    System.IO.FileStream fs = System.IO.File.Create(strPath);
                    fs.Close();
                    fs.Dispose();
                }
                // Append mode adds to the end of the file, and the writer is disposed after each
                // line, so the file is not held open between entries.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(strPath, true))
                {
                    sw.WriteLine(logstring);
                }
            }
        }

        /// <summary>
        /// Uses the same path scheme as AddLgoToTXT but takes no lock, so concurrent calls can
        /// collide. Any failure is swallowed.
        /// </summary>
        public static void Logtest(string logstring)
        {
            try {
                string strPath = string.Format("{0}log\\{1}", AppDomain.CurrentDomain.BaseDirectory, DateTime.Now.ToString("yyyyMMdd"));

                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                strPath = string.Format("{0}\\{1}.txt", strPath, DateTime.Now.ToString("yyyyMMddHH"));
                if (!System.IO.File.Exists(strPath))
                {
                    System.IO.FileStream fs = System.IO.File.Create(strPath);
                    fs.Close();
                    fs.Dispose();
                }
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(strPath, true))
                {
                    sw.WriteLine(logstring);
                }
                long len = 0;
                using (FileStream fs1 = File.OpenRead(strPath))
                {
                    len = fs1.Length;
                }
                // 2048 * 1024 = 2,097,152 bytes. Once the hourly file grows past that, the whole
                // file is deleted, including the line just written, and the next call starts a new
                // file.
                if (len > 2048 * 1024)
                {
                    File.Delete(strPath);
                }
            }catch
            {

            }
        }
    }
}
