/*
 * One page of a paged query result, with the page count worked out from count and pagesize on
 * first read.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model
{
    public class QueryListResult<T>
    {
        /// <summary>
        /// Filled once and then kept, so changing count or pagesize afterwards does not recompute
        /// it unless pagecount is set again.
        /// </summary>
        private int? _pagecount;

        public List<T> list { get; set; }

        public int count { get; set; }

        public int pagesize { get; set; }

        public int pagecount
        {
            get
            {
                if (!_pagecount.HasValue)
                {
                    if (pagesize > 0)
                    {
                        // Rounds up: count 25 with pagesize 10 gives 2 with remainder 5, so 3
                        // pages; count 20 gives exactly 2.
                        int pages = count / pagesize;
                        if (count % pagesize != 0)
                        {
                            pages++;
                        }
                        _pagecount = pages;
                    }
                    else
                    {
                        // A zero or negative pagesize gives 0 pages instead of dividing by zero.
                        _pagecount = 0;
                    }
                }
                return _pagecount.Value;
            }
            set
            {
                _pagecount = value;
            }
        }

        public int pageindex { get; set; }
    }
}
