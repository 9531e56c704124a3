namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET180
{
    /// <summary>
    /// 商品表结构
    /// </summary>
    public class Product : CMSQIIV180.Product
    {

    }
}
