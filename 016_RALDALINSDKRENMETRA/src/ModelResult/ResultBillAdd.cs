/*
 * Bill add reply; each row in its response list holds just an errormessage string.
 */
namespace RALDALIN.SDK.RENMETRA.ModelResult
{
    public class RENMETRAResultResponse
    {
        public string errormessage { get; set; }
    }

    public class ResultBillAdd : RENMETRAResutBase<RENMETRAResultResponse>
    {
    }
}
