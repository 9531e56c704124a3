/*
 * Plain record of one size entry: an integer ID, a code and a display name.
 */
namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 尺寸
    /// </summary>
    public class Size
    {
        public int SizeID { get; set; }
        public string SizeCode { get; set; }
        public string SizeName { get; set; }
    }
}
