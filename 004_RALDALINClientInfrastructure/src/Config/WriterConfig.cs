using System.Collections.Generic;

namespace RALDALIN.Client.Infrastructure.Config
{
    /// <summary>
    /// 日志写入器（writers/writer 节点）的配置
    /// </summary>
    public class WriterConfig
    {
        /// <summary>
        /// 写入器名称（小写），如 textwriter、dbwriter、emailwriter
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 自定义写入器的类型名，名称不是内置写入器时按它反射创建
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 各日志类型的跟踪配置，没有 traces 节点时为空集合
        /// </summary>
        public TraceConfigCollection Traces { get; set; } = new TraceConfigCollection();
    }

    /// <summary>
    /// 写入器配置集合
    /// </summary>
    public class WriterConfigCollection : List<WriterConfig>
    {
    }
}
