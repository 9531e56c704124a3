using System.Runtime.Serialization;

namespace RALDALIN.Client.Model.Price
{
    /// <summary>
    /// DataContract with no DataMember attributes, so DataContractSerializer writes none of these
    /// properties; Json.NET honours opt-in too.
    /// </summary>
    [DataContract()]
    public class PriceFieldConfig
    {
        /// <summary>
        /// 价格显示字段名索引
        /// </summary>
        public int RaldalinIndex { get; set; }

        /// <summary>
        /// Marks a fixed price column; the meaning is not enforced here.
        /// </summary>
        public bool IsFixed { get; set; }

        /// <summary>
        /// 价格类型id
        /// </summary>
        public string PriceTypeId { get; set; }

        /// <summary>
        /// 价格类型Name
        /// </summary>
        public string PriceTypeName { get; set; }

        /// <summary>
        /// 价格类型显示名称
        /// </summary>
        public string PriceTypeShowName { get; set; }
    }
}
