using System;
using System.Xml.Serialization;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model
{
    /// <summary>
    /// One stock row per stock type and product; several rows may share both and are summed by the
    /// stock extraction.
    /// </summary>
    [XmlRoot(ElementName = "row")]
    public class DmsDataStock
    {
        /// <summary>
        /// 库存类型编码
        /// </summary>
        [XmlAttribute]
        public string STOCKTYPE { get; set; }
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
        /// 库存金额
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
    }

}
