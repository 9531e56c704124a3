namespace RALDALIN.SDK.SymeVia.Param
{
    /// <summary>
    /// 通用请求参数
    /// </summary>
    public class SymeViaBaseParam<T>
    {
        /// <summary>
        /// 请求内容
        /// </summary>
        public T items { get; set; }
    }
}
