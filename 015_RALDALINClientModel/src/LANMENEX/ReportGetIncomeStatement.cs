/*
 * Income statement report request (level, zero-row switch, time range) and result rows based on
 * ReportAtypeBaseTree.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALDALIN.Client.Model.LANMENEX
{
    public class ReportGetIncomeStatement
    {
        public int level { get; set; }
        public  int showZero { get; set; }
        public string startTime { get; set; }

        public string endTime { get; set; }

    }
    /// <summary>
    /// Adds typeCode to the fields inherited from ReportAtypeBaseTree.
    /// </summary>
    public class ReportGetIncomeStatementResult : ReportAtypeBaseTree
    {
        public string typeCode { get; set; }

    }
}
