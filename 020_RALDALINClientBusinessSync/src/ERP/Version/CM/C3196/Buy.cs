namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 采购订单
    /// </summary>
    public class Buy : C9196.Buy
    {
    }
}
