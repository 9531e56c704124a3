using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    /// <summary>
    /// All payment batch behaviour is taken from the shared base.
    /// </summary>
    public class RaldalinPaymentJobbatchDal : InterFace.RaldalinPaymentJobbatchDal
    {
    }
}
