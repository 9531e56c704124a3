/*
 * Posts ctx to the webhook url as JSON {"text":{"content":ctx}} through PushHttpClient and ignores
 * the returned string.
 */
using System.Web;
using System.Web.Script.Serialization;


namespace RALDALIN.Msg.Push
{
    public class DingTalkWebHook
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
