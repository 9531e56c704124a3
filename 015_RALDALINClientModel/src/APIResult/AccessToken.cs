/*
 * Carries a single settable string, newAccessToken, as a result object.
 */
namespace RALDALIN.Client.Model.APIResult
{
    public class AccessToken
    {
        public string newAccessToken { set; get; }
    }
}
