using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 数据库连接地址加密规则
    /// </summary>
    public enum EShopConfigDBAddrEncodeType
    {
        /// <summary>
        /// ERP各版本加密
        /// </summary>
        [Description("ERP各版本加密")]
        ErpVersionEncode = 0,
        /// <summary>
        /// 平台AES加密
        /// </summary>
        [Description("平台AES加密")]
        QCTAESEncode = 1,
        Default = 2,
        Json = 3,
    }
}
