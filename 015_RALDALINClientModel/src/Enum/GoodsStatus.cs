namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Status of a bill line (PStutas): 0 正常, 1 赠品 (2 返修, 3 换货 in the ERP).
    /// </summary>
    public enum GoodsStatus
    {
        正常 = 0,
        赠品 = 1
    }
}
