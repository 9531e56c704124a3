/*
 * Product parameter object in which every field is a string, including the price, the enable flag,
 * the shelf-life days and the lower stock limit, so the caller formats numbers and flags before
 * serialization.
 */
namespace RALDALIN.SDK.SELDAZO.ModelParam
{
    public class WMSParamProductInfoAdd
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string RelationCode { get; set; }
        public string productModel { get; set; }
        /// <summary>
        /// The consignor and the provider are each given by an id, a code and a name, and nothing
        /// here keeps those three values consistent.
        /// </summary>
        public string Consignor_Id { get; set; }
        public string ConsignorCode { get; set; }
        public string CongnorName { get; set; }
        public string Provider_Id { get; set; }
        public string ProviderCode { get; set; }
        public string ProviderShortName { get; set; }
        public string ImageList { get; set; }
        public string Enable { get; set; }
        public string PurchasePrice { get; set; }
        public string ProductSpec { get; set; }
        public string Brand_Id { get; set; }
        public string BrandName { get; set; }
        public string SmallUnit { get; set; }
        public string ShelfLifeDay { get; set; }
        public string ProductDesc { get; set; }
        public string StorageLower { get; set; }

    }
}
