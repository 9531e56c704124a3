/*
 * Reuses the V99 UploadBuyBill behaviour unchanged for V991.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class UploadBuyBill : V99.UploadBuyBill
    {
    }
}
