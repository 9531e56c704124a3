namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// 设置门店最后一次下单时间
    /// </summary>
    public class ParamStoreSetOrderLastTime
    {
        /// <summary>
        /// 门店Id
        /// </summary>
        public string sid { get; set; }
        /// <summary>
        /// 下单时间
        /// </summary>
        public string t { get; set; }
    }
}
