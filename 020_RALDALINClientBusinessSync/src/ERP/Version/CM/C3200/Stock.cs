namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 库存计算
    /// </summary>
    public class Stock : C9200.Stock
    {
    }
}
