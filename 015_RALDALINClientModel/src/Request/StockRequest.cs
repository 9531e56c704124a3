/*
 * Paged warehouse lookup filtered by warehouse full name.
 */
namespace RALDALIN.Client.Model.Request
{
    public class StockRequest : BasePageRequest
    {
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string FullName { get; set; }
    }
}
