using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    /// <summary>
    /// Declares no members; every call uses the inherited InterFace.RaldalinBuyJobbatchDal code.
    /// </summary>
    public class RaldalinBuyJobbatchDal : InterFace.RaldalinBuyJobbatchDal
    {

    }
}
