using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;


namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    /// <summary>
    /// Empty body, so it behaves exactly like InterFace.RALDALINBuyLogDal.
    /// </summary>
    public class RALDALINBuyLogDal : InterFace.RALDALINBuyLogDal
    {
    }
}
