/*
 * Element of the storage list that GetStorageList returns inside data.
 */
namespace RALDALIN.SDK.SELDAZO.Model
{
    public class StorageResult
    {
        public string storage_Id { get; set; }
        public string storageCode { get; set; }
        public string storageName { get; set; }
    }
}
