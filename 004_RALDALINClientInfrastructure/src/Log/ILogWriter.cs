using RALDALIN.Client.Infrastructure.Config;

namespace RALDALIN.Client.Infrastructure.Log
{
    /// <summary>
    /// 日志记录接口
    /// </summary>
    public interface ILogWriter
    {
        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="logParams">写日志相关参数</param>
        /// <param name="trace">跟踪配置对象</param>
        void Write(LogParams logParams, TraceConfig trace);
    }
}
