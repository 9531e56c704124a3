namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 品牌渠道对应关系类型
    /// </summary>
    public class RaldalinOwnerRelations
    {
        /// <summary>
        /// Erp品牌
        /// </summary>
        public string ErpOwnerName { get; set; }
        /// <summary>
        /// 品牌渠道
        /// </summary>
        public string EcOwnerName { get; set; }
    }
}
