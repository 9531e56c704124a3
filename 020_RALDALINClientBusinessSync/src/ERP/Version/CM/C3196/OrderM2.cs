namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196
    /// 订单异常
    /// </summary>
    public class OrderM2 : C9196.OrderM2
    {
    }
}
