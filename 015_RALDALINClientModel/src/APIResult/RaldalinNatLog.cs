namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// nat穿透日志 
    /// </summary>
    public class RaldalinNatLog
    {
        /// <summary>
        /// 主键
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// shopId
        /// </summary>
        public long ShopId { get; set; }

        /// <summary>
        /// 协议类型
        /// </summary>
        public string Protocol { get; set; }

        /// <summary>
        /// 公网地址
        /// </summary>
        public string PublicAddr { get; set; }

        /// <summary>
        /// 内网地址
        /// </summary>
        public string IntranetAddr { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
    }
}
