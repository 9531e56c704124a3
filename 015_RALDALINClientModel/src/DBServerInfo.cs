namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 服务端关键字信息
    /// </summary>
    public class DBServerInfo
    {
        /// <summary>
        /// 数据库服务器IP
        /// </summary>
        public string DBServer { get; set; }

        /// <summary>
        /// 数据库服务器登录名
        /// </summary>
        public string DBUser { get; set; }

        /// <summary>
        /// 数据库服务器端口
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// 数据库服务器密码
        /// </summary>
        public string DBPsw { get; set; }

        /// <summary>
        /// 数据库类型（3.SqlServer，19.Postgre）
        /// </summary>
        public string DBType { get; set; }

        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DBName { get; set; }
    }
}
