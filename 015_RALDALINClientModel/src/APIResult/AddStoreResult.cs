/*
 * Same shape as AddEmployeeResult, with storeId in place of employeeId.
 */
namespace RALDALIN.Client.Model.APIResult
{
    public class AddStoreResult
    {
        public string outId { set; get; }

        public string storeId { set; get; }

        public int state { set; get; }

        public string message { set; get; }
    }
}
