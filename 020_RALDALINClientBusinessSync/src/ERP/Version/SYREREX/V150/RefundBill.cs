/*
 * Declares RefundBill, reusing HH.Base.RefundBill with no added members.
 */
using HHRefundBill = RALDALIN.Client.Business.Sync.ERP.Version.HH.Base.RefundBill;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SYREREX.V150
{
    public class RefundBill : HHRefundBill
    {

    }

}
