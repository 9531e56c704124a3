namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Adds shop product, barcode and category fields to a stock row for upload.
    /// </summary>
    public class RaldalinUploadExtractStock : RaldalinExtractStockBase
    {
        public string UnitBarCode { get; set; } = "";

        public string EcProductId { get; set; } = "";

        public string EcProductNo { get; set; } = "";

        public string EcProductName { get; set; } = "";

        public string ErpProductCategoryId { get; set; } = "";
    }
}
