namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170
{
    /// <summary>
    /// 库存
    /// </summary>
    public class Stock : Base.Stock
    {

    }
}
