namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 部门信息
    /// </summary>
    public class StypeInfo
    {
        /// <summary>
        /// 记录Id
        /// </summary>
        public int Srec { get; set; }

        /// <summary>
        /// 部门Id
        /// </summary>
        public string StypeID { set; get; }
        /// <summary>
        /// 编码
        /// </summary>
        public string SUserCode { set; get; }
        /// <summary>
        /// 名称
        /// </summary>
        public string SFullName { set; get; }
        /// <summary>
        /// 下级数量
        /// </summary>
        public int Soncount { set; get; }

        /// <summary>
        /// 父级Id
        /// </summary>
        public string ParID { set; get; }
        /// <summary>
        /// 是否被选择
        /// </summary>
        public bool IsSelect { get; set; }
    }
}
