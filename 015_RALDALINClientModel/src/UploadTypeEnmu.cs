namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Which products a product upload query returns; the unsynced-product procedure takes it as
    /// its uploadType argument (ChildProduct: only leaf products).
    /// </summary>
    public enum UploadTypeEnmu
    {
        ChildProduct = 1
    }
}
