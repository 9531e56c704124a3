namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 招商资料同步 操作请求实体
    /// </summary>
    public class ErpPtypeSyncOperation
    {
        /// <summary>
        /// 操作码
        /// </summary>
        public int OperationType { get; set; }

        /// <summary>
        /// ErpPtId
        /// </summary>
        public string ErpProductId { get; set; } = "";       
    }
}
