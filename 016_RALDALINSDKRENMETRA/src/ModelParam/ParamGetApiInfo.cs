/*
 * Plain-string request for API info, from MethodName and AppKey to UserId, DbName, InvalidTime,
 * RandamStr and SignStr; nothing here computes or checks SignStr.
 */
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamGetApiInfo
    {
        public string MethodName { get; set; }
        public string AppKey { get; set; }
        public string UserId { get; set; }
        public string InvalidTime { get; set; }
        public string DbName { get; set; }
        public string RandamStr { get; set; }
        public string SignStr { get; set; }
    }
}
