using System.Runtime.Serialization;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 易BaseERP：“网上销售”的网销销售管理查询订单实际参数定义
    /// </summary>
    [DataContract]
    public class OrderActualQuantityRequest
    {
        /// <summary>
        /// 公司机构
        /// </summary>
        [DataMember(Name = "公司机构")]
        public string CorporateInstitutions { get; set; }
        /// <summary>
        /// 网上销售单号
        /// </summary>
        [DataMember(Name = "网上销售单号")]
        public string OnlineSalesOrderNumber { get; set; }
    }
}
