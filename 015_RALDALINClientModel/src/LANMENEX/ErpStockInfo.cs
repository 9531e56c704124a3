namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Erp 掌上进销存库存查询
    /// </summary>
    public class ErpStockInfo
    {

        /// <summary>
        /// /erp 货品Id
        /// </summary>
        public string skuId { get; set; }

        /// <summary>
        /// erp skuCode
        /// </summary>
        public string skuCode { get; set; }

        /// <summary>
        /// erp货品名称
        /// </summary>
        public string skuName { get; set; }

        /// <summary>
        /// ec SkuId
        /// </summary>
        public string ecSkuId { get; set; }

        /// <summary>
        /// eccsku编码
        /// </summary>
        public string ecSkuCode { get; set; }

        /// <summary>
        /// ec名称
        /// </summary>
        public string ecSkuName { get; set; }


        /// <summary>
        ///erp仓库Id
        /// </summary>
        public string stockId { get; set; }

        /// <summary>
        ///erp仓库编码
        /// </summary>
        public string stockNo { get; set; }

        /// <summary>
        ///erp仓库名称
        /// </summary>
        public string stockName { get; set; }

        /// <summary>
        ///ec仓库Id
        /// </summary>
        public string ecStockId { get; set; }

        /// <summary>
        ///ec仓库编码
        /// </summary>
        public string ecstockNo { get; set; }

        /// <summary>
        ///ec仓库名称
        /// </summary>
        public string ecStockName { get; set; }

        /// <summary>
        ///可用库存数
        /// </summary>
        public string qty { get; set; }

        /// <summary>
        ///批号
        /// </summary>
        public string JobNumber { get; set; }

        /// <summary>
        ///生产日期
        /// </summary>
        public string productionDate { get; set; }

        /// <summary>
        ///有效期限
        /// </summary>
        public string effectivePeriod { get; set; }


        /// <summary>
        ///价格
        /// </summary>
        public string price { get; set; }

        /// <summary>
        ///Qct一级分类
        /// </summary>
        public string RaldalinOFullName { get; set; }

       


       

    }
}
