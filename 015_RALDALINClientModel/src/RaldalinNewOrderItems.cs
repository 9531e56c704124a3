/*
 * One line of an order, tied to it by orderID and shopID. It keeps qty and a separate erpQty, both
 * decimal so fractional amounts survive, alongside price, total and goods ids.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinNewOrderItems
    {
        public int ID { get; set; }
        public int shopID { get; set; }
        public  string orderID { get; set; }
        public  string itemID { get; set; }
        public  string productNo { get; set; }
        public  string productName { get; set; }
        public  decimal qty { get; set; }
        public decimal erpQty { get; set; }
        public  decimal price { get; set; }
        public  decimal total { get; set; }
        public string goodsID { get; set; }
        public  int goodsType { get; set; }
        public int goodsOwnerID { get; set; }
    }
}
