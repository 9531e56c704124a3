using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 请求重试返回
    /// </summary>
    public class RequestRedoResult : CoreAPIResult<bool>
    {
    }
}
