/*
 * Reuses the M7V210 Price3 unchanged and declares no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M5V210
{
    public class Price3 : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210.Price3
    {

    }
}
