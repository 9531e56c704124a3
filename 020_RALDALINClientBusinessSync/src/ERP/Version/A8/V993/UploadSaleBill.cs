/*
 * Reuses the V992 upload of sales bills unchanged for this version.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class UploadSaleBill : V992.UploadSaleBill
    {
    }
}
