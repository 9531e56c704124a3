/*
 * Maps the two utility bill kinds to the values 0 and 1.
 */
namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// #### 单据类型
    /// </summary>
    public enum UtilityTypeEnum
    {
        UtilityBIll = 0,
        UtilityCashBill = 1
    }
}
