namespace RALDALIN.Client.UI.Models.MiniApi
{
    /// <summary>
    /// 客户的关系
    /// </summary>
    public class MiniRaldalinCustomerRelationResult
    {
        /// <summary>
        /// ERP客户ID
        /// </summary>
        public string ErpCustomerId { get; set; }
        /// <summary>
        /// ERP客户NO
        /// </summary>
        public string ErpCustomerNo { get; set; }
        /// <summary>
        /// ERP客户Name
        /// </summary>
        public string ErpCustomerName { get; set; }
        /// <summary>
        /// 电商客户NO
        /// </summary>
        public string ecCustomerNo { get; set; }
        /// <summary>
        /// 电商客户Name
        /// </summary>
        public string ecCustomerName { get; set; }

    }
}
