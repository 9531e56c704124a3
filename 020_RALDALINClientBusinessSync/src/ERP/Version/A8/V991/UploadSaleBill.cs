/*
 * Reuses the V99 UploadSaleBill behaviour unchanged for V991.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class UploadSaleBill : V99.UploadSaleBill
    {
    }
}
