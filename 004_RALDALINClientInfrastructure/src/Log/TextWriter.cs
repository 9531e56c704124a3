/*
 * Appends one formatted request log entry to a text file named by the trace configuration, and
 * moves the file into a Backup folder when it grows past the size limit. Write stores the
 * parameters in fields, then CreateLogFile resolves the path and IsExceedMaxSize checks the size.
 * The name and directory are set before GetBackupFilePath uses them, and CreateLogString builds
 * the text through the CreateLog_ steps. All state lives in instance fields that each Write call
 * overwrites, so the helpers depend on that call order.
 */
using System;
using System.IO;
using System.Web;
using RALDALIN.Client.Infrastructure.Config;

namespace RALDALIN.Client.Infrastructure.Log
{
    /// <summary>
    /// 请求日志写入器
    /// </summary>
    public sealed class TextWriter:ILogWriter
    {
        /// <summary>
        /// Set at the start of each Write and read by every CreateLog_ step.
        /// </summary>
        private LogParams _logParams;
        /// <summary>
        /// Supplies the file path, whether that path is relative, and MaxSize in KB.
        /// </summary>
        private TraceConfig _trace;

        // 日志文件路径
        private string _logFilePath;

        // 日志文件名称
        private string _logFileName;

        // 日志文件的父目录
        private string _logFileDirectory;

        // 日志字符串
        private StringHelper _log;

        // 行号
        private int _lineNumber;

        /// <summary>
        /// 写入请求日志
        /// </summary>
        /// <param name="logParams">日志参数</param>
        /// <param name="trace">跟踪服务配置</param>
        public void Write(LogParams logParams, TraceConfig trace)
        {
            _logParams = logParams;
            _trace = trace;

            // 创建日志文件
            this.CreateLogFile();

            // 超出最大尺寸，备份文件并重新创建日志文件
            if (IsExceedMaxSize())
            {
                // The name and directory are only needed for the backup path, so they are filled
                // only when the file is moved.
                _logFileName = FileHelper.GetFileNameNoExtension(_logFilePath);
                _logFileDirectory = FileHelper.GetDirectoryFromFilePath(_logFilePath);

                var backupFilePath = this.GetBackupFilePath(1);
                // The full file is moved away and an empty file is recreated, so the new entry
                // starts the fresh log.
                FileHelper.Move(_logFilePath, backupFilePath);
                FileHelper.CreateFile(_logFilePath);
            }

            // 创建日志字符串
            var logString = this.CreateLogString();

            // 将日志写入文件
            FileHelper.AppendText(_logFilePath, logString);
        }

        /// <summary>
        /// 创建日志文件
        /// </summary>
        private void CreateLogFile()
        {
            if (_trace.IsRelative)//跟踪文件使用的是相对路径，需要计算其物理全路径
            {
                _logFilePath = SysHelper.GetPhysicalPath(_trace.FilePath);
            }
            else
            {
                _logFilePath = _trace.FilePath;
            }

            FileHelper.CreateFile(_logFilePath);
        }

        /// <summary>
        /// 是否超出日志文件的最大限制
        /// </summary>
        /// <returns></returns>
        private bool IsExceedMaxSize()
        {
            // MaxSize is compared with the size in kilobytes. The check happens before the new
            // entry is appended, so the file can end up somewhat larger than the limit.
            if (FileHelper.GetFileSizeByKB(_logFilePath) > _trace.MaxSize)
                return true;

            return false;
        }

        /// <summary>
        /// 获取备份文件的路径
        /// </summary>
        /// <param name="index">序号</param>
        /// <returns></returns>
        private string GetBackupFilePath(int index)
        {
            // Names follow log name + yyyyMMdd + "_" + index + ".txt". If index 1 already exists
            // for the current day, the recursion tries 2, 3 and so on until a free name is found.
            var fileName = _logFileName + DateTime.Now.ToString("yyyyMMdd") + "_" + index + ".txt";
            var filePath = Path.Combine(_logFileDirectory, "Backup", fileName);

            if (FileHelper.ExistFile(filePath))
            {
                // 递归
                return GetBackupFilePath(++index);
            }

            return filePath;
        }

