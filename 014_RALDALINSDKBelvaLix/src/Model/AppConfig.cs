/*
 * Holds an application number, id and secret as plain settable strings.
 */
namespace RALDALIN.SDK.BelvaLix.Model
{
    public class AppConfig
    {
        public string ErpAppNo { get; set; }
        public string ErpAppId { get; set; }


        public string ErpAppSecret { get; set; }
    }
}
