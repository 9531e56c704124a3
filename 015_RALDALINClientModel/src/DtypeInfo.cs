namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Department record. ParID links to the parent, and Soncount holds the number of children.
    /// </summary>
    public class DtypeInfo
    {
        /// <summary>
        /// 部门编号
        /// </summary>
        public string Drec { get; set; }

        /// <summary>
        /// 部门ID
        /// </summary>
        public string DtypeID { get; set; }

        /// <summary>
        /// 拼音码
        /// </summary>
        public string DUserCode { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string DFullName { get; set; }

        /// <summary>
        /// 子集
        /// </summary>
        public int Soncount { get; set; }

        /// <summary>
        /// 上级ID
        /// </summary>
        public string ParID { get; set; }
    }
}
