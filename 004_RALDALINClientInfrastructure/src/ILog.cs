using System;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 日志处理接口
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// 日志标题
        /// </summary>
        string Caption { get; set; }
        /// <summary>
        /// 日志内容
        /// </summary>
        StringHelper Content { get; set; }
        	    /// <summary>
	    /// SQL语句
	    /// </summary>
	    StringHelper SQL { get; set; }
	    /// <summary>
	    /// 参数
	    /// </summary>
	    StringHelper SqlParams { get; set; }
        
        /// <summary>
        /// 日志类型
        /// </summary>
        LogType LogType { get; set; }
        
        /// <summary>
        /// 写日志
        /// </summary>
        void WriteLog();
        /// <summary>
        /// This overload writes with the given type in place of the LogType property.
        /// </summary>
        void WriteLog(LogType logType);

        /// <summary>
        /// 写跟踪日志
        /// </summary>
        void WriteTraceLog();
        /// <summary>
        /// This is the trace variant that takes its log type from the argument.
        /// </summary>
        void WriteTraceLog(LogType logType);
        /// <summary>
        /// This overload takes the details to record from the exception.
        /// </summary>
        void WriteTraceLog(Exception ex);
    }
}
