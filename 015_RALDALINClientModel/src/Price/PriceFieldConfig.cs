using System.Runtime.Serialization;

namespace RALDALIN.Client.Model.Price
{
    /// <summary>
    /// DataContract with a DataMember attribute on each property, so DataContractSerializer writes these
    /// properties; Json.NET honours opt-in too.
    /// </summary>
    [DataContract()]
    public class PriceFieldConfig
    {
        /// <summary>
        /// 价格显示字段名索引
        /// </summary>
        [DataMember]
        public int RaldalinIndex { get; set; }

        /// <summary>
        /// Marks a fixed price column; the meaning is not enforced here.
        /// </summary>
        [DataMember]
        public bool IsFixed { get; set; }

        /// <summary>
        /// 价格类型id
        /// </summary>
        [DataMember]
        public string PriceTypeId { get; set; }

        /// <summary>
        /// 价格类型Name
        /// </summary>
        [DataMember]
        public string PriceTypeName { get; set; }

        /// <summary>
        /// 价格类型显示名称
        /// </summary>
        [DataMember]
        public string PriceTypeShowName { get; set; }
    }
}
