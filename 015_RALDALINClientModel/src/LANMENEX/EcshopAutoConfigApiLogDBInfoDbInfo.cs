using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Database connection details, including the password in plain text; handle this object with
    /// care when logging it.
    /// </summary>
    public class EcshopAutoConfigApiLogDBInfoDbInfo
    {
        /// <summary>
        /// 库名
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// 外网IP
        /// </summary>
        public string OuterAddress { get; set; }

        /// <summary>
        /// 外网IP端口
        /// </summary>
        public int OuterPort { get; set; }

        /// <summary>
        /// 内网IP
        /// </summary>
        public string InnerAddress { get; set; }

        /// <summary>
        /// 内网IIP端口
        /// </summary>
        public int InnerPort { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string DbUser { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
    }
}
