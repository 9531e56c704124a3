namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200
    /// 商品
    /// </summary>
    public class Product2 : C9200.Product2
    {
    }
}
