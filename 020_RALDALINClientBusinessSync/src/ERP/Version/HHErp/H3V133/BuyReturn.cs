/*
 * Reuses V133 BuyReturn behaviour under the H3V133 namespace, with no added members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133
{
    public class BuyReturn : HH.V133.BuyReturn
    {

    }
}
