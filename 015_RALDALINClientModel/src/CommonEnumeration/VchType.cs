namespace RALDALIN.Client.Model.CommonEnumeration
{
    /// <summary>
    /// Voucher types written into the bill XML (Vchtype attribute).
    /// </summary>
    public enum A_VchType
    {
        /// <summary>
        /// 收款单
        /// </summary>
        CollectionListNew = 4
    }

    /// <summary>
    /// Voucher types passed to the bill-saving procedure (nVchtype).
    /// </summary>
    public enum N_VchType
    {
        /// <summary>
        /// 收款单
        /// </summary>
        CollectionListNew = 4
    }
}
