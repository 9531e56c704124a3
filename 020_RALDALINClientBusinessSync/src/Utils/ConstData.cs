using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync
{
    /// <summary>
    /// 同步用常量
    /// </summary>
    public static class ConstData
    {
        /// <summary>
        /// 系统库 raldalin_sys_data 的表名前缀
        /// </summary>
        public static readonly string DatabaseName_raldalin_sys_data = DBConst.QCTDBFullName;

        /// <summary>
        /// 同步日志状态
        /// </summary>
        public enum SyncLogType
        {
            /// <summary>
            /// 订单导入失败
            /// </summary>
            Order = 2,
        }

        /// <summary>
        /// 退货单同步日志状态
        /// </summary>
        public enum SyncReturnedLogType
        {
            /// <summary>
            /// 导入退货单成功
            /// </summary>
            ReturnedLogSucess = 1,
            /// <summary>
            /// 基础信息未配置
            /// </summary>
            NoConfig = 2,
            /// <summary>
            /// 其它错误(异常)
            /// </summary>
            Other = 7,
        }
    }
}
