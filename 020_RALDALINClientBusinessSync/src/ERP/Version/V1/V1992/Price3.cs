using System;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1992
{
    /// <summary>
    /// 同步商品中心商品价格(退货为负数价格)
    /// </summary>
    public class Price3 : A8.V992.Price3
    {
    }
}
