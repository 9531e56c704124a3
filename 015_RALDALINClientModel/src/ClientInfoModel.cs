namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Describes the client environment: ERP version, operating system and database name.
    /// </summary>
    public class ClientInfoModel
    {
        /// <summary>
        /// erp版本
        /// </summary>
        public string ErpVersion { get; set; }

        /// <summary>
        /// 操作系统
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DBName { get; set; }
    }
}
