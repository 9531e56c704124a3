using System.ComponentModel;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 常量集合
    /// </summary>
    public static class ConstantSet
    {
        /// <summary>
        /// 制单人标识
        /// </summary>
        [Description("制单人标识")]
        public static string ETypeId = "ETypeId";
        /// <summary>
        /// 制单人名称标识
        /// </summary>
        [Description("制单人名称标识")]
        public static string ETypeName = "ETypeName";
        /// <summary>
        /// 制单人标识描述
        /// </summary>
        public static string ETypeDescript = "制单人标识";

        /// <summary>
        /// 是否只下载转账汇款订单标识
        /// </summary>
        [Description("制单人标识")]
        public static string IsDownOrderZZHK = "isDownOrderZZHK";
        /// <summary>
        /// 是否只下载转账汇款订单标识描述
        /// </summary>
        public static string IsDownOrderZZHKDescript = "是否直接下载转账汇款的订单标识";



        /// <summary>
        /// 默认订单下载的起始时间，输入负数
        /// </summary>
        [Description("默认订单开始下载的起始时间")]
        public static int DefaultSyncOrderDay = -10;

        /// <summary>
        /// 默认订单下载的起始时间（根据单号下载），输入负数
        /// </summary>
        [Description("默认订单开始的起始时间（根据单号下载）")]
        public static int DefaultSyncReceiverOrderDay = -11;

        /// <summary>
        /// 独立系统库(SQL Server)表名前缀
        /// </summary>
        public static string RaldalinSysDataTablePrefix = MyDBHelper.DBConst.QCTDBFullName;





    }
}
