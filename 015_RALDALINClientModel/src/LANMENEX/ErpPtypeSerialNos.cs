using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Erp 掌上进销存 获取条码结果返回实体
    /// </summary>
    public class ErpPtypeSerialNos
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
        /// Serial numbers for this SKU and warehouse; may be null when none are returned.
        /// </summary>
        public List<string> SerialNos { get; set; }


        
    }
}
