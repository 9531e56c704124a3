/*
 * Generic reply: a numeric code, a message, and the T rows in response, which stays null until it
 * is set.
 */
using System.Collections.Generic;
namespace RALDALIN.SDK.RENMETRA.ModelResult
{
    public class RENMETRAResutBase<T>
    {
        public int code { get; set; }
        public string message { get; set; }
        public List<T> response { get; set; }
     }
}
