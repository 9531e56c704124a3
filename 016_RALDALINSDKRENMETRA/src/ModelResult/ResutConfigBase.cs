/*
 * Reply envelope with an int RetCode and two message strings.
 */
namespace RALDALIN.SDK.RENMETRA.ModelResult
{
    public class ResutConfigBase
    {
        public int RetCode { get; set; }
        public string RetMsg { get; set; }
        public string OtherMsg { get; set; }
    }
}
