/*
 * Holds the constants CoreAPI uses as its signing secret and app id.
 */
namespace RALDALIN.SDK
{
    public class InternalConst
    {
        public const string InternalSign = "YOUR_INTERNAL_SIGN_SECRET";

        public const string RaldalinClientAppId = "qctclient";
    }
}
