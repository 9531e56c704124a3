namespace RALDALIN.Client.Model
{
    /// <summary>
    /// ERP bill types (VchType) the WMS callbacks record.
    /// </summary>
    public enum ERP_VCHTYPE
    {
        /// <summary>
        /// 盘点单: stored as the stock adjustment type (库存调整 300) whose name it carries
        /// </summary>
        CheckVouch = 300
    }
}
