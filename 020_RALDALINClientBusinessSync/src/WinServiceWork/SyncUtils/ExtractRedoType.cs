namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    /// <summary>
    /// 重提类型（ErpExtractRedoParam.redoType）
    /// </summary>
    public enum ExtractRedoType
    {
        /// <summary>
        /// 以单据为维度同步到中间表
        /// </summary>
        ExtractOrder = 1,

        /// <summary>
        /// 以货品为维度同步到中间表
        /// </summary>
        ExtractStock = 2
    }
}
