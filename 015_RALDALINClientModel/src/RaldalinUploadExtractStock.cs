using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Adds shop product, barcode and category fields to a stock row for upload.
    /// </summary>
    public class RaldalinUploadExtractStock : RaldalinExtractStockBase
    {
        /// <summary>
        /// The row as the RaldalinExtractStock that the ERP's extract keeps, copied member by member
        /// through JSON.
        /// </summary>
        public RaldalinExtractStock Copy()
        {
            return this.Copy<RaldalinExtractStock>();
        }

        public string UnitBarCode { get; set; } = "";

        public string EcProductId { get; set; } = "";

        public string EcProductNo { get; set; } = "";

        public string EcProductName { get; set; } = "";

        public string ErpProductCategoryId { get; set; } = "";
    }
}
