namespace RALDALIN.Client.Business.Sync.MyDBHelper
{
    /// <summary>
    /// 系统库的表名前缀
    /// </summary>
    public static class ConStr
    {
        /// <summary>
        /// SQL Server: raldalin_sys_data..
        /// </summary>
        public static string sysdb => DBConst.QCTDBFullName;
    }
}

namespace RALDALIN.Client.Business.Sync.MyDBHelper
{
    /// <summary>
    /// 系统库的表名前缀
    /// </summary>
    public static class RaldalinDBConfig
    {
        public static string DBPrefix => DBConst.QCTDBFullName;
    }
}
