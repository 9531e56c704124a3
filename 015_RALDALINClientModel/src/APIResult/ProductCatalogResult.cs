namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 商品目录返回对象
    /// </summary>
    public class ProductCatalogResult
    {
    }
}
