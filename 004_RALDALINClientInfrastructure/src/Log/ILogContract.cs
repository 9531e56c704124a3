using System.ServiceModel;

namespace RALDALIN.Client.Infrastructure.Log
{
    /// <summary>
    /// 日志服务契约接口
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(LogParams))]
    public interface ILogContract
    {
        /// <summary>
        /// 记录WCF日志
        /// </summary>
        /// <param name="parameters">写日志相关参数</param>
        [OperationContract(IsOneWay = true)]
        void WriteLog(LogParams parameters);
    }
}
