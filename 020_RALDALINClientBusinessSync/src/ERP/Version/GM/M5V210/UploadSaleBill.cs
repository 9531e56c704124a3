/*
 * Reuses the M7V210 UploadSaleBill unchanged and declares no members.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M5V210
{
    public class UploadSaleBill : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210.UploadSaleBill
    {

    }
}
