using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175
{
    /// <summary>
    /// 商品表结构
    /// </summary>
    public class Product : CMSQIIV170.Product
    {

    }
}
