/*
 * Carries one payment ID as a string request parameter.
 */
namespace RALDALIN.Client.Model.APIParam
{
    public class ParamPayReceiver
    {
        public string payId { get; set; }
    }
}
