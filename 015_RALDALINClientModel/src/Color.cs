/*
 * Plain record of one colour entry: an integer ID, a code and a display name.
 */
namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 颜色
    /// </summary>
    public class Color
    {
        public int ColorID { get; set; }
        public string ColorCode { get; set; }
        public string ColorName { get; set; }
     
    }
}
