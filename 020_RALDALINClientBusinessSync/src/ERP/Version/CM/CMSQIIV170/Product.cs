namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170
{
    /// <summary>
    /// 商品表结构
    /// </summary>
    public class Product : Base.Product
    {

    }
}
