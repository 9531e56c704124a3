namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Connection settings for one ERP database of a shop; holds the password in plain text.
    /// </summary>
    public class RaldalinMultiDBInfo
    {
        /// <summary>
        /// Nullable, so an unsaved record can carry no id.
        /// </summary>
        public int? ID { get; set; }
        /// <summary>
        /// 哪个店铺的库
        /// </summary>
        public int shopId { get; set; }
        /// <summary>
        /// 是否为主数据库 1是 0否
        /// </summary>
        public int IsMaster { get; set; } = 0;
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string dbName { get; set; }
        /// <summary>
        /// 展示的数据库名称
        /// </summary>
        public string dbShowName { get; set; }
        /// <summary>
        /// 库服务器地址
        /// </summary>
        public string dbServer { get; set; }
        /// <summary>
        /// 数据库类型
        /// </summary>
        public string dbType { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        public int port { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string dbUser { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string dbPsw { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string updateTime { get; set; }
    }
}
