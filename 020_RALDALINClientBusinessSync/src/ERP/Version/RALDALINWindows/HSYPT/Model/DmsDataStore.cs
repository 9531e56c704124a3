/*
 * Maps one row element of the store table in the XML export to an object, with each field read
 * from the row attribute of the same name; HSYPTDataHelper.GetStores returns a list of these.
 */
using System;
using System.Xml.Serialization;


namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model
{
    /// <summary>
    /// The element name "row" matches the nodes whose outer XML XmlHelper deserializes one by one.
    /// </summary>
    [XmlRoot(ElementName = "row")]
    public class DmsDataStore
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        [XmlAttribute]
        public string STORECODE { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        [XmlAttribute]
        public string STORENAME { get; set; }
        /// <summary>
        /// 门店地址
        /// </summary>
        [XmlAttribute]
        public string STOREADDR { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        [XmlAttribute]
        public string CONTACT { get; set; }
        /// <summary>
        /// 联系方式
        /// </summary>
        [XmlAttribute]
        public string TEL { get; set; }
    }

}
