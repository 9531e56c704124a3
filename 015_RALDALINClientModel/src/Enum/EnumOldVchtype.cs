namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Bill types (VchType) of the ERP's older numbering.
    /// </summary>
    public enum EnumOldVchtype
    {
        /// <summary>
        /// 商品入库单: the purchase receipt into stock (采购入库, 34)
        /// </summary>
        SpRuKuD = 34
    }
}
