/*
 * Sends ctx as a JSON text message, {"text":{"content":ctx}}, by POST to the webhook url with
 * PushHttpClient; the response text is discarded, and no delegates are assigned.
 */
using System.Web;
using System.Web.Script.Serialization;


namespace RALDALIN.Msg.Push
{
    /// <summary>
    /// 企业微信推送
    /// </summary>
    public class QiyeWeixinWebHook
    {
        
        public void send(string ctx, string url)
        {
           
            PushHttpClient hc = new PushHttpClient(url);
            hc.Verb = PushHttpVerb.POST;
            hc.IsJSON = true;
            hc.JSONData = new {text= new { content=ctx} };
            string res= hc.GetString();
        }
    }
}
