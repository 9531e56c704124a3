namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Which products a product upload query returns; the unsynced-product procedure takes it as
    /// its uploadType argument (0 products to add, 1 to update, ChildProduct: the product pages of Product2).
    /// </summary>
    public enum UploadTypeEnmu
    {
        ChildProduct = 2
    }
}
