/*
 * Gathers one log entry (caption, content, SQL text, SQL parameters and type) in a LogParams
 * instance, then sends it to each writer configured for the named log. WriteLog and WriteTraceLog
 * differ only in which writer collection they read from BaseInfo.Logs[_logName]. Write drops an
 * entry that has no caption, content or SQL. Otherwise it stamps the client IP and, for types
 * other than Information, a call path, and hands the entry to each writer whose trace level admits
 * the type. It then resets every field, so one instance can be filled and written repeatedly.
 */
using System.Collections.Generic;
using System.Diagnostics;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 日志辅助对象
    /// </summary>
    public sealed class LogHelper : ILog
    {
        LogParams _logParams;
        string _logName;
        /// <summary>
        /// Shared by all instances: a list of method names, each followed by " |", at which
        /// GetTracePath stops walking up the stack.
        /// </summary>
        private static string _esc;

        #region 响应操作属性

        /// <summary>
        /// 标题
        /// </summary>
        public string Caption
        {
            get { return _logParams.Caption; }
            set { _logParams.Caption = value; }
        }

        /// <summary>
        /// 内容
        /// </summary>
        public StringHelper Content
        {
            get { return _logParams.Content; }
            set { _logParams.Content = value; }
        }

        /// <summary>
        /// SQL语句
        /// </summary>
        public StringHelper SQL
        {
            get { return _logParams.SQL; }
            set { _logParams.SQL = value; }
        }
        /// <summary>
        /// SQL对应的参数
        /// </summary>
        public StringHelper SqlParams
        {
            get { return _logParams.SqlParams; }
            set { _logParams.SqlParams = value; }
        }

        /// <summary>
        /// 日志类型 
        /// </summary>
        public LogType LogType
        {
            get { return _logParams.LogType; }
            set { _logParams.LogType = value; }
        }

        #endregion

        static LogHelper()
        {
            _esc = GetEscString();
        }

        /// <summary>
        /// 日志辅助对象
        /// </summary>
        public LogHelper()
        {
            _logParams = new LogParams();
            // An instance made without a name uses the log configuration keyed "default".
            _logName = "default";
        }
        /// <summary>
        /// 日志辅助对象
        /// </summary>
        /// <param name="logName">日志名称</param>
        internal LogHelper(string logName)
        {
            _logParams = new LogParams();
            _logName = logName;
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        public void WriteLog()
        {
            Write(BaseInfo.Logs[_logName].WriteLogConfig);
        }
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="logType">日志类型</param>
        public void WriteLog(LogType logType)
        {
            // The type is set before writing because a successful write resets it to Information
            // afterwards.
            _logParams.LogType = logType;
            WriteLog();
        }

        /// <summary>
        /// 跟踪日志
        /// </summary>
        public void WriteTraceLog()
        {
            Write(BaseInfo.Logs[_logName].WriteTraceLogConfig);
        }
        /// <summary>
        /// 跟踪日志
        /// </summary>
        /// <param name="logType">日志类型</param>
        public void WriteTraceLog(LogType logType)
        {
            _logParams.LogType = logType;
            WriteTraceLog();
        }
        /// <summary>
        /// 跟踪日志
        /// </summary>
        /// <param name="ex">异常信息</param>
        public void WriteTraceLog(System.Exception ex)
        {
            // An exception always logs as Error. Its message and stack trace are appended to any
            // content already gathered, and the caption is left as it was set.
            _logParams.LogType = LogType.Error;
            _logParams.Content.AppendNewLine("错误原因： {0}", ex.Message);
            _logParams.Content.AppendNewLine("堆栈跟踪：");
            _logParams.Content.AppendNewLine(ex.StackTrace);

            WriteTraceLog();
        }

        #region 静态方法

        /// <summary>
        /// 获取日志对象
        /// </summary>
        /// <returns>ILog对象</returns>
        public static ILog GetLogger()
        {
            return new LogHelper();
        }
        /// <summary>
        /// 获取日志对象
        /// </summary>
        /// <param name="logName">日志名称</param>
        /// <returns></returns>
        public static ILog GetLogger(string logName)
        {
            return new LogHelper(logName);
        }

        /// <summary>
        /// 快速写入日志
        /// </summary>
        /// <remarks>
        /// 默认日志等级：普通
        /// </remarks>
        /// <param name="content">日志内容</param>
        public static void WriteLog(string content)
        {
            // Each quick write builds a fresh instance, so nothing carries over between calls; an
            // empty string with no caption or SQL is dropped by IsValidLog.
            ILog logerHelper = new LogHelper();
            logerHelper.Content.Append(content);
            logerHelper.WriteLog();
        }
        /// <summary>
        /// 快速写跟踪日志
        /// </summary>
        /// <remarks>
        /// 默认日志等级：普通
        /// </remarks>
        /// <param name="content">日志内容</param>
        public static void WriteTraceLog(string content)
        {
            ILog logerHelper = new LogHelper();
            logerHelper.Content.Append(content);
            logerHelper.WriteTraceLog();
        }

        #endregion

        private static string GetEscString()
        {
            StringHelper escString = new StringHelper();
            escString.Append("OnClick |");
            escString.Append("EventArgFunctionCaller |");
            escString.Append("OnTextChanged |");
            escString.Append("OnCheckedChanged |");
            escString.Append("OnPageIndexChanged |");
            escString.Append("OnPageIndexChanging |");
            escString.Append("OnRowCommand |");
            return escString.ToString();
        }

        /// <summary>
        /// The order matters: validation comes first, then the IP and trace path are gathered once
        /// for all writers, and clearing happens only after every writer has run. An entry that
        /// fails validation returns before ClearParams, so its leftover fields, such as a LogType
        /// set by WriteLog(logType), stay on the instance.
        /// </summary>
        private void Write(WriterConfigCollection writers)
        {
            if (!IsValidLog())
            {
                return;
            }

            GetLogInfo();

            for (int i = 0; i < writers.Count; i++)
            {
                Write(writers[i]);
            }

            ClearParams();
        }

        private void Write(WriterConfig writer)
        {
            if (!IsValidWriter(writer))
            {
                return;
            }

            try
            {
                // Each writer is created from its configured name and type and given the trace
                // settings for this entry's type. Any exception from creating or writing is
                // swallowed, so one failing writer does not stop the loop.
                LogWriterFactory.CreateWriter(writer.Name, writer.Type)
                    .Write(_logParams, writer.Traces[_logParams.LogType]);
            }
            catch
            {
            }

        }

        private bool IsValidLog()
        {
            // 内容、标题、SQL语句均为空
            if (ValidationHelper.IsNullOrEmpty(_logParams.Content.ToString()) &&
                ValidationHelper.IsNullOrEmpty(_logParams.Caption) &&
                ValidationHelper.IsNullOrEmpty(_logParams.SQL.ToString()))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Rejects the entry when the writer's trace level, compared as an integer, is below the
        /// entry's LogType; a level with value 2 admits types with values up to 2 and rejects a
        /// type with value 3.
        /// </summary>
        private bool IsValidWriter(WriterConfig writer)
        {
            // 写入器不允许日志类型时退出
            if ((int)writer.Traces.TraceLevel < (int)_logParams.LogType)
            {
                return false;
            }

            return true;
        }

        private void GetLogInfo()
        {
            _logParams.IP = NetHelper.ClientIP;

            // Information entries get no trace path, so TracePath keeps what it held, which is
            // empty after ClearParams.
            if (_logParams.LogType != LogType.Information)
            {
                _logParams.TracePath = GetTracePath();
            }
        }
        private string GetTracePath()
        {
            StringHelper tracePath = new StringHelper();

            StackTrace st = new StackTrace();

            List<string> methodNames = new List<string>();

            // Frames below index 5 are not recorded. The walk stops at the first method whose
            // name, followed by " |", appears in _esc, so the path covers only the frames in
            // between.
            for (int i = 5; i < st.FrameCount; i++)
            {
                string methodName = st.GetFrame(i).GetMethod().Name;
                if (_esc.IndexOf(methodName + " |") != -1)
                {
                    break;
                }
                methodNames.Add(st.GetFrame(i).GetMethod().Name);
            }

            // Names are gathered innermost first and appended in reverse, so the path reads from
            // outermost to innermost: A calling B gives "—> A —> B ".
            for (int i = methodNames.Count - 1; i >= 0; i--)
            {
                tracePath.Append("—> {0} ", methodNames[i]);
            }

            return tracePath.ToString();
        }

        /// <summary>
        /// Resets every field so the same instance can carry a fresh entry; LogType returns to
        /// Information.
        /// </summary>
        private void ClearParams()
        {
            _logParams.Caption = string.Empty;
            _logParams.Content.Clear();
            _logParams.FullName = string.Empty;
            _logParams.IP = string.Empty;
            _logParams.LogType = LogType.Information;
            _logParams.SQL.Clear();
            _logParams.SqlParams.Clear();
            _logParams.TracePath = string.Empty;
            _logParams.Url = string.Empty;
            _logParams.UserCode = string.Empty;
            _logParams.UserName = string.Empty;
        }
    }
}
