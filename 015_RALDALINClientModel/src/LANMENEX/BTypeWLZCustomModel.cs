namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    ///客户信息
    /// </summary>
    public class BTypeWLZCustomModel
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public string cusId { get; set; }
      
        /// <summary>
        /// 客户编码
        /// </summary>
        public string cusNo { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string cusName { get; set; }

        /// <summary>
        /// ERP往来户
        /// </summary>
        public string erpCusId { get; set; }

        /// <summary>
        /// ERP party code and name, paired with erpCusId.
        /// </summary>
        public string erpCusNo { get; set; }

        public string erpCusName { get; set; }

        /// <summary>
        /// 草稿单
        /// </summary>
        public decimal draftSaleBillTotal { get; set; }

        /// <summary>
        /// 是否欠账超期
        /// </summary>
        public int existOverdueBill { get; set; }

        /// <summary>
        /// 应收余额
        /// </summary>
        public decimal arBalance { get; set; }

        /// <summary>
        /// 预存款余额
        /// </summary>
        public decimal yrBalance { get; set; }

        /// <summary>
        /// 合计余额
        /// </summary>
        public decimal balance { get; set; }

        /// <summary>
        /// 销售额度
        /// </summary>
        public decimal creditLimit { get; set; }

        /// <summary>
        /// 销售欠款
        /// </summary>
        public decimal creditBalance { get; set; }
    }
}
