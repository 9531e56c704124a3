namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3196
{
    /// <summary>
    /// 3196版本(直运账套)
    /// 库存计算
    /// </summary>
    public class Stock : C9196.Stock
    {
    }
}
