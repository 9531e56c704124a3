/*
 * Paged reply: the generic code, message and row list, plus pagecount.
 */
namespace RALDALIN.SDK.RENMETRA.ModelResult
{
    public class RENMETRAResultQueryBase<T>:RENMETRAResutBase<T>
    {
        public int pagecount { get; set; }
    }
}
