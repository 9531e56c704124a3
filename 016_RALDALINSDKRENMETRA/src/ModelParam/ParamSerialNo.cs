/*
 * A serial number (sn) and its comment, listed on an item line.
 */
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamSerialNo
    {
        public string sn { get; set; }
        public string comment { get; set; }
    }
}
