using System.Collections.Generic;

namespace RALDALIN.Client.Infrastructure.Config
{
    /// <summary>
    /// 短信接收人（sms/tel 节点）
    /// </summary>
    public class SMSConfig
    {
        /// <summary>
        /// 手机号码
        /// </summary>
        public string Tel { get; set; }
    }

    /// <summary>
    /// 短信接收人集合，带短信网关的帐号和类型
    /// </summary>
    public class SMSConfigCollection : List<SMSConfig>
    {
        /// <summary>
        /// 短信网关用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 短信网关密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 短信网关类型
        /// </summary>
        public string Type { get; set; }
    }
}
