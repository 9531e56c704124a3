/*
 * Holds ten preset sale price slots for one Ecshop SKU, linked to a product relation row by
 * ProductRelationsID. The slots are fixed members, so unset ones stay at the decimal default of 0.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinProductPrice
    {
        public int ID { get; set; }

        public int ProductRelationsID { get; set; }

        public string EcshopSkuID { get; set; }

        public decimal PreSalePrice1 { get; set; }

        public decimal PreSalePrice2 { get; set; }

        public decimal PreSalePrice3 { get; set; }

        public decimal PreSalePrice4 { get; set; }

        public decimal PreSalePrice5 { get; set; }

        public decimal PreSalePrice6 { get; set; }

        public decimal PreSalePrice7 { get; set; }

        public decimal PreSalePrice8 { get; set; }

        public decimal PreSalePrice9 { get; set; }

        public decimal PreSalePrice10 { get; set; }
    }
}
