/*
 * Describes one record as a data contract whose string properties bind to Chinese-named keys, so a
 * DataContract serializer matches fields by those key names rather than by the C# property names.
 */
using System.Runtime.Serialization;

namespace RALDALIN.SDK.BelvaLix.Model
{
    /// <summary>
    /// Because the class carries DataContract, only members marked DataMember are read or written.
    /// </summary>
    [DataContract]
    public class BTypeResult
    {
        [DataMember(Name = "编号")]
        public string BTypeNo { get; set; }

        [DataMember(Name = "名称")]
        public string BTypeName { get; set; }
        [DataMember(Name = "电话")]

        public string Mobile { get; set; }
        [DataMember(Name = "法人代表")]
        public string OrgPeople { get; set; }

        [DataMember(Name = "企业类型")]
        public string OrgType { get; set; }

        [DataMember(Name = "销价")]
        public string PriceType { get; set; }

        [DataMember(Name = "经营许可证号")]
        public string JYXKZ { get; set; }

        /// <summary>
        /// Expiry dates and the create and update times are kept as raw strings, so callers parse
        /// any dates themselves.
        /// </summary>
        [DataMember(Name = "经营许可证有效期至")]
        public string JYXKZExpireDate { get; set; }

        [DataMember(Name = "营业执照号")]
        public string YYZZ { get; set; }

        [DataMember(Name = "营业执照有效期至")]
        public string YYZZExpireDate { get; set; }

        [DataMember(Name = "GSP证书号")]
        public string GSP { get; set; }

        [DataMember(Name = "GSP证书有效期至")]
        public string GSPExpireDate { get; set; }
        [DataMember(Name = "经营范围")]

        public string JYFW { get; set; }
         [DataMember(Name = "经营范围名称")]

        public string JYFWMC { get; set; }

        [DataMember(Name = "医疗机构执业许可证号")]
        public string YLJGZYXKZ { get; set; }

        [DataMember(Name = "医疗机构执业许可证号有效期至")]
        public string YLJGZYXKZExpireDate { get; set; }

        [DataMember(Name = "建档时间")]
        public string CreateTime { get; set; }

        [DataMember(Name = "修改时间")]
        public string UpdateTime { get; set; }

        /// <summary>
        /// Binds to the "_id" key, the only key here written in Latin letters.
        /// </summary>
        [DataMember(Name = "_id")]
        public string Id { get; set; }


    }
}
