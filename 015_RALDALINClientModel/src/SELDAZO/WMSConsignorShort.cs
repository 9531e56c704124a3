namespace RALDALIN.Client.Model.SELDAZO
{
    /// <summary>
    /// LWMS供货商简易类
    /// </summary>
    public class WMSConsignorShort
    {
        /// <summary>
        /// 标识
        /// </summary>
        public string Consignor_Id { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string ConsignorCode { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string ConsignorName { get; set; }
    }
}
