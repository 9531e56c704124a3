/*
 * Holds a paged employee list whose paging counters are strings rather than ints as in the bill
 * results, so they must be parsed before any page arithmetic.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class EmployeeResult
    {
        public string total { get; set; }
        public string pageSize { get; set; }
        public string pageCount { get; set; }
        public string currentPage { get; set; }
        public List<EmployeeModel> employeeList { get; set; }
    }

    public class EmployeeModel
    {
        public string employeeID { get; set; }

        public string employeeNo { get; set; }

        public string employeeName { get; set; }

        public string mobile { get; set; }

        public string description { get; set; }

        /// <summary>
        /// A string flag, not a bool; its allowed values are not fixed here.
        /// </summary>
        public string isDisable { get; set; }
    }
}
