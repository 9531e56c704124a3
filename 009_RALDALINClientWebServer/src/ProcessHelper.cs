/*
 * Finds running processes by process name and full executable path, and stops the first match with
 * retries. GetProcesss is the base query, GetProcessFirst narrows it to one process, and
 * KillCGIProess kills that process and re-queries until none is left or its attempts run out.
 * Errors go to a log file named from Program.ProductName and Program.VersionNum.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RALDALIN.Client.WebServer
{
    public class ProcessHelper
    {
        /// <summary>
        /// The name lookup alone could match another copy of the program elsewhere on disk, so each
        /// candidate is also compared by its main module path, ignoring case.
        /// </summary>
        public static List<Process> GetProcesss(string name, string fileName)
        {
            List<Process> retProcessList = new List<Process>();
            Process[] namedProcesses = Process.GetProcessesByName(name);
            foreach (Process process in namedProcesses)
            {
                // Reading MainModule can throw for processes this one cannot inspect or that have
                // just exited; those are logged and left out rather than failing the whole query.
                try
                {
                    if (process.MainModule.FileName.Equals(fileName, StringComparison.CurrentCultureIgnoreCase))
                        retProcessList.Add(process);
                }
                catch (Exception ex)
                {
                    WriteLog(ex.Message);
                }
            }
            return retProcessList;
        }

        /// <summary>
        /// Returns null when nothing matches; with several matches, the first in the order
        /// Process.GetProcessesByName gave is returned.
        /// </summary>
        public static Process GetProcessFirst(string name, string fileName)
        {

            List<Process> procesList = GetProcesss(name, fileName);
            if (procesList == null || procesList.Count == 0)
            {
                return null;
            }
            return procesList[0];

        }

        /// <summary>
        /// Returns false at once when no matching process is running. Otherwise it kills the first
        /// match and re-queries, succeeding when none remains. If one is still found it waits a
        /// second and recurses with one attempt fewer, so tryCount 3 allows three passes.
        /// </summary>
        public static bool KillCGIProess(string name, string fileName, int tryCount)
        {

            Process cgiProcess = GetProcessFirst(name, fileName);
            if (cgiProcess == null || (cgiProcess != null && cgiProcess.HasExited))
                return false;
            if (cgiProcess != null && !cgiProcess.HasExited)
            {
                try
                {
                    cgiProcess.Kill();
                    cgiProcess = null;
                }
                catch (Exception e)
                {
                    WriteLog("关闭fastCGI进程失败。ex.Message：" + e.Message + "\r\n ex.StackTrace：" + e.StackTrace);
                }
            }
            cgiProcess = GetProcessFirst(name, fileName);
            if (cgiProcess == null)
            {
                WriteLog("成功关闭fastCGI进程");
                return true;
            }
            tryCount--;
            if (tryCount > 0)
            {
                Thread.Sleep(1000);
                // A retry returns false when the process vanished before it looked, so the extra
                // lookup turns that case into success.
                return KillCGIProess(name, fileName, tryCount--) || GetProcessFirst(name, fileName) == null;
            }
            return false;
        }

        /// <summary>
        /// The path is resolved from the current working directory, one level up, in its logs
        /// folder; the folder is not created here.
        /// </summary>
        public static void WriteLog(string str)
        {
            string fileName = string.Format("{0}WebService{1}.log", Program.ProductName, Program.VersionNum); ;

            string logDir = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "..", "logs", fileName));
            string LogStr = string.Format("{0}   {1}{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), str, "\r\n");
            File.AppendAllText(logDir, LogStr);
        }
    }
}
