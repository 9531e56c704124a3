namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 应收账款及预付款超出预警回款7天或 15天
    /// </summary>
    public class ReportGetCustomerBizWarningPayListParam : BasePageRequest
    {
        /// <summary>
        /// EC 员工名下分销版客户ID
        /// </summary>
        public string ecCusIds { get; set; }

        /// <summary>
        /// 排序方式
        /// </summary>
        public string orderBy { get; set; }

        /// <summary>
        /// 往来单位是否强制包含有关系的分销版客户的ID
        /// </summary>
        public int isPaddingNoRelationEcCusIds { get; set; }
    }
}
