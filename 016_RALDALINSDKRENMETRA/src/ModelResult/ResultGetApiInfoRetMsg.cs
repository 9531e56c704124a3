/*
 * API info reply, every field a string: expiry, random string, signature, server address, API
 * parameter and three cloud settings; nothing here parses InvalidTime or checks SignStr.
 */
namespace RALDALIN.SDK.RENMETRA.ModelResult
{    
    public class ResultGetApiInfoRetMsg
    {
       
        public string InvalidTime { get; set; }
    
        public string RandamStr { get; set; }
       
        public string ApiServerAddress { get; set; }
      
        public string SignStr { get; set; }
       
        public string ApiParam { get; set; }
      
        public string GraspCloud { get; set; }
       
        public string GraspCloudMobile { get; set; }
       
        public string GraspCloudServerId { get; set; }
    }
}
