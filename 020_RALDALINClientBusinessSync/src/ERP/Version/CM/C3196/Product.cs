namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 商品
    /// </summary>
    public class Product : C9196.Product
    {

    }
}
