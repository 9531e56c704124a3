using RALDALIN.SDK.BelvaLix.Enum;
using System.Runtime.Serialization;

namespace RALDALIN.SDK.BelvaLix.Model
{
    /// <summary>
    /// 订单状态返回结果
    /// </summary>
    [DataContract]
    public class OrderStatusResult : IBaseApiResult
    {
        /// <summary>
        /// 订单状态
        /// </summary>
        [DataMember(Name = "state")]
        public string State { get; set; }

        /// <summary>
        /// 接口返回结果
        /// </summary>
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        [DataMember(Name = "code")]
        public CodeEnum Code { get; set; }

        /// <summary>
        /// 结果说明
        /// </summary>
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
