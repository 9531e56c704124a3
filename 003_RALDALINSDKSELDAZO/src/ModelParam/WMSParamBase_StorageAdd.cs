/*
 * Storage parameter object whose fields, the id included, are all strings, so callers format any
 * numeric value before it is serialized.
 */
namespace RALDALIN.SDK.SELDAZO.ModelParam
{
    /// <summary>
    /// 仓库传递参数
    /// </summary>
    public class WMSParamBase_StorageAdd
    {
        public string Storage_Id { get; set; }
        public string StorageCode { get; set; }
        public string StorageName { get; set; }
        public string StorageUrl { get; set; }
        public string StorageAddress { get; set; }
    }

}
