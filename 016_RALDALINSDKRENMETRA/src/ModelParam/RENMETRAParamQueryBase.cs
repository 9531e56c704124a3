namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Paging and date range for queries. Dates are year-month-day strings.
    /// </summary>
    public class RENMETRAParamQueryBase
    {
        //pagesizestring 每页条数
        //pageindexstring 页码
        //datebeginstring 查询起始时间（年-月-日）
        //dateendstring 查询截止时间（年-月-日）
        public int PageSize { get; set; } =0;
        /// <summary>
        /// Both values default to 0 when the caller leaves them unset.
        /// </summary>
        public int PageIndex { get; set; } =0;
        public string BeginDate { get; set; }
        public string EndDate { get; set; }

    }
}
