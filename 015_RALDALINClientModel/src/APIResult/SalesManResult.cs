/*
 * Holds a paged salesman list with string paging counters, shaped like EmployeeResult but with its
 * entries under a property named List.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class SalesManResult
    {
        public string total { get; set; }
        public string pageSize { get; set; }
        public string pageCount { get; set; }
        public string currentPage { get; set; }
        public List<SalesManModel> List { get; set; }
    }

    public class SalesManModel
    {
        public string salesmanID { get; set; }

        public string salesmanNo { get; set; }

        /// <summary>
        /// 业务员名称
        /// </summary>
        public string salesmanName { get; set; }

        public string mobile { get; set; }

        public string description { get; set; }

        /// <summary>
        /// A string flag, not a bool; its allowed values are not fixed here.
        /// </summary>
        public string isDisable { get; set; }
    }
}
