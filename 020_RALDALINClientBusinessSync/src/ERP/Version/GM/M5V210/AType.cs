/*
 * Reuses the M7V210 AType unchanged and declares no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M5V210
{
    public class AType : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210.AType
    {

    }
}
