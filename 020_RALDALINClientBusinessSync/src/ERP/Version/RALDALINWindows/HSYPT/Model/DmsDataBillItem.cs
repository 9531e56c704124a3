using System;
using System.Xml.Serialization;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model
{
    /// <summary>
    /// One line from a sale or purchase bill; a single bill code can repeat once per product line.
    /// </summary>
    [XmlRoot(ElementName = "row")]
    public class DmsDataBillItem
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        [XmlAttribute]
        public string BILLCODE { get; set; }
        /// <summary>
        /// 系统日期
        /// </summary>
        [XmlAttribute]
        public string BILLDATE { get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        [XmlAttribute]
        public string TXNDATE { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        [XmlAttribute]
        public string BILLTYPE { get; set; }
        /// <summary>
        /// 往来门店名称
        /// </summary>
        [XmlAttribute]
        public string STORENAME { get; set; }
        /// <summary>
        /// 往来门店编码
        /// </summary>
        [XmlAttribute]
        public string STORECODE { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        [XmlAttribute]
        public string PRODCODE { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        [XmlAttribute]
        public string PRODNAME { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        [XmlAttribute]
        public string PRODUNIT { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        [XmlAttribute]
        public decimal PRODQUANTITY { get; set; }
        /// <summary>
        /// 商品单价
        /// </summary>
        [XmlAttribute]
        public decimal PRODPRICE { get; set; }
        /// <summary>
        /// 商品金额
        /// </summary>
        [XmlAttribute]
        public decimal PRODAMOUNT { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        [XmlAttribute]
        public string PRODBARCODE { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        [XmlAttribute]
        public string PRODSPEC { get; set; }
        /// <summary>
        /// 单据状态
        /// </summary>
        [XmlAttribute]
        public string BILLSTATE { get; set; }
        /// <summary>
        /// 销售出库（X01） 采购退货（B02） 采购出库（X03） 采购入库（B01）
        /// </summary>
        [XmlAttribute]
        public string STOCKTYPE { get; set; }
        /// <summary>
        /// 经手人（业务员）编码
        /// </summary>
        [XmlAttribute]
        public string SALESCODE { get; set; }
        /// <summary>
        /// 经手人（业务员）名称
        /// </summary>
        [XmlAttribute]
        public string SALESNAME { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        [XmlAttribute]
        public string SUPPLIERNAME { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        [XmlAttribute]
        public string SUPPLIERCODE { get; set; }
        /// <summary>
        /// 往来库存类型编码
        /// </summary>
        [XmlAttribute]
        public string CORRESPONDENTSTOCKTYPE { get; set; }
    }

}
