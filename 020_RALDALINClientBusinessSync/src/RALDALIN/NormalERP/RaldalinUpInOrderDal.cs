using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Serializers;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpApi.UpdateOrder;

using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 更新入库单
    /// </summary>
    public class RaldalinUpInOrderDal : InterFace.RaldalinUpInOrderDal
    {
    }
}
