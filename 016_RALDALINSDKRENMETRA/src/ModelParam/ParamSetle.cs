/*
 * One payment row for the settle lists of the bill requests: an account code and name, a total,
 * and the freedom custom slots.
 */
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamSetle
    {
        public string ausercode { get; set; }
        public string afullname { get; set; }
        /// <summary>
        /// total is decimal here, while the receipt's gather row, which has the same account
        /// fields, stores total as a double.
        /// </summary>
        public decimal total { get; set; }
        public string freedom01 { get; set; }
        public string freedom02 { get; set; }
        public string freedom03 { get; set; }
        public string freedom04 { get; set; }
        public string freedom05 { get; set; }
        public string freedom06 { get; set; }
        public string freedom07 { get; set; }
        public string freedom08 { get; set; }
        public string freedom09 { get; set; }
        public string freedom10 { get; set; }
        public string freedom11 { get; set; }
        public string freedom12 { get; set; }
        public string freedom13 { get; set; }
        /// <summary>
        /// freedom14 to 16 are decimal here but int in the receipt row types, so a fractional value
        /// is lost when it moves between them.
        /// </summary>
        public decimal freedom14 { get; set; }
        public decimal freedom15 { get; set; }
        public decimal freedom16 { get; set; }
        public int freedomdatedif { get; set; }
    }
}
