namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 商品
    /// </summary>
    public class Price3 : C9200.Price3
    {
    }
}
