/*
 * Response envelope with success flag, numeric code and message; the generic subclass adds a typed
 * data payload.
 */
namespace RALDALIN.SDK.SymeVia.Result
{
    /// <summary>
    /// 调用接口请求响应结果
    /// </summary>
    public class SymeViaBaseResult
    {
        public bool success { get; set; }

        public int code { get; set; }
       
        public string message { get; set; }
    }

    public class SymeViaBaseResult<T> : SymeViaBaseResult
    {
        public T data { get; set; }
    }
}
