namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 分页查询列表比对
    /// </summary>
    public class PageListModleEntity
    {
        #region Model
        /// <summary>
        /// Paging figures as returned. total counts all rows, and list holds only the current page.
        /// </summary>
        public int pageSize { get; set; }
        public int pageCount { get; set; }
        public int pageIndex { get; set; }
        public int total { get; set; }

        /// <summary>
        /// 查询列表
        /// </summary>
        public object list { get; set; }

        /// <summary>
        /// 备用字段1
        /// </summary>
        public string ext1 { get; set; }
        /// <summary>
        /// 备用字段2
        /// </summary>
        public string ext2 { get; set; }
        /// <summary>
        /// 备用字段3
        /// </summary>
        public string ext3 { get; set; }
        /// <summary>
        /// 备用字段4
        /// </summary>
        public string ext4 { get; set; }
        /// <summary>
        /// 备用字段5
        /// </summary>
        public string ext5 { get; set; }
        #endregion
    }

}
