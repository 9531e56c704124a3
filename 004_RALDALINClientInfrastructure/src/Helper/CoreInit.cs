using RALDALIN.Client.Infrastructure.Helper;

namespace RALDALIN.Client.Infrastructure.Utility
{
    /// <summary>
    /// 运行配置：系统库的表名前缀
    /// </summary>
    public static class CoreInit
    {
        public static RuntimeConfig RuntimeCfg { get; } = new RuntimeConfig();

        public class RuntimeConfig
        {
            public BaseConfig Base { get; } = new BaseConfig();
        }

        public class BaseConfig
        {
            /// <summary>
            /// Read on every access, so it always returns the current ComVar.SysDataDBName.
            /// </summary>
            public string ObnoTor_Database => ComVar.SysDataDBName;
        }
    }
}
