namespace RALDALIN.Client.Model
{
    /// <summary>
    /// The ERP's order bill types, kept in DlyNdxOrder (7 and 8); they are posted (draft 0) only
    /// once checked.
    /// </summary>
    public enum Enum_VchType
    {
        Quotation = 7,
        Order = 8
    }
}
