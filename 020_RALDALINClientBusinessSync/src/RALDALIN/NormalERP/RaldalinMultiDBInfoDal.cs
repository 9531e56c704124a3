using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 主动取数据接口
    /// </summary>
    public class RaldalinMultiDBInfoDal : InterFace.RaldalinMultiDBInfoDal
    {
    }
}
