/*
 * Request for adding base records; baseinfodata carries the payload as text, and rec starts as
 * "0".
 */
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamBasicDataAdd : RENMETRAParamBase
    {
        public string actiontype { get; set; }
        public string basetype { get; set; }
        public string baseinfodata { get; set; }
        public string rec { get; set; } = "0";
    }
}
