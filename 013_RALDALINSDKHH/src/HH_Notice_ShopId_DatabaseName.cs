namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 下发门店ID和门店标识的关系
    /// </summary>
    public class HH_Notice_ShopId_DatabaseName
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 门店ID
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 下发账套名称
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// 记录产生时间
        /// </summary>
        public string CreateTime { get; set; }
    }
}
