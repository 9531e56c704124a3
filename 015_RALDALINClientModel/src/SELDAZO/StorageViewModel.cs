namespace RALDALIN.Client.Model.SELDAZO
{
    /// <summary>
    /// 仓库视图
    /// </summary>
    public class StorageViewModel
    {
        /// <summary>
        /// 标识
        /// </summary>
        public string Storage_Id { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string StorageCode { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string StorageName { get; set; }
    }
}
