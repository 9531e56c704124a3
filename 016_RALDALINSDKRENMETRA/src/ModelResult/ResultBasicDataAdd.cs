/*
 * Base-data add reply; each of its rows holds only an errormessage string.
 */
namespace RALDALIN.SDK.RENMETRA.ModelResult
{
    public class ResultBasicDataAdd : RENMETRAResutBase<RENMETRAResultResponse>
    {
       
    }  

}
