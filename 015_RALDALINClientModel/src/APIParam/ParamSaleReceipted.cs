using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// Receipt confirmation for an ERP bill, with its status and a link to the signed image.
    /// </summary>
    public class ParamSaleReceipted
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string ERPBillNo { get; set; }

        /// <summary>
        /// 回单状态
        /// </summary>
        public string WmsStatus { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        public EnumUpOrderType OrderTypeCode { get; set; }

        /// <summary>
        /// 回单图片
        /// </summary>
        public string SignUrl { get; set; }
    }
}
