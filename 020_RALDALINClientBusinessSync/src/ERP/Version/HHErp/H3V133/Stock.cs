/*
 * Reuses V133 Stock behaviour under the H3V133 namespace, with no added members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133
{
    public class Stock : HH.V133.Stock
    {

    }
}
