/*
 * Pairs an institution with an online sales order number as a data contract keyed by Chinese
 * names.
 */
using System.Runtime.Serialization;

namespace RALDALIN.SDK.BelvaLix.Param
{
    [DataContract]
    public class ReturnOrderStateRequest
    {
        [DataMember(Name = "公司机构")]
        public string CorporateInstitutions { get; set; }

        [DataMember(Name = "网上销售单号")]
        public string OnlineSalesOrderNumber { get; set; }

    }
}
