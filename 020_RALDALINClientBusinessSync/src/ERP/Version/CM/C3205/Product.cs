namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    /// <summary>
    /// 3205版本(返回mall)
    /// 商品
    /// </summary>
    public class Product : C9205.Product
    {
    }
}
