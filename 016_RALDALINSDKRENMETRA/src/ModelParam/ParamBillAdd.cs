/*
 * Generic bill request on the common call fields; billdata carries the whole bill as text.
 */
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamBillAdd:RENMETRAParamBase
    {
        public int processtype { get; set; }
        public int vchtype { get; set; }
        public int vchcode { get; set; }
        public string billdata { get; set; }

    }
}
