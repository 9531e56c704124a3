using RALDALIN.SDK.BelvaLix.Enum;

namespace RALDALIN.SDK.BelvaLix.Model
{
    /// <summary>
    /// 接口返回结果基类
    /// </summary>
    public interface IBaseApiResult
    {
        /// <summary>
        /// 服务请求状态
        /// </summary>
        bool Success { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        CodeEnum Code { get; set; }

        /// <summary>
        /// 结果说明
        /// </summary>
        string Message { get; set; }
    }
}
