using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Wrapper matching the JSON object that holds payMannerList.
    /// </summary>
    public class OrderGetPayMannerOutnerResult
    {
        /// <summary>
        /// 支付方式列表
        /// </summary>
        public List<OrderGetPayMannerResult> payMannerList { get; set; }
    }

    /// <summary>
    /// 支付方式
    /// </summary>
    public class OrderGetPayMannerResult
    {
        /// <summary>
        /// 支付方式ID
        /// </summary>
        public string payMannerID { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string payMannerCode { get; set; }

        /// <summary>
        /// 支付方式名称
        /// </summary>
        public string payMannerName { get; set; }

        /// <summary>
        /// 支付方式描述
        /// </summary>
        public string Description { get; set; }
    }
}
