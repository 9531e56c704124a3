/*
 * Pairs a creation date, held as a string, with a customer count.
 */
namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来单位新增时间
    /// </summary>
   public class BtypeCreateDateCount
    {
       public string CreateDate { get; set; }
       public int CreateCusCount { get; set; }
    }
}
