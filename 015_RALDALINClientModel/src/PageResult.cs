/*
 * Holds one page of synced results: the row, page-size and page counts, plus the payload of type
 * T.
 */
namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 同步 分页结果数据
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PageResult<T>
    {
        public int rowCount { get; set; }
        public int pageSize { get; set; }
        public int pageCount { get; set; }

        public T data { get; set; }
    }
}
