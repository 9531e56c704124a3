namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Error codes the WMS callbacks raise with WMSException when the ERP bill can't be written
    /// (positive, outside WMSException's reserved -1..-5, so the message goes out as given).
    /// </summary>
    public enum ERP_RESULT
    {
        /// <summary>
        /// 未知错误
        /// </summary>
        UnKnow = 1,
        /// <summary>
        /// 生成单据错误
        /// </summary>
        CreateBillError = 2
    }
}
