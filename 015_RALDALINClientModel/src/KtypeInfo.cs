namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Storage (warehouse position) record. ParID links to the parent and Soncount holds the child
    /// count; it also carries its customer-type link.
    /// </summary>
    public class KtypeInfo
    {
        /// <summary>
        /// 仓位编号
        /// </summary>
        public string Krec { get; set; }

        /// <summary>
        /// 仓位ID
        /// </summary>
        public string KtypeID { get; set; }

        /// <summary>
        /// 拼音码
        /// </summary>
        public string KUserCode { get; set; }

        /// <summary>
        /// 仓位名称
        /// </summary>
        public string KFullName { get; set; }

        /// <summary>
        /// 子集
        /// </summary>
        public int Soncount { get; set; }

        /// <summary>
        /// 上级ID
        /// </summary>
        public string ParID { get; set; }

        /// <summary>
        /// The customer-type link and cargo id for this storage position.
        /// </summary>
        public string SId { get; set; }

        public string StypeID { get; set; }

        public string StypeNo { get; set; }

        public string StypeName { get; set; }

        public string CargoId { get; set; }
    }
}
