using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    /// <summary>
    /// 独立系统库(raldalin_sys_data)的表名前缀
    /// </summary>
    public static class Common
    {
        public static class Param
        {
            /// <summary>
            /// SQL Server: raldalin_sys_data..
            /// </summary>
            public static string ServerDataBaseName => DBConst.QCTDBFullName;
        }
    }

    /// <summary>
    /// MySQL 独立系统库的表名前缀
    /// </summary>
    public static class RaldalinTableName
    {
        public static string RaldalinSysDatabase => DBConst.RALDALINMySqlDBFullName;
    }

    public static class Constant
    {
        /// <summary>
        /// This is the MySQL prefix, not the SQL Server one in Common.Param.
        /// </summary>
        public static string SysDataDbName => RaldalinTableName.RaldalinSysDatabase;
    }
}
