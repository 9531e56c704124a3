using System.Collections.Generic;

namespace RALDALIN.Client.Infrastructure.Config
{
    /// <summary>
    /// 一种日志类型的跟踪配置（traces/trace 节点）
    /// </summary>
    public class TraceConfig
    {
        /// <summary>
        /// 日志类型
        /// </summary>
        public LogType LogType { get; set; }

        /// <summary>
        /// 日志文件的最大尺寸（KB），超出后备份并新建文件
        /// </summary>
        public double MaxSize { get; set; }

        /// <summary>
        /// 日志文件路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// FilePath 是否为相对路径
        /// </summary>
        public bool IsRelative { get; set; }

        /// <summary>
        /// 写数据库日志时的连接字符串键名
        /// </summary>
        public string ConnectionStringKey { get; set; }

        /// <summary>
        /// 日志服务的客户端终结点名称
        /// </summary>
        public string ClientEndpointName { get; set; }

        /// <summary>
        /// 邮件接收人
        /// </summary>
        public EmailConfigCollection Emails { get; set; } = new EmailConfigCollection();

        /// <summary>
        /// 短信接收人
        /// </summary>
        public SMSConfigCollection SMS { get; set; } = new SMSConfigCollection();
    }

    /// <summary>
    /// 跟踪配置集合，按日志类型取配置
    /// </summary>
    public class TraceConfigCollection : List<TraceConfig>
    {
        /// <summary>
        /// 跟踪等级：日志类型的值大于它的日志不写入
        /// </summary>
        public LogTraceLevel TraceLevel { get; set; }

        /// <summary>
        /// 按日志类型取配置，没有时为 null
        /// </summary>
        public TraceConfig this[LogType logType]
        {
            get { return this.Find(trace => trace.LogType == logType); }
        }

        /// <summary>
        /// 是否有该日志类型的配置
        /// </summary>
        public bool Contains(LogType logType)
        {
            return this.Exists(trace => trace.LogType == logType);
        }
    }
}
