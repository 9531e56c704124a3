using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 电商订单更新后的WMS数据同步明细
    /// </summary>
    public class RaldalinUpdateEcOrderLogDal : InterFace.RaldalinUpdateEcOrderLogDal
    {
    }
}
