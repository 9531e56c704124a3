/*
 * Element of the consignor list that GetConsignorList returns inside data.
 */
namespace RALDALIN.SDK.SELDAZO.Model
{
    public class WMSConsignor
    {
        public string consignor_Id { get; set; }
        public string consignorCode { get; set; }
        public string consignorName { get; set; }

    }
}
