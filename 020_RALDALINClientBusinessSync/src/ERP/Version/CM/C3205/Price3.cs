namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    /// <summary>
    /// 3205版本返回mall
    /// 商品
    /// </summary>
    public class Price3 : C9205.Price3
    {
    }
}
