namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 采购订单
    /// </summary>
    public class Buy : C9200.Buy
    {
    }
}
