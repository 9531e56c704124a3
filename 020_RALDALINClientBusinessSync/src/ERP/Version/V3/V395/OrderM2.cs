/*
 * Takes all OrderM2 behaviour from the A8 base class unchanged.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V395
{
    public class OrderM2 : A8.Base.OrderM2
    {
    }
}
