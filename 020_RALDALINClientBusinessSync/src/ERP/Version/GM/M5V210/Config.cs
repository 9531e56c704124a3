/*
 * Reuses the M7V210 Config unchanged and declares no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M5V210
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210.Config
    {

    }
}
