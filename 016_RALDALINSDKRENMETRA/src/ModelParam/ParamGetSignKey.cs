/*
 * Like the API-info request without UserId and DbName; SignStr is carried exactly as the caller
 * sets it.
 */
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamGetSignKey
    {
        public string MethodName { get; set; }
        public string AppKey { get; set; }
        public string InvalidTime { get; set; }
        public string RandamStr { get; set; }
        public string SignStr { get; set; }
    }  
}
