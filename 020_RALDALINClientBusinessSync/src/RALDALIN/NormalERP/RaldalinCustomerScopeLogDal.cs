using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 查询客户配送范围操作Dal
    /// </summary>
    public class RaldalinCustomerScopeLogDal : InterFace.RaldalinCustomerScopeLogDal
    {
    }
}
