using System;
using System.Xml.Serialization;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model
{
    /// <summary>
    /// One product row from the table whose code is DmsDataProduct; every field is read from an XML
    /// attribute.
    /// </summary>
    [XmlRoot(ElementName = "row")]
    public class DmsDataProduct
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        [XmlAttribute]
        public string PRODCODE { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        [XmlAttribute]
        public string PRODBARCODE { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        [XmlAttribute]
        public string PRODNAME { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        [XmlAttribute]
        public string PRODSPEC { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        [XmlAttribute]
        public string PRODUNIT { get; set; }
        /// <summary>
        /// 基本包装单位
        /// </summary>
        [XmlAttribute]
        public string PRODUNIT1 { get; set; }
        /// <summary>
        /// 大包装单位
        /// </summary>
        [XmlAttribute]
        public string PRODUNIT2 { get; set; }
        /// <summary>
        /// 包装1换算系数（基本包装/小单位）
        /// </summary>
        [XmlAttribute]
        public string UNITRATE1 { get; set; }
        /// <summary>
        /// 包装2换算系数（大包装）
        /// </summary>
        [XmlAttribute]
        public string UNITRATE2 { get; set; }
    }
}
