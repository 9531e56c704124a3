/*
 * Query parameter model that adds a key string and a JSON string to the shared parameter base.
 */
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamMainQuery : RENMETRAParamBase
    {
        public string paramkey { get; set; }
        public string paramjson { get; set; }
    }
}
