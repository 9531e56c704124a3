using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180
{
    /// <summary>
    /// 商品表结构
    /// </summary>
    public class Product : CMSQIIV175.Product
    {

    }
}
