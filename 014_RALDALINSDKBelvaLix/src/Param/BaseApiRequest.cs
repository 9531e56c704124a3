using RALDALIN.SDK.BelvaLix.Model;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 同一的请求参数基类
    /// </summary>
    public class BaseApiRequest:IBaseApiRequest
    {
        /// <summary>
        /// 授权码
        /// </summary>
        public string Appkey { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public string TimeStamp { get; set; }
        /// <summary>
        /// 要请求的数据
        /// </summary>
        public string Data { get; set; }
        /// <summary>
        /// 签名：md5(timestamp+data+password)
        /// </summary>
        public string Sign { get; set; }
    }

    /// <summary>
    /// The envelope serialized as the "data" field. The receiver routes it by InterfaceType.
    /// </summary>
    public class BaseData<T> : IBaseData<T>
    {
        /// <summary>
        /// 易BaseERP“网上销售”的接口类型
        /// </summary>
        public string InterfaceType { get; set; }
        /// <summary>
        /// 易BaseERP的ERP：Easgraph
        /// </summary>
        public string ReceivingSystemIdentification { get; set; }
        /// <summary>
        /// 易BaseERP的“网上销售”的相应接口数据
        /// </summary>
        public T InterfaceData { get; set; }
    }
}
