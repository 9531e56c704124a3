/*
 * Customer request variant whose arlimit is a string, hiding the decimal arlimit on the base
 * class.
 */
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamCustomerAdd230 : ParamCustomerAdd
    {
         public string arlimit { get; set; }
    }
}
