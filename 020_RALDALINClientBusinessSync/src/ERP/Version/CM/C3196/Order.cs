namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 订单
    /// </summary>
    public class Order : C9196.Order
    {
    }
}
