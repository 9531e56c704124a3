using System.Collections.Generic;

namespace RALDALIN.Client.Infrastructure.Config
{
    /// <summary>
    /// 一个日志（logs/log 节点）的配置：写日志和写跟踪日志各自的写入器
    /// </summary>
    public class LogConfig
    {
        /// <summary>
        /// 日志名称（小写）
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// WriteLog 使用的写入器（writelog/writers），未配置时为空集合
        /// </summary>
        public WriterConfigCollection WriteLogConfig { get; set; } = new WriterConfigCollection();

        /// <summary>
        /// WriteTraceLog 使用的写入器（writetracelog/writers），未配置时为空集合
        /// </summary>
        public WriterConfigCollection WriteTraceLogConfig { get; set; } = new WriterConfigCollection();
    }

    /// <summary>
    /// 日志配置集合，按名称（不分大小写）取日志
    /// </summary>
    public class LogConfigCollection : List<LogConfig>
    {
        /// <summary>
        /// 按名称取日志配置，没有时为 null
        /// </summary>
        public LogConfig this[string name]
        {
            get
            {
                string key = (name ?? string.Empty).ToLower().Trim();
                return this.Find(log => log.Name == key);
            }
        }
    }
}
