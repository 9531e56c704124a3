namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    /// <summary>
    /// 订单
    /// 3205版本(返回mall)
    /// </summary>
    public class Order : C9205.Order
    {
    }
}
