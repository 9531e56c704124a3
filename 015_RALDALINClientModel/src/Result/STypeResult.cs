namespace RALDALIN.Client.Model.Result
{
    /// <summary>
    /// Pairs an online department with an ERP department and its default warehouse.
    /// </summary>
    public class STypeResult
    {
        /// <summary>
        /// 电商部门Id
        /// </summary>
        public string sid { get; set; }

        /// <summary>
        /// ERP部门Id
        /// </summary>
        public string STypeId { get; set; }
        /// <summary>
        /// ERP默认仓库Id
        /// </summary>
        public string StockId { get; set; }
        /// <summary>
        /// ERP部门名称
        /// </summary>
        public string STypeFullName { get; set; }
        /// <summary>
        /// ERP仓库名称
        /// </summary>
        public string StockFullName { get; set; }
    }
}
