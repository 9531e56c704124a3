using RALDALIN.Client.Infrastructure;
using System.Data.Common;
using System.Data.SqlClient;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// One report row per salesperson; every figure, including counts, totals and rank, is kept as
    /// a string, so callers must parse before summing or sorting, since text order misranks values
    /// like "10" and "9".
    /// </summary>
    public class ReportGetEmpSalesPerformanceResult
    {
        /// <summary>
        /// 员工id
        /// </summary>
        public string empId { get; set; }
        /// <summary>
        /// 员工编号
        /// </summary>
        public string empNo { get; set; }
        /// <summary>
        /// 员工姓名
        /// </summary>
        public string empName { get; set; }
        /// <summary>
        /// 员工销售数量
        /// </summary>
        public string empSalesNum { get; set; }
        /// <summary>
        /// 员工销售总额
        /// </summary>
        public string empSalesTotal { get; set; }
        /// <summary>
        /// 员工开单单数
        /// </summary>
        public string empBillNum { get; set; }
        /// <summary>
        /// 排名
        /// </summary>
        public string sortNum { get; set; }
    }
}
