using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 外部单号
    /// </summary>
    public class RaldalinWmsBillCodeDal : InterFace.RaldalinWmsBillCodeDal
    {
    }
}
