/*
 * Adds a page index and a page size to the shop-scoped base request.
 */
namespace RALDALIN.Client.Model
{
    public class BasePageRequest:BaseRequest
    {
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }
}
