using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1991
{
    /// <summary>
    /// 同步商品中心商品价格
    /// </summary>
    public class Price : A8.V991.Price
    {
    }
}
