/*
 * Generic page wrapper: one page of items plus page size, count, index and total.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    public class ApiPageResult<T>
    {  
        public int pageSize { get; set; }
        public int pageCount { get; set; }
        public int pageIndex { get; set; }

        public int total { get; set; }

        public List<T> list { get; set; }  
    }
}
