using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 调拨单批次
    /// </summary>
    public class RaldalinABillJobbatchDal : InterFace.RaldalinABillJobbatchDal
    {
    }
}
