/*
 * Empty subclass; every OrderM2 member comes from Base.OrderM2.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170
{
    public class OrderM2 : Base.OrderM2
    {

    }
}
