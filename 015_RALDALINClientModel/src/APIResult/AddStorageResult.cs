/*
 * Wraps a single storageID string as a result object.
 */
namespace RALDALIN.Client.Model.APIResult
{
    public class AddStorageResult
    {
        public string storageID { set; get; }
    }
}
