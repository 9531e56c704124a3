namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 资产负债表结果对象
    /// </summary>
    public class ReportGetBalanceSheetResult : ReportAtypeBaseTree
    {
    }
}
