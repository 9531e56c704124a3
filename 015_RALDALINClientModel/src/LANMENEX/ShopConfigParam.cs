namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Connection and type settings for a shop's ERP database. EncodeType is an int code, and
    /// ErpType is the shop's ERP code string.
    /// </summary>
    public class ShopConfigParam
    {
        /// <summary>
        /// ERP数据库地址
        /// </summary>
        public string DBAddr { set; get; }

        /// <summary>
        /// 编码方式
        /// </summary>
        public int EncodeType { set; get; }

        /// <summary>
        /// ERP数据库名称SUPERONE
        /// </summary>
        public string DBName { set; get; }

        /// <summary>
        /// ERP商城Code
        /// </summary>
        public string ErpType { set; get; }

        /// <summary>
        /// erpVersion
        /// </summary>
        public string erpVersion { set; get; }
    }
}
