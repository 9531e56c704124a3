/*
 * Paged query filter that adds reason type, ERP customer code and name, and a sync-task flag.
 */
namespace RALDALIN.Client.Model.QueryParam
{
    public class GetCustomerCanNotQuery : QueryPageParam
    {
        public string ReasonType { get; set; }
        public string ErpCustomerNo { get; set; }
        public string ErpCustomerName { get; set; }
        public bool isSyncTask { get; set; }
    }
}
