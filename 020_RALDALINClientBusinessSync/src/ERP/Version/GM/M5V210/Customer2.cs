/*
 * Reuses the M7V210 Customer2 unchanged and declares no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M5V210
{
    public class Customer2 : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210.Customer2
    {

    }
}
