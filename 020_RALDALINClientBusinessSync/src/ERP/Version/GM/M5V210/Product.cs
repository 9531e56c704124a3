/*
 * Reuses the M7V210 Product unchanged and declares no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M5V210
{
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210.Product
    {

    }
}
