/*
 * Takes all Order behaviour from the A8 base class unchanged.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V395
{
    public class Order : A8.Base.Order
    {
    }
}
