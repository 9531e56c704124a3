/*
 * Reuses the M7V210 Order unchanged and declares no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M5V210
{
    public class Order : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210.Order
    {

    }
}
