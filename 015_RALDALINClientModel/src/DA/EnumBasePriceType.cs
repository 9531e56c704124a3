namespace RALDALIN.Client.Model.DA
{
    /// <summary>
    /// Price type indexes of the shop's price settings that need their own handling
    /// (AveCostPrice: the cost price, read from the product row for the base unit only).
    /// </summary>
    public enum EnumBasePriceType
    {
        AveCostPrice = 2
    }
}
