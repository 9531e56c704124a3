/*
 * Reuses the M7V210 WLZ unchanged and declares no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M5V210
{
    public class WLZ : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210.WLZ
    {

    }
}
