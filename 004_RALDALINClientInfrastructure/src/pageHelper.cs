/*
 * Paging helpers as extension methods on int: a page count found by rounding up, and the
 * zero-based offset of a page's first record.
 */
namespace RALDALIN.Client.Infrastructure
{
    public static class pageHelper
    {
        /// <summary>
        /// 计算页数
        /// </summary>
        /// <param name="total">总记录数</param>
        /// <param name="pageSize">每页显示记录数</param>
        /// <returns>总页数</returns>
        public static int getPageCount(this int total, int pageSize)
        {
            // Integer division, then one more page for any remainder: 25 records at 10 per page
            // gives 2, then 3. A pageSize of zero throws DivideByZeroException.
            int pageCount = total / pageSize;
            if (total % pageSize != 0)
            {
                pageCount++;
            }
            return pageCount;
        }

        /// <summary>
        /// 计算分页开始位置
        /// </summary>
        /// <param name="page">当前页数</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns></returns>
        public static int getStart(this int page, int pageSize)
        {
            // Page numbers below 1 are treated as page 1; page 3 at 10 per page starts at offset
            // 20.
            page = page < 1 ? 1 : page;
            int start = (page - 1) * pageSize;
            return start;
        }

    }
}
