/*
 * Inherits Price3 from V132, not V133, and adds no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133
{
    public class Price3 : HH.V132.Price3
    {

    }
}
