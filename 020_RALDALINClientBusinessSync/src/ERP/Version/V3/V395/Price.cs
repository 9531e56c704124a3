/*
 * Takes all Price behaviour from the A8 base class unchanged.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V395
{
    public class Price : A8.Base.Price
    {
    }
}
