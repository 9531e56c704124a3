namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 订单
    /// </summary>
    public class Order : C9200.Order
    {
    }
}
