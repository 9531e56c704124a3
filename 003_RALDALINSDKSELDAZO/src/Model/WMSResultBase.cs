/*
 * Reply envelope for all CJLWMSSDK calls except the product searches: result flag, msg and typed
 * data.
 */
namespace RALDALIN.SDK.SELDAZO.Model
{
    /// <summary>
    /// 基础返回
    /// </summary>
    public class WMSResultBase<T>
    {
        public bool result { get; set; }

        public string msg { get; set; }

        public T data { get; set; }
    }
}
