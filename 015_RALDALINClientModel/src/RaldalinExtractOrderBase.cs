/*
 * Order header fields shared by the stored extract row and the upload form, with ERP and Ec
 * identities side by side.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinExtractOrderBase
    {
        public string ErpOrderId { get; set; }

        public string OrderTypeCode { get; set; }

        public string OrderType { get; set; }

        public string ErpOrderNo { get; set; }

        /// <summary>
        /// The Ec fields default to an empty string while the Erp fields start null, so an unset Ec
        /// value is "" rather than null.
        /// </summary>
        public string EcOrderNo { get; set; } = "";

        public string ErpUserId { get; set; }

        public string ErpUserCode { get; set; }

        public string ErpUserName { get; set; }

        public string EcUserId { get; set; } = "";

        public string EcUserCode { get; set; } = "";

        public string EcUserName { get; set; } = "";

        /// <summary>
        /// Bill date and times are kept as strings, so their format is whatever the producer wrote.
        /// </summary>
        public string BillDate { get; set; }

        public string BillCreateTime { get; set; }

        public string BillUpdateTime { get; set; }
    }
}
