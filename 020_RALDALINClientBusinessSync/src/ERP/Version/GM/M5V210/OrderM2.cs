/*
 * Reuses the M7V210 OrderM2 unchanged and declares no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M5V210
{
    public class OrderM2 : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210.OrderM2
    {

    }
}