        /// <summary>
        /// 创建日志字符串
        /// </summary>
        /// <returns></returns>
        private string CreateLogString()
        {
            _log = new StringHelper();
            // Numbering restarts for each entry, and only sections that are actually written take
            // a number. So with no user or trace lines, the URL is 1 and the SQL section becomes
            // 2.
            _lineNumber = 1;

            this.CreateLog_1Line();
            this.CreateLog_2Line();
            this.CreateLog_3Line();
            this.CreateLog_4Line();
            this.CreateLog_5Line();
            this.CreateLog_6Line();
            this.CreateLog_7Line();

            // A separator line marks the end of each entry in the file.
            _log.AppendNewLine("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            return _log.ToString();
        }

        /// <summary>
        /// 创建日志的第1行
        /// </summary>
        private void CreateLog_1Line()
        {
            // The header line carries no number; it holds the log type, optional caption, current
            // time and IP.
            _log.Append("{0} >> ", _logParams.LogType);

            if (ValidationHelper.IsNullOrEmpty(_logParams.Caption) == false)
                _log.Append("{0}", _logParams.Caption);

            _log.Append("\t\t时间: {0}\t\t", DateTime.Now.ToString());
            _log.AppendNewLine("IP: {0}", _logParams.IP);
        }

        /// <summary>
        /// 创建日志的第2行
        /// </summary>
        private void CreateLog_2Line()
        {
            _log.AppendNewLine("{0}. URL:\t{1}", _lineNumber++, _logParams.Url);
        }

        /// <summary>
        /// 创建日志的第3行
        /// </summary>
        private void CreateLog_3Line()
        {
            // The whole user line depends on UserName being present; UserCode is written only
            // inside it.
            if (ValidationHelper.IsNullOrEmpty(_logParams.UserName) == false)
            {
                _log.Append("{0}. 操作人用户编码: {1} \t", _lineNumber++, _logParams.UserCode);
                if (ValidationHelper.IsNullOrEmpty(_logParams.UserName) == false)
                    _log.Append("登陆用户名: {0} \t", _logParams.UserName);
                if (ValidationHelper.IsNullOrEmpty(_logParams.FullName) == false)
                    _log.Append("真实姓名: {0} ", _logParams.FullName);
                _log.AppendEmptyLine();
            }
        }

        /// <summary>
        /// 创建日志的第4行
        /// </summary>
        private void CreateLog_4Line()
        {
            if (ValidationHelper.IsNullOrEmpty(_logParams.TracePath) == false)
                _log.AppendNewLine("{0}. 堆栈跟踪： {1}", _lineNumber++, _logParams.TracePath);
        }

        /// <summary>
        /// 创建日志的第5行
        /// </summary>
        private void CreateLog_5Line()
        {
            if (ValidationHelper.IsNullOrEmpty(_logParams.SQL.ToString()) == false)
            {
                _log.AppendNewLine("{0}. SQL：", _lineNumber++);
                _log.AppendNewLine(_logParams.SQL.ToString());
            }
        }

        /// <summary>
        /// 创建日志的第6行
        /// </summary>
        private void CreateLog_6Line()
        {
            // SQL parameters are written only alongside non-empty SQL text.
            if (ValidationHelper.IsNullOrEmpty(_logParams.SQL.ToString()) == false
                && ValidationHelper.IsNullOrEmpty(_logParams.SqlParams.ToString()) == false)
            {
                _log.AppendNewLine("{0}. SQL参数：", _lineNumber++);
                _log.AppendNewLine(_logParams.SqlParams.ToString());
            }
        }

        /// <summary>
        /// 创建日志的第7行
        /// </summary>
        private void CreateLog_7Line()
        {
            if (ValidationHelper.IsNullOrEmpty(_logParams.Content.ToString()) == false)
            {
                _log.AppendNewLine("{0}. 日志内容：", _lineNumber++);
                _log.AppendNewLine(_logParams.Content.ToString());
            }
        }
    }
}
