/*
 * OrderM2 for this version adds nothing and inherits everything from T8V175.OrderM2.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V180
{
    public class OrderM2 : T8V175.OrderM2
    {

    }
}
