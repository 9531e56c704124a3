/*
 * Empty subclass; every Price member comes from Base.Price.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170
{
    public class Price : Base.Price
    {

    }
}
