namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    /// <summary>
    /// 订单异常
    /// 3205
    /// </summary>
    public class OrderM2 : C9205.OrderM2
    {
    }
}
