using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    /// <summary>
    /// An empty subclass, so all behaviour is inherited from InterFace.RaldalinBuyDal.
    /// </summary>
    public class RaldalinBuyDal : InterFace.RaldalinBuyDal
    {
    }
}
