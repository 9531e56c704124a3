namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3205
{
    /// <summary>
    /// 3205版本(返回mall)
    /// 库存计算
    /// </summary>
    public class Stock : C9205.Stock
    {
    }
}
