/*
 * Extends the order detail result with a product id, color id and size id as strings and a bill
 * type as an integer.
 */
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ
{
    public class FZOrderDetail: OrderDetailResult
    {
        public string PtypeId { get; set; }
        public int BillType { get; set; }
        public string ColorId { get; set; }
        public string SizeId { get; set; }      
    }
}
