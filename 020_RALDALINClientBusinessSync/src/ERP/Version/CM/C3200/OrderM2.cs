namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 订单异常
    /// 3200
    /// </summary>
    public class OrderM2 : C9200.OrderM2
    {
    }
}
