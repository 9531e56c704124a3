namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// uploadType of the Raldalin_GetUnSyncProduct procedure (0 products to add, 1 to update,
    /// 2 the child products listed page by page).
    /// </summary>
    public enum UploadTypeEnmu
    {
        ChildProduct = 2
    }
}
