namespace RALDALIN.Client.Infrastructure.Helper
{
    /// <summary>
    /// 系统库(raldalin_sys_data)的表名前缀，供 ERP 库里的 SQL 连表到同步表
    /// </summary>
    public static class ComVar
    {
        public const string SysDataDBName = "raldalin_sys_data..";
    }

    /// <summary>
    /// 系统库(raldalin_sys_data)的表名前缀
    /// </summary>
    public static class GlobalVariable
    {
        public const string databaseName = ComVar.SysDataDBName;
    }

    /// <summary>
    /// 订单导入日志状态（status）：成功为1，失败为2，异常为3
    /// </summary>
    public static class OrderActionType
    {
        public const int success = 1;
        public const int createOrder = 2;
        public const int exception = 3;
    }
}
