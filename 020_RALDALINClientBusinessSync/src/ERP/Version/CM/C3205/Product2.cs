namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    /// <summary>
    /// 3205
    /// 商品
    /// </summary>
    public class Product2 : C9205.Product2
    {
    }
}
