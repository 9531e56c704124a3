namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET175
{
    /// <summary>
    /// 商品表结构
    /// </summary>
    public class Product : CMSQIIV175.Product
    {

    }
}
