namespace RALDALIN.Client.Model.DatabaseModel
{
    /// <summary>
    /// ERP voucher types (Vchtype).
    /// </summary>
    public enum VchType
    {
        /// <summary>
        /// 收款单
        /// </summary>
        MK_COL = 4
    }
}
