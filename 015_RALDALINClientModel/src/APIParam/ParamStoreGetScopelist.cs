namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// Paging for the scope list. Neither field has a default, so both start at 0 unless set.
    /// </summary>
    public class ParamStoreGetScopelist
    {
        /// <summary>
        /// 分页记录数
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; }
    }
}
