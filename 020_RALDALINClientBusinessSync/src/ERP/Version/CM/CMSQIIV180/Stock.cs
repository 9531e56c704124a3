using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180
{
    /// <summary>
    /// 库存
    /// </summary>
    public class Stock : CMSQIIV175.Stock
    {

    }
}
