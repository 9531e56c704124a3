/*
 * Data payload of AddWayBill replies, holding the waybill id as an int.
 */
namespace RALDALIN.SDK.SELDAZO.Model
{
    public class WMSResultModel
    {
        public int wayBill_Id { get; set; }
    }
}
