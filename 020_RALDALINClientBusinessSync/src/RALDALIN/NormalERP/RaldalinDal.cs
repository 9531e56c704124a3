using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// 中间库操作dal
    /// </summary>
    public class RaldalinDal : InterFace.RaldalinDal
    {
    }
}
