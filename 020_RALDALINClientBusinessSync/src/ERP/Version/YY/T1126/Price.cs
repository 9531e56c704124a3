using RALDALIN.Client.Business.Sync.ERP.Version.YY.T1;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1126
{
    /// <summary>
    /// 商品价格
    /// </summary>
    public class Price : T1.Price
    {
    }
}
