using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 品牌信息
    /// </summary>
    [DataContract()]
    public class CategoryInfo
    {
        /// <summary>
        /// 品牌ID
        /// </summary>
        [DataMember]
        public string id { get; set; }

        /// <summary>
        /// 父品牌ID
        /// </summary>
        [DataMember]
        public string parId { get; set; }

        /// <summary>
        /// 品牌编码
        /// </summary>
        [DataMember]
        public string code { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        [DataMember]
        public string name { get; set; }

        /// <summary>
        /// 是否有子结点
        /// </summary>
        [DataMember]
        public bool hasChild { get; set; }
    }
}
