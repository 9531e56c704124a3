/*
 * Sign-key reply: the key, plus the expiry, random string and signature, all as strings.
 */
namespace RALDALIN.SDK.RENMETRA.ModelResult
{    
    public class ResultGetSignKeyRetMsg
    {
        public string InvalidTime { get; set; }
        public string RandamStr { get; set; }
        public string SignKey { get; set; }
        public string SignStr { get; set; }
    }
}
