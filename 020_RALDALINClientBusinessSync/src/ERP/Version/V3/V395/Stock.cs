/*
 * Takes all Stock behaviour from the A8 base class unchanged.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V395
{
    public class Stock : A8.Base.Stock
    {
    }
}
