using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Report;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 统计报表
    /// </summary>
    public class RaldalinReportDal : InterFace.RaldalinReportDal
    {
    }
}
