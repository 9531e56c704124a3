/*
 * Reply to an add-order request, filled from the JSON response.
 */
namespace RALDALIN.SDK.AlneRix.Model
{
    public class ResultAddOrder
    {
        public bool flag { get; set; }
        public string billid { get; set; }
        public string msg { get; set; }
    }
}
